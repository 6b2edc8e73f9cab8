/*
 * Implements the page for recording a new weighing for an animal. The constructor fills each label
 * from the translation table, using an English fallback, and decides whether the animal's
 * rp_number is fixed or typed by the user. ButtonSave_Clicked then checks the inputs, resolves the
 * typed rp_number to an animal within the user's idApp, and builds a Weighing with id 0. It passes
 * the Weighing to DataAccess.InsertWeight and pops the page. Every failure along that path,
 * whether a validation alert, a parse error or a database exception, leaves the page open so the
 * user can correct the input.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class WeightNew : ContentPage
    {
        /// <summary>
        /// Captured once, when the page is built, so later changes to Global.globalCurrentUser do
        /// not reach this page.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;
        private User currentUser;
        private Animal currentAnimal;
        private string user_grant_email = string.Empty;
        private string language;
        private int user_grant_id;

        private List<Animal> listAnimals;
        public WeightNew(User user, Animal animal, List<Animal> animals)
        {
            InitializeComponent();
            
            this.currentUser = user;
            this.language = currentUser.language;
            labelAnimalValue.IsVisible = false;
            this.currentAnimal = animal;
            this.listAnimals = animals;

            // The grant fields are filled only when the page acts for a user other than the global
            // current user; otherwise they stay empty and 0.
            if (this.currentUser.id != this.globalUser.id)
            {
                this.user_grant_email = currentUser.email_address;
                this.user_grant_id = currentUser.id;
            }

            this.labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            // Each lookup below follows the same rule: an empty translation for the key falls back
            // to the hard-coded English text.
            using (DataAccess data = new DataAccess())
            {
                var labelTitleName = data.GetTranslationText(this.language, "weighings.new_for_owner.heading");
                if (labelTitleName == String.Empty)
                {
                    this.labelTitle.Text = "New Weight Data";
                }
                else
                {
                    this.labelTitle.Text = labelTitleName;
                }
                var labelAnimalName = data.GetTranslationText(this.language, "animals.rp_number");
                if (labelAnimalName == String.Empty)
                {
                    this.labelAnimal.Text = "RP Number";
                }
                else
                {
                    this.labelAnimal.Text = labelAnimalName;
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
                var labelWeightName = data.GetTranslationText(this.language, "weighings.weight");
                if (labelWeightName == String.Empty)
                {
                    this.labelWeight.Text = "weight";
                }
                else
                {
                    this.labelWeight.Text = labelWeightName;
                }
                var labelCommentName = data.GetTranslationText(this.language, "weighings.comments");
                if (labelCommentName == String.Empty)
                {
                    this.labelComment.Text = "Comments";
                }
                else
                {
                    this.labelComment.Text = labelCommentName;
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
                
            }

            // With a known animal that has an rp_number, the entry is prefilled and hidden behind
            // a read-only label, so the save path still reads the value from entryAnimal.Text.
            // Otherwise the entry stays editable, labelAnimalValue stays hidden from the earlier
            // line, and labelTitleAnimal keeps its markup text.
            if (this.currentAnimal != null)
            {
                if (this.currentAnimal.rp_number != null && this.currentAnimal.rp_number != "")
                {
                    this.entryAnimal.Text = currentAnimal.rp_number;
                    this.labelAnimalValue.Text = currentAnimal.rp_number;
                    entryAnimal.IsVisible = false;
                    labelAnimalValue.IsVisible = true;
                    using (DataAccess data = new DataAccess())
                    {
                        var labelTitleAnimalName = data.GetTranslationText(this.language, "hobo.new_for_owner.subheading");
                        if (labelTitleAnimalName == String.Empty)
                        {
                            this.labelTitleAnimal.Text = "For: " + currentAnimal.rp_number;
                        }
                        else
                        {
                            // The translated subheading and the number are joined with a single
                            // space, for example "Para:" and "A-12" give "Para: A-12".
                            this.labelTitleAnimal.Text = labelTitleAnimalName + " " + this.currentAnimal.rp_number;
                        }
                    }
                }
            }
            // The handler is attached only after all labels are set, so the page cannot save
            // before it is fully initialized.
            buttonSave.Clicked += ButtonSave_Clicked;


        }
        /// <summary>
        /// This is an async void event handler, so it catches every exception itself and shows it
        /// as an alert instead of letting it escape to the UI thread.
        /// </summary>
        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (string.IsNullOrEmpty(this.entryAnimal.Text))
                {
                    await DisplayAlert("Error", "Animal is empty", "Ok");
                    this.entryAnimal.Focus();
                    return;
                }
                string rp = this.entryAnimal.Text;
                
                using (DataAccess context = new DataAccess())
                {
                    // The animal is always looked up again from the entry text, scoped to the
                    // user's idApp, and this replaces any animal passed to the constructor. A
                    // typed rp_number that belongs to another app scope is therefore reported as
                    // not found.
                    this.currentAnimal = context.GetAnimalByRpNumber(this.entryAnimal.Text, this.currentUser.idApp);
                    if (this.currentAnimal == null)
                    {
                        await DisplayAlert("Error", "No existe animal con rp " + rp, "Ok");
                        this.entryAnimal.Focus();
                        return;
                    }
                }
                int id_animal = 0;
                if (currentAnimal != null)
                {
                    id_animal = currentAnimal.id;
                }

                // An empty weight is rejected here, before parsing. A non-numeric value makes
                // double.Parse throw, and the catch block shows that message as an alert.
                if (string.IsNullOrEmpty(this.entryWeight.Text))
                {
                    await DisplayAlert("Error", "Weighing is empty", "Ok");
                    this.entryWeight.Focus();
                    return;
                }

                double weight;
                if (string.IsNullOrEmpty(this.entryWeight.Text))
                {
                    weight = 0;
                }
                else
                {
                    weight = double.Parse(this.entryWeight.Text);
                }
                
                // The weighing is built with id 0, the UTC creation and update times of this
                // moment, the picker's date, and the hour as free text. Ownership comes from
                // currentUser, not from the global user.
                Weighing newWeighing = new Weighing();
                newWeighing.rp_number = this.entryAnimal.Text;
                newWeighing.createdAtApp = DateTime.UtcNow;
                newWeighing.updatedAtApp = DateTime.UtcNow;
                newWeighing.dated_at = this.pickerDate.Date;
                newWeighing.hour = this.entryHour.Text;
                newWeighing.comments = this.entryComment.Text;
                newWeighing.weight = weight;
                newWeighing.id = 0;
                newWeighing.animal_id = id_animal;
                newWeighing.owner_id = currentUser.id;
                newWeighing.owner_idApp = this.currentUser.idApp;
                newWeighing.User = this.currentUser;

                // The page is popped only after InsertWeight returns. If the insert throws, the
                // page stays open with the user's input intact.
                using (DataAccess context = new DataAccess())
                {
                    context.InsertWeight(newWeighing);
                    await Navigation.PopAsync(true);

                }
            }
            catch (Exception excep)
            {
                var error = excep.Message;
                await DisplayAlert("Error", error, "Ok");
            }
        }
    }
}
