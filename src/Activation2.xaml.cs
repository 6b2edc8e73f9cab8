/*
 * Last onboarding page. It uses the same translation-with-English-fallback filling as the two
 * earlier pages, here with page3 keys, and its button leaves the sequence by pushing MenuWeb for
 * the current user. The step counter shown on the earlier pages is not shown here.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyreLin
{
	public partial class Activation2 : ContentPage
	{
        /// <summary>
        /// Handed to MenuWeb when the sequence ends.
        /// </summary>
        User currentUser;
        string language;
        public Activation2(User user)
		{
			InitializeComponent ();
            currentUser = user;
            // Taken from the user passed in, so a null user fails here.
            language = currentUser.language;
            // All lookups happen inside this block before the data access object is disposed.
            using (var myDataAccess = new DataAccess())
            {
                string label1Content = myDataAccess.GetTranslationText(language, "front.activation.page3.title");
                // Any non-empty translation wins; only an exact empty string brings in the English
                // title.
                if (label1Content == string.Empty) { label1.Text = "Getting help and support"; } else { label1.Text = label1Content; }
                string label2Content = myDataAccess.GetTranslationText(language, "front.activation.page3.parragraph1");
                // Defaults follow the same rule, so a partly translated language can mix
                // translated and English paragraphs on this page.
                if (label2Content == string.Empty) { label2.Text = "We have included the Frequently Asked Questions of each screen in the bottom of it. You can access the answers by clicking on them."; } else { label2.Text = label2Content; }
                string label3Content = myDataAccess.GetTranslationText(language, "front.activation.page3.parragraph2");
                if (label3Content == string.Empty) { label3.Text = "For any questions please do not hesitate to contact us by email to support@herdapp.example  or using the Contact feature on the homepage."; } else { label3.Text = label3Content; }
                string label4Content = myDataAccess.GetTranslationText(language, "front.activation.page3.parragraph3");
                if (label4Content == string.Empty) { label4.Text = "Finally, we invite you to follow us on social networks. On our Facebook page or Twitter account we regularly publish news, updates, upgrades and other issues that may be of interest."; } else { label4.Text = label4Content; }
                string label5Content = myDataAccess.GetTranslationText(language, "front.activation.page3.parragraph4");
                if (label5Content == string.Empty) { label5.Text = "Thank you for your attention!"; } else { label5.Text = label5Content; }
                string button1Content = myDataAccess.GetTranslationText(language, "front.activation.page3.click2continue");
                // Button text uses the same fallback check as the labels.
                if (button1Content == string.Empty) { buttonNext.Text = "Click here to enter the system."; } else { buttonNext.Text = button1Content; }
            }
            // Set after the text, so the colour applies to either version.
            buttonNext.TextColor = Color.FromHex("#EC6608");
            buttonNext.Clicked += ButtonNext_Clicked;
        }

        /// <summary>
        /// MenuWeb is pushed above all three onboarding pages, which stay on the navigation stack
        /// beneath it.
        /// </summary>
        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuWeb(currentUser));
        }
    }
}
