/*
 * Implements the page that shows one existing Weighing, with each field held twice: a read-only
 * label and an editable control. blockObjects and unblockObjects switch between the two modes. The
 * constructor fills translated captions, computes writePermission once and loads the weighing's
 * values into both sets of controls. It then starts in read mode. Edit switches to edit mode only
 * when writePermission holds. Save writes the edited fields back into the same Weighing object,
 * calls DataAccess.UpdateWeight, refreshes both sets of controls and returns to read mode while
 * the page stays open.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class WeightShow : ContentPage
    {
        private Weighing currentWeight;
        private User currentUser;
        private User globalUser = Global.globalCurrentUser;
        private string user_grant_email = string.Empty;
        private string language;
        private int user_grant_id;
        /// <summary>
        /// This flag is set once in the constructor and decides both whether the Edit button is
        /// visible and whether ButtonEdit_Clicked does anything.
        /// </summary>
        private bool writePermission;
        public WeightShow(Weighing weight, User user)
        {
            InitializeComponent();

            this.currentWeight = weight;
            this.currentUser = user;
            this.language = currentUser.language;
            if (this.currentUser.id != this.globalUser.id)
            {
                this.user_grant_email = currentUser.email_address;
                this.user_grant_id = currentUser.id;
            }

            using (DataAccess data = new DataAccess())
            {
                this.labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                // The page title and the weight caption share one translation key, so both show
                // the same text.
                var labelWeighName = data.GetTranslationText(this.language, "weighings.weight");
                if (labelWeighName == String.Empty)
                {
                    this.labelWeight.Text = "weight";
                    this.labelTitle.Text = "weight";
                }
                else
                {
                    this.labelWeight.Text = labelWeighName;
                    this.labelTitle.Text = labelWeighName;
                }
                var labelRpNumberName = data.GetTranslationText(this.language, "animals.rp_number");
                if (labelRpNumberName == String.Empty)
                {
                    this.labelRpNumber.Text = "RP Number";
                }
                else
                {
                    this.labelRpNumber.Text = labelRpNumberName;
                }
                var labelDateName = data.GetTranslationText(this.language, "weighings.dated_at");
                if (labelDateName == String.Empty)
                {
                    this.labelDate.Text = "Date";
                }
                else
                {
                    this.labelDate.Text = labelDateName;
                }
                var labelHourName = data.GetTranslationText(this.language, "weighings.hour");
                if (labelHourName == String.Empty)
                {
                    this.labelHour.Text = "Hour of weighing";
                }
                else
                {
                    this.labelHour.Text = labelHourName;
                }
                var labelCommentsName = data.GetTranslationText(this.language, "weighings.comments");
                if (labelCommentsName == String.Empty)
                {
                    this.labelComment.Text = "Comments";
                }
                else
                {
                    this.labelComment.Text = labelCommentsName;
                }
                var buttonSaveName = data.GetTranslationText(this.language, "hobo.actions.save");
                if (buttonSaveName == String.Empty)
                {
                    this.buttonSave.Text = "Save";
                }
                else
                {
                    this.buttonSave.Text = buttonSaveName;
                }
                var buttonEditName = data.GetTranslationText(this.language, "hobo.show.edit_link");
                if (buttonEditName == String.Empty)
                {
                    this.buttonEdit.Text = "Edit";
                }
                else
                {
                    this.buttonEdit.Text = buttonEditName;
                }

                // Editing is allowed when the page shows the global user's own data, or when a
                // Weighing grant from currentUser to the global user has write_permission. For
                // example, with global id 5 and currentUser id 9, a missing grant or one with
                // write_permission false hides Edit.
                UserGrant tmp = data.GetUserGrantByFeature(this.currentUser.id, globalUser.id, "Weighing");
                this.writePermission = this.currentUser.id == this.globalUser.id || (tmp != null && tmp.write_permission);
                if (this.writePermission)
                {
                    this.buttonEdit.IsVisible = true;
                }
                else
                {
                    this.buttonEdit.IsVisible = false;
                }
            }
            this.labelRpNumberValue.Text = currentWeight.rp_number;
            // dateFormat is passed as a DateTime format string, so the label follows the user's
            // preference, while the picker keeps the raw date.
            this.labelDateValue.Text = currentWeight.dated_at.ToString(this.currentUser.dateFormat);
            this.pickerDate.Date = currentWeight.dated_at;
            this.entryHour.Text = currentWeight.hour;
            this.labelHourValue.Text = currentWeight.hour;
            // Both ToString here and double.Parse in the save handler use the current culture, so
            // a value shown as "412,5" under a comma-decimal culture parses back to 412.5.
            this.entryWeight.Text = currentWeight.weight.ToString();
            this.labelWeightValue.Text = currentWeight.weight.ToString();
            this.entryComment.Text = currentWeight.comments;
            this.labelCommentValue.Text = currentWeight.comments;

            // hago visible los elemento de salida
            blockObjects();

            this.buttonEdit.Clicked += ButtonEdit_Clicked;
            this.buttonSave.Clicked += ButtonSave_Clicked;
        }

        /// <summary>
        /// Only the date, hour, comments, weight and owner fields change. The id, rp_number and
        /// animal_id keep their loaded values, so the update targets the same record.
        /// </summary>
        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                double weight;
                // Unlike the new-weighing page, an empty weight is saved as 0 instead of being
                // rejected.
                if (string.IsNullOrEmpty(this.entryWeight.Text))
                {
                    weight = 0;
                }
                else
                {
                    weight = double.Parse(this.entryWeight.Text);
                }

                // These assignments happen before UpdateWeight. If the update throws,
                // currentWeight already holds the edited values while the labels still show the
                // old ones and the page stays in edit mode.
                this.currentWeight.updatedAtApp = DateTime.UtcNow;
                this.currentWeight.dated_at = this.pickerDate.Date;
                this.currentWeight.hour = this.entryHour.Text;
                this.currentWeight.comments = this.entryComment.Text;
                this.currentWeight.weight = weight;
                this.currentWeight.owner_idApp = this.currentUser.idApp;
                this.currentWeight.User = this.currentUser;

                using (DataAccess context = new DataAccess())
                {
                    context.UpdateWeight(this.currentWeight);

                }

                // Both the labels and the entries are refreshed from the saved object, so
                // reopening edit mode starts from the stored values. The picker already holds the
                // chosen date.
                this.labelRpNumberValue.Text = currentWeight.rp_number;
                this.labelDateValue.Text = currentWeight.dated_at.ToString(this.currentUser.dateFormat);
                this.entryHour.Text = currentWeight.hour;
                this.labelHourValue.Text = currentWeight.hour;
                this.entryWeight.Text = currentWeight.weight.ToString();
                this.labelWeightValue.Text = currentWeight.weight.ToString();
                this.entryComment.Text = currentWeight.comments;
                this.labelCommentValue.Text = currentWeight.comments;

                blockObjects();

            }
            catch (Exception excep)
            {
                var error = excep.Message;
                await DisplayAlert("Error", error, "Ok");
            }
        }

        private void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            // The button is hidden without permission, and this check also blocks the handler if
            // it is ever raised by other means.
            if (!this.writePermission)
            {
                return;
            }

            unblockObjects();
        }
        /// <summary>
        /// Switches to read mode: labels are shown, inputs and Save are hidden, and Edit follows
        /// writePermission. This overrides the earlier visibility set in the constructor with the
        /// same value.
        /// </summary>
        public void blockObjects()
        {
            this.entryHour.IsVisible = false;
            this.labelHourValue.IsVisible = true;
            this.entryWeight.IsVisible = false;
            this.labelWeightValue.IsVisible = true;
            this.entryComment.IsVisible = false;
            this.labelCommentValue.IsVisible = true;
            this.pickerDate.IsVisible = false;
            this.labelDateValue.IsVisible = true;
            this.buttonSave.IsVisible = false;
            this.buttonEdit.IsVisible = this.writePermission;
        }

        /// <summary>
        /// Switches to edit mode, the exact inverse of blockObjects. Edit is hidden so that leaving
        /// edit mode goes only through Save.
        /// </summary>
        public void unblockObjects()
        {
            this.entryHour.IsVisible = true;
            this.labelHourValue.IsVisible = false;
            this.entryWeight.IsVisible = true;
            this.labelWeightValue.IsVisible = false;
            this.entryComment.IsVisible = true;
            this.labelCommentValue.IsVisible = false;
            this.pickerDate.IsVisible = true;
            this.labelDateValue.IsVisible = false;
            this.buttonSave.IsVisible = true;
            this.buttonEdit.IsVisible = false;
        }
    }
}
