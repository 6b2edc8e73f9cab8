/*
 * Shows one animal health event read-only and lets the user switch to edit mode and save changes.
 * The constructor translates every caption through DataAccess, with English text when no
 * translation exists. It shows Edit according to the user's write grant for "AnimalEvent", fills
 * the type picker with translated names of the AnimalEvent.Event_type values, and copies each
 * event field into both an input control and a read-only label. Edit swaps the labels for the
 * inputs. Save validates, writes the inputs back into the event, stores it with UpdateAnimalEvent,
 * refreshes both controls of each field and swaps back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
namespace SyreLin
{
    public partial class AnimalEventShow:ContentPage
    {
          AnimalEvent currentAnimalEvent;
          User currentUser;
          string language;
          /// <summary>
          /// The signed-in user, compared with the user whose data is shown to tell whether someone
          /// else's records are being viewed.
          /// </summary>
          User globalUser = Global.globalCurrentUser;
          /// <summary>
          /// Filled only when the shown user differs from the signed-in user; otherwise it stays
          /// empty, and user_grant_id stays 0.
          /// </summary>
          string user_grant_email = string.Empty;
          int user_grant_id;
          /// <summary>
          /// Raw enum names in the same order as pickerEventType.Items, so a picker index maps back
          /// to the untranslated type name.
          /// </summary>
          IList<string> listType = new List<string>();

          public AnimalEventShow (AnimalEvent animalEvent, User user)
		{
			InitializeComponent ();

            // Puts every field pair into label mode before any data is loaded; the controls exist
            // once InitializeComponent has run.
            blockObjects();

            currentAnimalEvent = animalEvent;
            this.currentUser = user;
            language = currentUser.language;

            if (currentUser.id != globalUser.id)
            {
                this.user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            // One DataAccess serves every translation and permission lookup below and is disposed
            // when the block ends.
            using (DataAccess Dao = new DataAccess())
            {
                labelName.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                string label_rp_number = Dao.GetTranslationText(language, "animals.rp_number");
                // An empty string from GetTranslationText means no translation, so each caption
                // falls back to fixed English text; the same pattern repeats for every label and
                // button below.
                if (label_rp_number == string.Empty)
                {
                    labelAnimal.Text = "RP Number";
                }
                else
                {
                    labelAnimal.Text = label_rp_number;
                }

                string label_start_date = Dao.GetTranslationText(language, "animal_events.date");
                if (label_start_date == string.Empty)
                {
                    labelDate.Text = "Start date";
                }
                else
                {
                    labelDate.Text = label_start_date;
                }

                string label_end_date = Dao.GetTranslationText(language, "animal_events.end_date");
                if (label_end_date == string.Empty)
                {
                    labelEndDate.Text = "End date";
                }
                else
                {
                    labelEndDate.Text = label_end_date;
                }

                string label_event_type = Dao.GetTranslationText(language, "animal_events.event_type");
                if(label_event_type == string.Empty)
                {
                    labelEventType.Text = "Health event type";
                }
                else
                {
                    labelEventType.Text = label_event_type;
                }

                string label_event_name = Dao.GetTranslationText(language, "animal_events.event_name");
                if (label_event_name == string.Empty)
                {
                    labelName.Text = "Name";
                }
                else
                {
                    labelName.Text = label_event_name;
                }

                string label_treatment = Dao.GetTranslationText(language, "animal_events.treatment");
                if (label_treatment == string.Empty)
                {
                    labelTreatment.Text = "Treatment";
                }
                else
                {
                    labelTreatment.Text = label_treatment;
                }

                string label_days = Dao.GetTranslationText(language, "animal_events.days");
                if (label_days == string.Empty)
                {
                    labelDays.Text = "Days";
                }
                else
                {
                    labelDays.Text = label_days;
                }

                string label_comments = Dao.GetTranslationText(language, "animal_events.comments");
                if (label_comments == string.Empty)
                {
                    labelComments.Text = "Comments";
                }
                else
                {
                    labelComments.Text = label_comments;
                }

                string label_in_charge = Dao.GetTranslationText(language, "animal_events.in_charge");
                if (label_in_charge == string.Empty)
                {
                    labelInCharge.Text = "In charge";
                }
                else
                {
                    labelInCharge.Text = label_in_charge;
                }

                string label_button_save = Dao.GetTranslationText(language, "animal_events.herd_input.submit");
                if (label_button_save == string.Empty)
                {
                    buttonSave.Text = "Create this health event for the entire herd.";
                }
                else
                {
                    buttonSave.Text = label_button_save;
                }
               
                string label_button_edit = Dao.GetTranslationText(language, "hobo.show.edit_link");
                if (label_button_edit == string.Empty)
                {
                    buttonEdit.Text = "Edit";
                }
                else
                {
                    buttonEdit.Text = label_button_edit;
                }

                //For permissions
                UserGrant userGrantEvents = Dao.GetUserGrantByFeature(currentUser.id, globalUser.id, "AnimalEvent");
                // A missing grant counts as no permission, so Edit is hidden. This overrides the
                // Edit visibility that blockObjects set at the start of the constructor.
                if (userGrantEvents != null && userGrantEvents.write_permission)
                {
                    buttonEdit.IsVisible = true;
                }
                else
                {
                    buttonEdit.IsVisible = false;
                }
                // If the event's type matches none of the enum names, indexSelectedItem stays 0
                // and the first type is preselected; if it equals the third name, index 2 is
                // chosen.
                int index = 0;
                int indexSelectedItem = 0;
                foreach (var item in Enum.GetValues(typeof(AnimalEvent.Event_type)))
                {
                    // The translation key is the fixed prefix plus the enum name, and the raw enum
                    // name is displayed when that key has no text.
                    string event_type = Dao.GetTranslationText(language, "activerecord.attributes.animal_event/event_types." + item.ToString());
                    if (event_type == string.Empty)
                    {
                         event_type = item.ToString();
                    }
                    this.pickerEventType.Items.Add(event_type);
                    if (currentAnimalEvent.event_type == item.ToString())
                    {
                        indexSelectedItem = index;
                    }
                    index++;
                    // Added in the same loop pass as the picker item, which keeps both lists
                    // aligned at the same index.
                    this.listType.Add(item.ToString());
                }
                pickerEventType.SelectedIndex = indexSelectedItem;
                // The read-only label shows the translated picker text, not the stored enum name.
                this.labelEventTypeValue.Text = pickerEventType.Items[pickerEventType.SelectedIndex];
            }

            // The event's name replaces the caption assigned to labelName from the translation
            // above.
            labelName.Text = currentAnimalEvent.event_name;
            pickerDate.Date = currentAnimalEvent.date;
            // Dates are shown in the shown user's own dateFormat, not the signed-in user's.
            labelDateValue.Text = currentAnimalEvent.date.ToString(currentUser.dateFormat);

            pickerEndDate.Date = currentAnimalEvent.end_date;
            labelEndDateValue.Text = currentAnimalEvent.end_date.ToString(currentUser.dateFormat);

            entryTreatment.Text = currentAnimalEvent.treatment;
            labelTreatmentValue.Text = currentAnimalEvent.treatment;

            entryDays.Text = currentAnimalEvent.days.ToString();
            labelDaysValue.Text = currentAnimalEvent.days.ToString();

            entryInCharge.Text = currentAnimalEvent.in_charge;
            labelInChargeValue.Text = currentAnimalEvent.in_charge;

            entryAnimal.Text = currentAnimalEvent.rp_number;
            labelAnimalValue.Text = currentAnimalEvent.rp_number;

            entryComments.Text = currentAnimalEvent.comments;
            labelCommentsValue.Text = currentAnimalEvent.comments;

            // Handlers are attached only after all controls are filled, so the buttons act on a
            // fully loaded page.
            this.buttonEdit.Clicked += ButtonEdit_Clicked;
            this.buttonSave.Clicked += ButtonSave_Clicked;
            
		}

        /// <summary>
        /// Validates the edit controls, writes them into currentAnimalEvent, persists it and
        /// returns to read-only mode. Any exception is shown as an alert, and the page stays in
        /// edit mode.
        /// </summary>
        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // End date before start date is rejected: start 10th, end 9th shows the alert,
                // focuses the start picker and saves nothing. The alert texts are literal and not
                // translated.
                if (pickerEndDate.Date < pickerDate.Date)
                {
                    await DisplayAlert("Error", "Fecha inicio es mayor que Fecha fin", "Ok");
                    pickerDate.Focus();
                    return;
                }
                // SelectedIndex is -1 when no type is chosen.
                if(pickerEventType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Tipo evento está vacio", "Ok");
                    pickerEventType.Focus();
                    return;
                }
                string days = string.Empty;
                // An empty days entry counts as 0. Non-numeric text makes int.Parse throw, and the
                // catch below shows the error.
                if (String.IsNullOrEmpty(entryDays.Text))
                {
                    days = "0";
                }
                else
                {
                    days = entryDays.Text;
                }
                // Converts the picker position back to the untranslated enum name through
                // listType.
                string event_type = this.listType[pickerEventType.SelectedIndex];
                currentAnimalEvent.date = pickerDate.Date;
                currentAnimalEvent.end_date = pickerEndDate.Date;
                currentAnimalEvent.event_type = event_type;
                currentAnimalEvent.treatment = entryTreatment.Text;
                // If this parse throws, date, end date, type and treatment have already been
                // changed on currentAnimalEvent in memory, but UpdateAnimalEvent is not reached.
                currentAnimalEvent.days = int.Parse(days);
                currentAnimalEvent.comments = entryComments.Text;
                currentAnimalEvent.in_charge = entryInCharge.Text;
                // Records the local edit time in UTC and ties the event to the shown user's
                // app-side id.
                currentAnimalEvent.updatedAtApp = DateTime.UtcNow;
                currentAnimalEvent.owner_idApp = currentUser.idApp;
                currentAnimalEvent.User = currentUser;
                using (DataAccess Dao = new DataAccess())
                {
                    Dao.UpdateAnimalEvent(currentAnimalEvent);

                    // Recomputes the picker index from the saved type name by scanning the enum in
                    // the same order used to fill the picker.
                    int index = 0;
                    int indexSelectedItem = 0;
                    foreach (var item in Enum.GetValues(typeof(AnimalEvent.Event_type)))
                    {
                        if (currentAnimalEvent.event_type == item.ToString())
                        {
                            indexSelectedItem = index;
                        }
                        index++;
                    }
                    pickerEventType.SelectedIndex = indexSelectedItem;

                }
                // Both the input and the label of each field are refreshed from the saved object,
                // so they match when edit mode is next opened.
                this.labelEventTypeValue.Text = pickerEventType.Items[pickerEventType.SelectedIndex];
                pickerDate.Date = currentAnimalEvent.date;
                labelDateValue.Text = currentAnimalEvent.date.ToString(currentUser.dateFormat);

                pickerEndDate.Date = currentAnimalEvent.end_date;
                labelEndDateValue.Text = currentAnimalEvent.end_date.ToString(currentUser.dateFormat);

                entryTreatment.Text = currentAnimalEvent.treatment;
                labelTreatmentValue.Text = currentAnimalEvent.treatment;

                entryDays.Text = currentAnimalEvent.days.ToString();
                labelDaysValue.Text = currentAnimalEvent.days.ToString();

                entryInCharge.Text = currentAnimalEvent.in_charge;
                labelInChargeValue.Text = currentAnimalEvent.in_charge;

                entryAnimal.Text = currentAnimalEvent.rp_number;
                labelAnimalValue.Text = currentAnimalEvent.rp_number;

                entryComments.Text = currentAnimalEvent.comments;
                labelCommentsValue.Text = currentAnimalEvent.comments;


                // Returns to read-only mode; blockObjects also makes Edit visible.
                blockObjects();


            }
            catch(Exception ex)
            {
                var message = ex.Message;
                await DisplayAlert("Error", message, "Ok");
            }

        }

        /// <summary>
        /// Only switches the field pairs to edit mode; nothing is reloaded or saved here.
        /// </summary>
        void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            unblockObjects();
        }

        /// <summary>
        /// Each field has an input control and a read-only label in the same place; this shows the
        /// labels, hides the inputs, hides Save and shows Edit without checking permissions.
        /// </summary>
        public void blockObjects()
        {
            entryAnimal.IsVisible = false;
            labelAnimalValue.IsVisible = true;

            pickerDate.IsVisible = false;
            labelDateValue.IsVisible = true;

            pickerEndDate.IsVisible = false;
            labelEndDateValue.IsVisible = true;

            entryTreatment.IsVisible = false;
            labelTreatmentValue.IsVisible = true;

            entryDays.IsVisible = false;
            labelDaysValue.IsVisible = true;

            entryInCharge.IsVisible = false;
            labelInChargeValue.IsVisible = true;

            entryComments.IsVisible = false;
            labelCommentsValue.IsVisible = true;

            pickerEventType.IsVisible = false;
            labelEventTypeValue.IsVisible = true;

            buttonSave.IsVisible = false;
            buttonEdit.IsVisible = true;
            
        }

        /// <summary>
        /// Exact mirror of blockObjects: shows the inputs, hides the labels, shows Save and hides
        /// Edit, so only one control of each pair is visible at a time.
        /// </summary>
        public void unblockObjects()
        {
            entryAnimal.IsVisible = true;
            labelAnimalValue.IsVisible = false;

            pickerDate.IsVisible = true;
            labelDateValue.IsVisible = false;

            pickerEndDate.IsVisible = true;
            labelEndDateValue.IsVisible = false;

            entryTreatment.IsVisible = true;
            labelTreatmentValue.IsVisible = false;

            entryDays.IsVisible = true;
            labelDaysValue.IsVisible = false;

            entryInCharge.IsVisible = true;
            labelInChargeValue.IsVisible = false;

            entryComments.IsVisible = true;
            labelCommentsValue.IsVisible = false;

            pickerEventType.IsVisible = true;
            labelEventTypeValue.IsVisible = false;

            buttonSave.IsVisible = true;
            buttonEdit.IsVisible = false;
        }
    }


    /// <summary>
    /// A Button subclass that adds no members, so it behaves exactly like Button.
    /// </summary>
    public class MyButton:Button
    {
        
    }
}
