/*
 * First of three onboarding pages. It fills five labels and the continue button with text looked
 * up for the user's language, and shows built-in English wherever a lookup returns an empty
 * string. Clicking the button pushes Activation1 with the same user. Activation1 and Activation2
 * repeat this pattern, and the chain ends at MenuWeb.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyreLin
{
	public partial class Activation : ContentPage
	{
		/// <summary>
		/// Kept so the same user object can be handed on to the next page in the chain.
		/// </summary>
		User currentUser;
        string language;
		public Activation (User user)
		{
			InitializeComponent ();
            currentUser = user;
            // Read once here and used by every lookup below; a null user fails on this line before
            // any text is set.
            language = currentUser.language;
            // The data access object is disposed at the end of this block, so all lookups must
            // stay inside it.
            using (var myDataAccess = new DataAccess())
            {
                string label1Content = myDataAccess.GetTranslationText(language, "front.activation.page1.title");
                // An empty result counts as a missing translation and the English default is
                // shown; any other result replaces it.
                if (label1Content == string.Empty) { label1.Text = "Thank you for signing up"; } else { label1.Text = label1Content; }
                string label2Content = myDataAccess.GetTranslationText(language, "front.activation.page1.parragraph1");
                if (label2Content == string.Empty) { label2.Text = "Before using the system, please read this information carefully:"; } else { label2.Text = label2Content; }
                string label3Content = myDataAccess.GetTranslationText(language, "front.activation.page1.parragraph2");
                if (label3Content == string.Empty) { label3.Text = "We have created a sample farm with animals.With that sample data you can observe the main features of the system."; } else { label3.Text = label3Content; }
                string label4Content = myDataAccess.GetTranslationText(language, "front.activation.page1.parragraph3");
                if (label4Content == string.Empty) { label4.Text = "However, some features begin to have better results with a good backlog of data."; } else { label4.Text = label4Content; }
                string label5Content = myDataAccess.GetTranslationText(language, "front.activation.page1.parragraph4");
                if (label5Content == string.Empty) { label5.Text = "You can clean the sample farm when you want, and then enter your data by accessing the settings your user profile and choosing the cleaning function."; } else { label5.Text = label5Content; }
                string button1Content = myDataAccess.GetTranslationText(language, "front.activation.page1.click2continue");
                if (button1Content == string.Empty) { buttonNext.Text = "Click here to continue (step 2 of 3)"; } else { buttonNext.Text = button1Content; }
            }
            // The colour is set in code after the texts and does not depend on the translation.
            buttonNext.TextColor = Color.FromHex("#EC6608");
            buttonNext.Clicked += ButtonNext_Clicked;
        }

        /// <summary>
        /// Each click pushes a new Activation1 onto the navigation stack, so going back returns to
        /// this page.
        /// </summary>
        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Activation1(currentUser));
        }
    }
}
