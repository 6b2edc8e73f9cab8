/*
 * Shows one heat and lets the user edit it in place. The constructor loads its values into both
 * the editable controls and the read-only labels, translates the captions, and starts in read
 * mode. A UserGrant for the "Heat" feature between the shown user and the global user then decides
 * whether Edit is visible. Edit and Save switch between the two modes through unblockObjects and
 * blockObjects. Save writes the edited comments and date back into the same Heat object and calls
 * UpdateHeat.
 */
using System;

using Xamarin.Forms;

using System.Net.Http;
using Plugin.Connectivity;

namespace SyreLin
{
    public partial class HeatShow : ContentPage
    {
        Heat currentHeat;
        User currentUser;
        string language;
        User globalUser = Global.globalCurrentUser;
        int user_grant_id = 0;
        string user_grant_email = String.Empty;
        public HeatShow( Heat heat, User user)
        {
            this.InitializeComponent();
            currentHeat = heat;
            currentUser = user;
            language = currentUser.language;
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }
            // blockObjects shows Edit, so the grant check further down must run after this call to
            // have the final say.
            blockObjects();
            // Each value is written to both the editable control and its read-only label, so
            // either mode shows the same data.
            entryComments.Text = currentHeat.comments;
            labelCommentsValue.Text = currentHeat.comments;
            pickerDate.Date = currentHeat.detected_at.Date;
            pickerTime.Time = currentHeat.detected_at.TimeOfDay;
            // The date is formatted with the user's own dateTimeFormat string.
            labelDateValue.Text = currentHeat.detected_at.ToString(currentUser.dateTimeFormat);
            labelRpNumber.Text = currentHeat.rp_number;
            imageIcon.Source = currentHeat.animal_icon;
            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            using (DataAccess dataAccess = new DataAccess())
            {
                var text = dataAccess.GetTranslationText(language, "herds.tooltips.heat_detected");
                if (text == String.Empty)
                {
                    labelTitle.Text = "Heat detected.";
                }
                else
                {
                    labelTitle.Text = text;
                }
                var text3 = dataAccess.GetTranslationText(language, "heats.detected_at");
                if (text3 == String.Empty)
                {
                    labelDate.Text = "Date of detection";
                }
                else
                {
                    labelDate.Text = text3;
                }
                var text4 = dataAccess.GetTranslationText(language, "heats.comments");
                if (text4 == String.Empty)
                {
                    labelComments.Text = "Comments";
                }
                else
                {
                    labelComments.Text = text4;
                }
                var text5 = dataAccess.GetTranslationText(language, "hobo.show.edit_link");
                if (text5 == String.Empty)
                {
                    buttonEdit.Text = "Edit";
                }
                else
                {
                    buttonEdit.Text = text5;
                }
                var text6 = dataAccess.GetTranslationText(language, "hobo.actions.save");
                if (text6 == String.Empty)
                {
                    buttonSave.Text = "Save";
                }
                else
                {
                    buttonSave.Text = text6;
                }
                // Edit stays visible only when a grant exists and grants write permission; without
                // a grant the heat can only be viewed.
                UserGrant userGrant = dataAccess.GetUserGrantByFeature(currentUser.id, globalUser.id, "Heat");
                if (userGrant != null && userGrant.write_permission == true)
                {
                    buttonEdit.IsVisible = true;
                }
                else
                {
                    buttonEdit.IsVisible = false;
                }
            }
            buttonEdit.Clicked += ButtonEdit_Clicked;
            buttonSave.Clicked += ButtonSave_Clicked;
        }
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The picked day at midnight plus the picked time gives the full detection moment.
                DateTime currentDatetime = pickerDate.Date + pickerTime.Time;
                currentHeat.comments = entryComments.Text;
                currentHeat.detected_at = currentDatetime;
                // Only updatedAtApp is refreshed, as UTC; createdAtApp and rp_number are left
                // unchanged.
                currentHeat.updatedAtApp = DateTime.UtcNow;
                currentHeat.owner_idApp = currentUser.idApp;
                currentHeat.User = currentUser;
                using (DataAccess data = new DataAccess())
                {
                    data.UpdateHeat(currentHeat);
                }
                // Reloading the controls and labels from the saved object makes read mode show the
                // new values.
                entryComments.Text = currentHeat.comments;            
                labelCommentsValue.Text = currentHeat.comments;
                pickerDate.Date = currentHeat.detected_at.Date;
                pickerTime.Time = currentHeat.detected_at.TimeOfDay;
                labelDateValue.Text = currentHeat.detected_at.ToString(currentUser.dateTimeFormat);
                blockObjects();
            }
            catch (Exception ex)
            {
                // Fields already assigned above stay changed in memory even when UpdateHeat
                // throws, and the page remains in edit mode.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            unblockObjects();
        }
        /// <summary>
        /// Read mode: shows the labels, hides the entry, pickers and Save, and shows Edit.
        /// </summary>
        public void blockObjects()
        {
            entryComments.IsVisible = false;
            labelCommentsValue.IsVisible = true;
            pickerDate.IsVisible = false;
            pickerTime.IsVisible = false;
            labelDateValue.IsVisible = true;

            buttonSave.IsVisible = false;
            buttonEdit.IsVisible = true;
        }
        /// <summary>
        /// Edit mode is the exact inverse of blockObjects.
        /// </summary>
        public void unblockObjects()
        {
            entryComments.IsVisible = true;
            labelCommentsValue.IsVisible = false;
            pickerDate.IsVisible = true;
            pickerTime.IsVisible = true;
            labelDateValue.IsVisible = false;

            buttonSave.IsVisible = true;
            buttonEdit.IsVisible = false;
        }

    }
}
