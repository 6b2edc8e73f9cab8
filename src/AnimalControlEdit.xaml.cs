/*
 * Edits one animal control record for a given user. The constructor stores the record and user,
 * then labels the controls with translated text from DataAccess, using English text when a lookup
 * comes back empty. OnAppearing copies the record's fields into the inputs. The save handler
 * checks the name, copies the inputs back onto the record, stamps the owner and a UTC update time,
 * writes it through DataAccess and closes the page. Any exception during save is shown in an
 * alert.
 */
using System;

using Xamarin.Forms;

namespace SyreLin
{
    public partial class AnimalControlEdit : ContentPage
    {
        /// <summary>
        /// Record shown in the inputs and overwritten with their values on save.
        /// </summary>
        private AnimalControl currentAnimalControl;
        private User currentUser;
        /// <summary>
        /// Field initializers run before the constructor body, so this reads the global user once,
        /// when the page is created.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;
        private string language;
        private int user_grant_id;
        private string user_grant_email = string.Empty;

        public AnimalControlEdit(AnimalControl animalControl, User user)
        {
            InitializeComponent();
            currentAnimalControl = animalControl;
            currentUser = user;
            language = currentUser.language;
            // The grant email and id are filled only when editing for a user other than the global
            // one; otherwise they stay empty and zero.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            // Each label follows the same pattern: an empty translation falls back to a fixed
            // English string. The name label falls back to "Description", not "Name".
            using (DataAccess data = new DataAccess())
            {
                string saveTranslation = data.GetTranslationText(language, "hobo.actions.save");
                if (saveTranslation == string.Empty)
                {
                    buttonSave.Text = "Save";
                }
                else
                {
                    buttonSave.Text = saveTranslation;
                }
                
                string commentsTranslation = data.GetTranslationText(language, "animal_controls.comments");
                if (commentsTranslation == string.Empty)
                {
                    labelComments.Text = "Comments";
                }
                else
                {
                    labelComments.Text = commentsTranslation;
                }
                
                string dateTranslation = data.GetTranslationText(language, "animal_controls.date");
                if (dateTranslation == string.Empty)
                {
                    labelDate.Text = "Date";
                }
                else
                {
                    labelDate.Text = dateTranslation;
                }
                
                string in_chargeTranslation = data.GetTranslationText(language, "animal_controls.in_charge");
                if (in_chargeTranslation == string.Empty)
                {
                    labelInCharge.Text = "In charge";
                }
                else
                {
                    labelInCharge.Text = in_chargeTranslation;
                }
                
                string nameTranslation = data.GetTranslationText(language, "animal_controls.name");
                if (nameTranslation == string.Empty)
                {
                    labelName.Text = "Description";
                }
                else
                {
                    labelName.Text = nameTranslation;
                }
            }

            buttonSave.Clicked += ButtonSave_Clicked;
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only null or empty text is rejected; a name of only spaces passes and is saved.
                if (string.IsNullOrEmpty(entryName.Text))
                {
                    await DisplayAlert("Error", "Name is empty", "Ok");
                    entryName.Focus();
                    return;
                }
                currentAnimalControl.name = entryName.Text;
                currentAnimalControl.comments = entryComments.Text;
                currentAnimalControl.in_charge = entryInCharge.Text;
                // The owner is the user passed to the page, which may differ from the global user.
                currentAnimalControl.owner_id = currentUser.id;
                currentAnimalControl.date = pickerDate.Date;
                currentAnimalControl.updatedAtApp = DateTime.UtcNow;
                currentAnimalControl.owner_idApp = currentUser.idApp;
                currentAnimalControl.User = currentUser;
                using(DataAccess data = new DataAccess())
                {
                    data.UpdateAnimalControl(currentAnimalControl);
                }

                // The page closes only after the update returns; if it throws, the alert shows and
                // the page stays open with the edits.
                await Navigation.PopAsync(true);
            }
            catch(Exception ex)
            {
                string exceptionMessage = ex.Message;
                await DisplayAlert("Error", exceptionMessage, "Ok");
            }
        }
        /// <summary>
        /// This runs each time the page appears, so returning to it reloads the stored values over
        /// any unsaved edits.
        /// </summary>
        protected override void OnAppearing()
        {
            this.entryComments.Text = currentAnimalControl.comments;
            this.pickerDate.Date = currentAnimalControl.date;
            this.entryInCharge.Text = currentAnimalControl.in_charge;
            this.entryName.Text = currentAnimalControl.name;
        }
    }
}
