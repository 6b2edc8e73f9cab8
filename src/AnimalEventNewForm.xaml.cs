/*
 * Builds a page that records one health event for every animal in a herd. The constructor fills
 * each label, the save button and the event-type picker with translated text from DataAccess,
 * using an English default whenever a lookup returns an empty string. It also keeps a list of enum
 * names that runs parallel to the picker items. When save is tapped, the handler checks the form,
 * loads the herd's animals and inserts one AnimalEvent for each animal that has an rp_number, then
 * closes the page; any exception is shown to the user as an alert.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.Connectivity;
using SyreLin.Classes;

namespace SyreLin
{
    public partial class AnimalEventNewForm : ContentPage
    {
        private Herd currentHerd;
        private User currentUser;
        private string language;
        /// <summary>
        /// Holds the Event_type enum names in the same order as the picker items, so the picker's
        /// SelectedIndex can be turned back into an enum name.
        /// </summary>
        private IList<string> listTypes = new List<string> ();
        /// <summary>
        /// Read once, when the page is created, so later changes to Global.globalCurrentUser do not
        /// affect this page.
        /// </summary>
        private User globalUser = Global.globalCurrentUser; 
        private string user_grant_email = string.Empty; 
        private int user_grant_id;

        public AnimalEventNewForm (Herd herd, User user)
        {
            InitializeComponent();
            currentHerd = herd;
            currentUser = user;
            language = currentUser.language;

            // The grant fields are filled only when the page acts for a user other than the global
            // one; otherwise they stay empty and 0.
            if (currentUser.id != globalUser.id) {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id; 
            }
            using (var dataAccess = new DataAccess ()) {
                labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));
                // Each lookup below follows one pattern: a non-empty translation wins, and an
                // empty result falls back to the English literal, so a missing key never leaves a
                // label blank.
                var labelTitleName = dataAccess.GetTranslationText (language, "animal_events.new_for_owner.heading");
                if (labelTitleName != string.Empty) {//Traduccion
                    labelTitle.Text = labelTitleName + ": " + currentHerd.name;
                } else {
                    labelTitle.Text = "New Health Event Information: " + currentHerd.name;
                }

                var labelDateName = dataAccess.GetTranslationText (language, "animal_events.date");
                if (labelDateName != string.Empty) {//Traduccion
                    labelDate.Text = labelDateName;  
                } else {
                    labelDate.Text = "Start date";
                }

                var labelEndDateName = dataAccess.GetTranslationText (language, "animal_events.end_date");
                if (labelEndDateName != string.Empty) {//Traduccion
                    labelEndDate.Text = labelEndDateName;  
                } else {
                    labelEndDate.Text = "End date";
                }

                var labelEventTypeName = dataAccess.GetTranslationText (language, "animal_events.event_type");
                if (labelEventTypeName != string.Empty) {//Traduccion
                    labelEventType.Text = labelEventTypeName;  
                } else {
                    labelEventType.Text = "Health event type";
                }

                var labelNameName = dataAccess.GetTranslationText (language, "animal_events.event_name");
                if (labelNameName != string.Empty) {//Traduccion
                    labelName.Text = labelNameName;  
                } else {
                    labelName.Text = "Name";
                }

                var labelTreatmentName = dataAccess.GetTranslationText (language, "animal_events.treatment");
                if (labelTreatmentName != string.Empty) {//Traduccion
                    labelTreatment.Text = labelTreatmentName;  
                } else {
                    labelTreatment.Text = "Treatment";
                }

                var labelDaysName = dataAccess.GetTranslationText (language, "animal_events.days");
                if (labelDaysName != string.Empty) {//Traduccion
                    labelDays.Text = labelDaysName;  
                } else {
                    labelDays.Text = "Days";
                }

                var labelCommentsName = dataAccess.GetTranslationText (language, "animal_events.comments");
                if (labelCommentsName != string.Empty) {//Traduccion
                    labelComments.Text = labelCommentsName;  
                } else {
                    labelComments.Text = "Comments";
                }

                var labelInChargeName = dataAccess.GetTranslationText (language, "animal_events.in_charge");
                if (labelInChargeName != string.Empty) {//Traduccion
                    labelInCharge.Text = labelInChargeName;  
                } else {
                    labelInCharge.Text = "In charge";
                }

                var buttonSaveName = dataAccess.GetTranslationText (language, "animal_events.herd_input.submit");
                if (buttonSaveName != string.Empty) {//Traduccion
                    buttonSave.Text = buttonSaveName;  
                } else {
                    buttonSave.Text = "Create this health event for the entire herd.";
                }
            }

            // The picker shows the translated names while listTypes stores the raw enum names, one
            // per value and in the same order. For example, if the second enum value has no
            // translation, its raw name fills both picker item 1 and listTypes[1].
            foreach (AnimalEvent.Event_type type in Enum.GetValues(typeof(AnimalEvent.Event_type))) {
                using (var dataAccess = new DataAccess ()) {
                    string name = dataAccess.GetTranslationText (language, 
                        "activerecord.attributes.animal_event/event_types." + type.ToString ());
                    if (name == string.Empty) {
                        name = type.ToString (); 
                    }
                    pickerEventType.Items.Add (name);
                }
                listTypes.Add (type.ToString ());
            }
            buttonSave.Clicked += ButtonSave_Clicked;
        }

        /// <summary>
        /// The order of steps matters: validation comes first, then every insert, and the page is
        /// popped only after the loop ends. An exception part way through keeps the events already
        /// inserted, shows the message and leaves the page open.
        /// </summary>
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try{
                // A start and end date on the same day pass this check; only an end date earlier
                // than the start date is rejected.
                if (pickerEndDate.Date < pickerDate.Date) {
                    await DisplayAlert ("Error", "StartDate is less than EndDate", "Ok");
                    pickerDate.Focus ();
                    return;
                }
                if (pickerEventType.SelectedIndex == -1) {
                    await DisplayAlert ("Error", "Event type is empty", "Ok");
                    pickerEventType.Focus ();
                    return;
                }

                string day;
                // An empty Days field counts as 0. Any other text goes to int.Parse below, so an
                // entry such as "abc" throws a FormatException, which the catch block shows as an
                // alert.
                if (string.IsNullOrEmpty (entryDays.Text)) {
                    day = "0";
                } else {
                    day = entryDays.Text; 
                }


                // This works only because listTypes and the picker items were added in the same
                // order in the constructor.
                var selectedType = listTypes [pickerEventType.SelectedIndex];

                var animals = new List<Animal> ();
                using(var dataAccess = new DataAccess ()){
                    animals = dataAccess.HerdShow_GetAnimals (currentHerd.idApp);
                }

                foreach(var animal in animals){
                    // Animals with a null rp_number are skipped without any message, so fewer
                    // events than animals can be created.
                    if (animal.rp_number != null) {
                        // All events share the same form values and timestamps. The owner comes
                        // from the herd, while owner_idApp comes from the current user. An id of 0
                        // marks a record that has not yet been created outside the app.
                        var animalEvent = new AnimalEvent {
                            animal_id = int.Parse (animal.id.ToString ()),
                            rp_number = animal.rp_number,
                            owner_id = currentHerd.owner_id,
                            date = pickerDate.Date,
                            end_date = pickerEndDate.Date,

                            event_type = selectedType,
                            event_name = entryName.Text,
                            treatment = entryTreatment.Text,
                            days = int.Parse (day),
                            comments = entryComments.Text,
                            in_charge = entryInCharge.Text,
                            createdAtApp = DateTime.UtcNow,
                            updatedAtApp = DateTime.UtcNow,
                            id = 0,
                            User = currentUser,
                            owner_idApp = currentUser.idApp
                        };

                        // Each insert opens its own DataAccess, so earlier inserts stand even if a
                        // later one fails.
                        using (var dataAccess = new DataAccess ()) {
                            dataAccess.InsertAnimalEvent (animalEvent);
                        }

                    }
                }

                await this.Navigation.PopAsync (true);
            }
            catch (Exception error)
            {
                // Only the exception message reaches the user; the exception type and stack trace
                // are dropped.
                var err = error.Message;
                await DisplayAlert ("Error", err, "Ok");
            }
        }

    }
}
