/*
 * Form page that creates a health event for an animal identified by its RP number. The constructor
 * sets every label from translations with English fallbacks, fills the event-type picker, and,
 * when the given animal has an RP number, shows it in a subheading and locks the animal entry. On
 * save, the inputs are validated, the animal is looked up again by the entered RP number within
 * the current user's data, and an AnimalEvent is built and inserted through DataAccess. After a
 * successful insert the page pops itself; on any failure it stays open and shows an alert.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SQLite.Net;

namespace SyreLin
{
    public partial class AnimalEventNew : ContentPage
    {
        /// <summary>
        /// The user the new event belongs to; the signed-in user is kept separately in globalUser.
        /// </summary>
        User currentUser;
        User globalUser = Global.globalCurrentUser;
        string user_grant_email = string.Empty;

        /// <summary>
        /// Starts as the animal passed in; on save it is replaced by the animal found for the
        /// entered RP number.
        /// </summary>
        Animal currentAnimal;

        string language;
        int user_grant_id;
        /// <summary>
        /// Holds the raw enum names in the same order as the translated picker items, so the
        /// picker's SelectedIndex maps straight to an entry here.
        /// </summary>
        IList<string> listTypes = new List<string>();

        List<Animal> listAnimals;

        public AnimalEventNew(User user, Animal animal, List<Animal> animals)
        {
            InitializeComponent();
            currentAnimal = animal;
            currentUser = user;
            language = currentUser.language;
            listAnimals = animals;

            // The grant fields are filled only when the form acts for another user; otherwise they
            // stay empty and 0.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            using (var data = new DataAccess())
            {
                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                var translateTitle = data.GetTranslationText(language, "animal_events.new_for_owner.heading");
                if (translateTitle == string.Empty) labelTitle.Text = "New Health Event Information"; else labelTitle.Text = translateTitle;

                var translateAnimal = data.GetTranslationText(language, "animals.rp_number");
                if (translateAnimal == string.Empty) labelAnimal.Text = "RP Number"; else labelAnimal.Text = translateAnimal;

                var translateDate = data.GetTranslationText(language, "animal_events.date");
                if (translateDate == string.Empty) labelDate.Text = "Start date"; else labelDate.Text = translateDate;

                var translateEndDate = data.GetTranslationText(language, "animal_events.end_date");
                if (translateEndDate == string.Empty) labelEndDate.Text = "End date"; else labelEndDate.Text = translateEndDate;

                var translateEventType = data.GetTranslationText(language, "animal_events.event_type");
                if (translateEventType == string.Empty) labelEventType.Text = "Health event type"; else labelEventType.Text = translateEventType;

                var translateEventName = data.GetTranslationText(language, "animal_events.event_name");
                if (translateEventName == string.Empty) labelName.Text = "Name"; else labelName.Text = translateEventName;

                var translateTreatment = data.GetTranslationText(language, "animal_events.treatment");
                if (translateTreatment == string.Empty) labelTreatment.Text = "Treatment"; else labelTreatment.Text = translateTreatment;

                var translateDays = data.GetTranslationText(language, "animal_events.days");
                if (translateDays == string.Empty) labelDays.Text = "Days"; else labelDays.Text = translateDays;

                var translateComments = data.GetTranslationText(language, "animal_events.comments");
                if (translateComments == string.Empty) labelComments.Text = "Comments"; else labelComments.Text = translateComments;

                var translateInCharge = data.GetTranslationText(language, "animal_events.in_charge");
                if (translateInCharge == string.Empty) labelInCharge.Text = "In charge"; else labelInCharge.Text = translateInCharge;

                var translateSave = data.GetTranslationText(language, "hobo.actions.save");
                if (translateSave == string.Empty) buttonSave.Text = "Save"; else buttonSave.Text = translateSave;

                // An animal with an empty or null RP number leaves the entry editable, so the user
                // must type one.
                if (animal.rp_number != null && animal.rp_number != "")
                {
                    var translateTitleAnimal = data.GetTranslationText(language, "hobo.new_for_owner.subheading");
                    // Without a translation the subheading reads "For: " followed by the RP
                    // number; with one, the translation and the number are joined by a space.
                    if (translateTitleAnimal == string.Empty) labelTitleAnimal.Text = "For: " + animal.rp_number;
                    else labelTitleAnimal.Text = translateTitleAnimal + " " + animal.rp_number;
                    this.entryAnimal.Text = currentAnimal.rp_number;
                    this.entryAnimal.IsEnabled = false;
                }

            }

            // Enum.GetValues returns the event types ordered by their underlying values; each type
            // gets a translated picker item and, at the same index, its raw name in listTypes.
            foreach (var eventType in (AnimalEvent.Event_type[])Enum.GetValues(typeof(AnimalEvent.Event_type)))
            {
                using (var data = new DataAccess())
                {
                    // The translation key is the fixed prefix plus the enum name; a missing
                    // translation shows the enum name itself.
                    var translateType = data.GetTranslationText(language, "activerecord.attributes.animal_event/event_types." + eventType.ToString());
                    if (translateType == string.Empty) translateType = eventType.ToString();
                    pickerEventType.Items.Add(translateType);
                }
                listTypes.Add(eventType.ToString());
            }

            // The save handler is attached here in code rather than in markup.
            this.buttonSave.Clicked += ButtonSave_Clicked;
        }

        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // Any exception from lookup, number parsing or insert is caught and shown as an alert
            // with its message, and the page stays open.
            try
            {
                // An empty entry stops the save before any database lookup.
                if (String.IsNullOrEmpty(entryAnimal.Text))
                {
                    await DisplayAlert("Error", "Animal is empty", "Ok");
                    entryAnimal.Focus();
                    return;
                }
                var rp = this.entryAnimal.Text;

                using (var data = new DataAccess())
                {
                    // The animal must exist among the current user's animals, found by idApp; text
                    // that matches no animal stops the save.
                    currentAnimal = data.GetAnimalByRpNumber(this.entryAnimal.Text, currentUser.idApp);
                    if (currentAnimal == null)
                    {
                        await DisplayAlert("Error", "No existe animal con rp " + rp, "Ok");
                        entryAnimal.Focus();
                        return;
                    }
                }

                int id_animal = 0;
                // By this point currentAnimal is non-null, so id_animal always takes its id.
                if (currentAnimal != null) id_animal = currentAnimal.id;

                // Only an end date strictly before the start date is rejected; for example, start
                // on the 10th and end on the 9th fails, while equal dates pass.
                if (pickerEndDate.Date < pickerDate.Date)
                {
                    await DisplayAlert("Error", "Fecha inicio es menor que Fecha fin", "Ok");
                    pickerDate.Focus();
                    return;
                }
                // SelectedIndex is -1 until the user picks a type.
                if (pickerEventType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Tipo de evento está vacio", "Ok");
                    pickerEventType.Focus();
                    return;
                }
                string days;
                // An empty days field becomes 0; text that is not an integer makes int.Parse below
                // throw, which the catch turns into an alert.
                if (String.IsNullOrEmpty(entryDays.Text))
                    days = "0";
                else
                    days = entryDays.Text;

                // The stored type is the untranslated enum name, so the saved value does not
                // depend on the display language.
                string eventType = listTypes[pickerEventType.SelectedIndex];

                var animalEvent = new AnimalEvent();
                // The event is tied to the user both by id and by idApp.
                animalEvent.owner_id = currentUser.id;
                animalEvent.date = pickerDate.Date;
                animalEvent.end_date = pickerEndDate.Date;
                animalEvent.event_type = eventType;
                animalEvent.event_name = this.entryName.Text;
                animalEvent.treatment = this.entryTreatment.Text;
                animalEvent.days = int.Parse(days);
                animalEvent.comments = this.entryComments.Text;
                animalEvent.in_charge = this.entryInCharge.Text;
                // Creation and update times are both set to the current UTC time, read in two
                // separate calls.
                animalEvent.createdAtApp = DateTime.UtcNow;
                animalEvent.updatedAtApp = DateTime.UtcNow;
                animalEvent.animal_id = id_animal;
                // The RP number is taken from the entry text as typed, not from the animal that
                // was looked up.
                animalEvent.rp_number = entryAnimal.Text;
                animalEvent.id = 0;
                animalEvent.User = currentUser;
                animalEvent.owner_idApp = currentUser.idApp;

                using (var data = new DataAccess())
                {
                    data.InsertAnimalEvent(animalEvent);
                }
                // The pop runs only after the insert returns without throwing.
                await this.Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                await DisplayAlert("Error", message, "Ok");
            }
        }
    }
}
