/*
 * Form page that records a new heat for an animal and stores it locally. The constructor
 * translates every label, falling back to English when a lookup returns an empty string. When an
 * animal with an RP number is passed in, the constructor fixes the page to that animal by swapping
 * the RP entry for a read-only label. Save looks the animal up again by the RP text within the
 * current user's data, builds a Heat from the pickers and comments, inserts it and closes the
 * page. Any exception is shown in an alert and leaves the page open.
 */
using System;

using Xamarin.Forms;
using System.Collections.Generic;

using System.Net.Http;
using Plugin.Connectivity;

namespace SyreLin
{
    public partial class HeatNew : ContentPage
    {
        User currentUser;
        Animal currentAnimal;
        string language;
        List<Animal> listAnimals;
        /// <summary>
        /// This field is read when the page is built, and the constructor compares its id with the
        /// user the page acts for.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// These stay 0 and empty unless the page acts for a user other than the global user.
        /// </summary>
        int user_grant_id = 0;
        string user_grant_email = String.Empty;
        public HeatNew(User user, Animal animal, List<Animal> animals)
        {
            this.InitializeComponent();
            currentUser = user;
            currentAnimal = animal;
            language = currentUser.language;
            // Hidden by default; it is shown only when a fixed animal replaces the entry.
            labelAnimalValue.IsVisible = false;
            listAnimals = animals;

            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }
            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            using (DataAccess dataAccess = new DataAccess())
            {
                var text = dataAccess.GetTranslationText(language, "heats.new.heading");
                if (text == String.Empty)
                {
                    labelTitle.Text = "Record a new heat";
                }
                else
                {
                    labelTitle.Text = text;
                }
                // Both animal and currentAnimal refer to the same object here; an empty or missing
                // RP number leaves the entry editable.
                if (currentAnimal != null && currentAnimal.rp_number != null && currentAnimal.rp_number != "")
                {
                    var text1 = dataAccess.GetTranslationText(language, "hobo.new_for_owner.subheading");
                    if (text1 == String.Empty)
                    {
                        labelTitleAnimal.Text = "For: " + animal.rp_number;
                    }
                    else
                    {
                        labelTitleAnimal.Text = text1 + " " + animal.rp_number;
                    }
                    // The hidden entry still carries the RP number, because Save reads
                    // entryAnimal.Text, not currentAnimal.
                    entryAnimal.Text = animal.rp_number;
                    labelAnimalValue.Text = animal.rp_number;
                    entryAnimal.IsVisible = false;
                    labelAnimalValue.IsVisible = true;
                }

                var text2 = dataAccess.GetTranslationText(language, "animals.rp_number");
                if (text2 == String.Empty)
                {
                    labelAnimal.Text = "RP Number";
                }
                else
                {
                    labelAnimal.Text = text2;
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
                var text5 = dataAccess.GetTranslationText(language, "hobo.actions.save");
                if (text5 == String.Empty)
                {
                    buttonSave.Text = "Save";
                }
                else
                {
                    buttonSave.Text = text5;
                }

            }

            buttonSave.Clicked += ButtonSave_Clicked;

        }
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only null or empty text is rejected; whitespace passes on to the lookup and
                // fails there.
                if (string.IsNullOrEmpty(entryAnimal.Text))
                {
                    await DisplayAlert("Error", "Animal is empty", "Ok");
                    entryAnimal.Focus();
                    return;
                }
                string rp = entryAnimal.Text;
                using (DataAccess data = new DataAccess())
                {
                    // This replaces any animal passed to the constructor with the one found by RP
                    // number among the rows for currentUser.idApp.
                    currentAnimal = data.GetAnimalByRpNumber(rp, currentUser.idApp);
                    if (currentAnimal == null)
                    {
                        await DisplayAlert("Error", "No existe en animal con rp " + rp, "Ok");
                        entryAnimal.Focus();
                        return;
                    }
                }
                // After the null check above, currentAnimal is always set at this point, so
                // idAnimal takes its id.
                int idAnimal = 0;
                if (currentAnimal != null)
                {
                    idAnimal = currentAnimal.id;
                }

                // DatePicker.Date is midnight of the picked day, so adding a picked time of 14:30
                // gives 14:30 on that day.
                DateTime currentDatetime = pickerDate.Date + pickerTime.Time;
                Heat heat = new Heat();
                heat.detected_at = currentDatetime;
                heat.comments = entryComments.Text;
                heat.owner_id = currentUser.id;
                // Both timestamps are UTC, while detected_at keeps the unconverted picker value.
                heat.createdAtApp = DateTime.UtcNow;
                heat.updatedAtApp = DateTime.UtcNow;
                heat.animal_id = idAnimal;
                // The chained assignment sets both id and animal_idApp to 0; the found animal's
                // idApp is not copied.
                heat.animal_idApp = heat.id = 0;
                heat.rp_number = entryAnimal.Text;
                heat.owner_idApp = currentUser.idApp;
                heat.User = currentUser;
                using (DataAccess data = new DataAccess())
                {
                    data.InsertHeat(heat);
                }
                // This is reached only when the insert did not throw, and it returns to the
                // previous page with animation.
                await Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                // The page stays open with its inputs intact, so the user can correct them and
                // save again.
                await DisplayAlert("Error", ex.Message, "Ok");
            }

        }

    }
}
