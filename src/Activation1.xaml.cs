/*
 * Second onboarding page, reached from Activation. It sets five labels and the button from keys
 * with the page2 prefix, uses an English default whenever a lookup comes back empty, and pushes
 * Activation2 with the user it was given when the button is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyreLin
{
	public partial class Activation1 : ContentPage
	{
        /// <summary>
        /// Passed on unchanged to Activation2, which reads its language in the same way.
        /// </summary>
        User currentUser;
        string language;
        public Activation1(User user)
		{
			InitializeComponent ();
            currentUser = user;
            // Dereferenced straight away, so a null user throws here before any label is filled.
            language = currentUser.language;
            // Disposed when the block ends; every key is resolved inside it.
            using (var myDataAccess = new DataAccess())
            {
                string label1Content = myDataAccess.GetTranslationText(language, "front.activation.page2.title");
                // An empty string means no translation was found, so the English sentence is used
                // instead.
                if (label1Content == string.Empty) { label1.Text = "Customizing the software for your needs"; } else { label1.Text = label1Content; }
                string label2Content = myDataAccess.GetTranslationText(language, "front.activation.page2.parragraph1");
                if (label2Content == string.Empty) { label2.Text = "In the setup menu you can enable or disable features that you need with a click."; } else { label2.Text = label2Content; }
                string label3Content = myDataAccess.GetTranslationText(language, "front.activation.page2.parragraph2");
                if (label3Content == string.Empty) { label3.Text = "For example you can disable the dairy, beef and cattle features, or leave the system exclusively for agriculture."; } else { label3.Text = label3Content; }
                string label4Content = myDataAccess.GetTranslationText(language, "front.activation.page2.parragraph3");
                if (label4Content == string.Empty) { label4.Text = "By enabling/disabling these features the information will not delete, it will be hidden. Don't worry about it."; } else { label4.Text = label4Content; }
                string label5Content = myDataAccess.GetTranslationText(language, "front.activation.page2.parragraph4");
                if (label5Content == string.Empty) { label5.Text = "You can get free additional features inviting colleagues to join the system."; } else { label5.Text = label5Content; }
                string button1Content = myDataAccess.GetTranslationText(language, "front.activation.page2.click2continue");
                // The fallback calls this step 3 of 3, which is the Activation2 page this button
                // opens.
                if (button1Content == string.Empty) { buttonNext.Text = "Click here to finish (step 3 of 3)"; } else { buttonNext.Text = button1Content; }
            }
            // Colour applied after the text so it holds whether translated or default text was
            // chosen.
            buttonNext.TextColor = Color.FromHex("#EC6608");
            buttonNext.Clicked += ButtonNext_Clicked;
        }

        /// <summary>
        /// Pushed on top of this page, so Back from Activation2 returns here.
        /// </summary>
        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Activation2(currentUser));
        }
    }
}
