/*
 * Shows one animal in an editable form and writes the edits back through DataAccess. The
 * constructor fills each field from the Animal passed in, sets each caption from a translation
 * lookup in the user's language with an English fallback, and fills the species and herd pickers
 * along with lists of their idApp values kept in the same order. ButtonUpdate_Clicked, wired at
 * the end of the constructor, checks both pickers and the birth weight, copies the form into the
 * same Animal object, saves it with UpdateAnimal and pops the page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace SyreLin
{		
	public partial class AnimalEdit : ContentPage
	{
        /// <summary>
        /// The save handler overwrites this object's fields and passes this same object to
        /// UpdateAnimal.
        /// </summary>
        private Animal currentAnimal;
        private User currentUser;

        private List<Species> species;
        private List<Herd> herds;

        /// <summary>
        /// Taken from currentUser and used as the language key for every GetTranslationText call in
        /// the constructor.
        /// </summary>
        private string language;

        /// <summary>
        /// Kept in the same order as pickerSpecies.Items: position n holds the idApp of the species
        /// shown at picker index n. The save handler relies on this to turn SelectedIndex into an
        /// id, and listHerds does the same for pickerHerd.
        /// </summary>
        private IList<int> listSpecies = new List<int>();
        private IList<int> listHerds = new List<int>();
        /// <summary>
        /// Read once when the page is built, so later changes to Global.globalCurrentUser do not
        /// reach this page.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// Set only when the page is opened for a user other than the global current user;
        /// otherwise the id stays 0 and the email stays empty.
        /// </summary>
        private int user_grant_id;
        private string user_grant_email = string.Empty;

        public AnimalEdit(Animal animal, User user, List<Herd> herdsBasicUser, List<Species> speciesBasicUser)
		{
			InitializeComponent ();
            currentAnimal = animal;
            currentUser = user;
            language = currentUser.language;


            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            labelRpNumberValue.Text = currentAnimal.rp_number;
            entryLongName.Text = currentAnimal.long_name;
            entryBreed.Text = currentAnimal.breed;
            entryCategory.Text = currentAnimal.category;
            // A null male flag shows the switch off, so saving without touching it stores false.
            switchMale.IsToggled = currentAnimal.male ?? false;
            // A null birth date leaves the DatePicker at its own default. The save handler always
            // writes entryBirthDate.Date back, so saving stores that date.
            if (currentAnimal.birth_date != null) entryBirthDate.Date = currentAnimal.birth_date.Value;
            // A null birth weight gives an empty string here, which the save handler turns back
            // into null.
            entryBirthWeight.Text = currentAnimal.birth_weight.ToString();
            entryRpDam.Text = currentAnimal.rp_dam;
            entryDamName.Text = currentAnimal.dam_name;
            entryRpSire.Text = currentAnimal.rp_sire;
            entrySireName.Text = currentAnimal.sire_name;
            entryComments.Text = currentAnimal.comments;
            entryRfidTag.Text = currentAnimal.rfid_tag;

            using(DataAccess da = new DataAccess())
            {
                string text;
                //animal_controls.controller.flash_animal_label
                text = da.GetTranslationText(language, "animal_controls.controller.flash_animal_label");
                // Each lookup below follows the same rule: an empty result means there is no
                // translation, so a fixed English caption is used instead.
                if (text == string.Empty)
                {
                    text = "Animal";
                }

                // For rp_number "A12" with no translation, this gives "Animal A12".
                labelTitle.Text = text + " " + currentAnimal.rp_number;

                //animals.rp_number
                text = da.GetTranslationText(language, "animals.rp_number");
                if (text == string.Empty)
                {
                    labelRpNumber.Text = "Rp number";
                }
                else
                {
                    labelRpNumber.Text = text;
                }

                //animals.long_name
                text = da.GetTranslationText(language, "animals.long_name");
                if (text == string.Empty)
                {
                    labelLongName.Text = "Name";
                }
                else
                {
                    labelLongName.Text = text;
                }
                //animals.species_type
                text = da.GetTranslationText(language, "animals.species_type");
                if (text == string.Empty)
                {
                    labelSpecies.Text = "Species Type";
                }
                else
                {
                    labelSpecies.Text = text;
                }


                //animals.breed
                text = da.GetTranslationText(language, "animals.breed");
                if (text == String.Empty)
                {
                    labelBreed.Text = "Breed";
                }
                else
                {
                    labelBreed.Text = text;
                }

                //animals.birth_date
                text = da.GetTranslationText(language, "animals.birth_date");
                if (text == String.Empty)
                {
                    labelBirthDate.Text = "BirthDate";
                }
                else
                {
                    labelBirthDate.Text = text;
                }

                //animals.birth_weight
                text = da.GetTranslationText(language, "animals.birth_weight");
                if (text == String.Empty)
                {
                    labelBirthWeight.Text = "Birth weight";
                }
                else
                {
                    labelBirthWeight.Text = text;
                }

                //animals.category
                text = da.GetTranslationText(language, "animals.category");
                if (text == String.Empty)
                {
                    labelCategory.Text = "Category";
                }
                else
                {
                    labelCategory.Text = text;
                }

                //animals.rp_dam
                text = da.GetTranslationText(language, "animals.rp_dam");
                if (text == String.Empty)
                {
                    labelRpDam.Text = "RP Dam";
                }
                else
                {
                    labelRpDam.Text = text;
                }

                //animals.dam_name
                text = da.GetTranslationText(language, "animals.dam_name");
                if (text == String.Empty)
                {
                    labelDamName.Text = "Dam name";
                }
                else
                {
                    labelDamName.Text = text;
                }

                //animals.rp_sire
                text = da.GetTranslationText(language, "animals.rp_sire");
                if (text == String.Empty)
                {
                    labelRpSire.Text = "RP Sire";
                }
                else
                {
                    labelRpSire.Text = text;
                }

                //animals.sire_name
                text = da.GetTranslationText(language, "animals.sire_name");
                if (text == String.Empty)
                {
                    labelSireName.Text = "Sire name";
                }
                else
                {
                    labelSireName.Text = text;
                }

                //animals.rfid_tag
                text = da.GetTranslationText(language, "animals.rfid_tag");
                if (text == String.Empty)
                {
                    labelRfidTag.Text = "RFID tag";
                }
                else
                {
                    labelRfidTag.Text = text;
                }

                //charts.animal_control.total_average.herd
                text = da.GetTranslationText(language, "charts.animal_control.total_average.herd");
                if (text == String.Empty)
                {
                    labelHerd.Text = "Herd";
                }
                else
                {
                    labelHerd.Text = text;
                }

                //animals.comments
                text = da.GetTranslationText(language, "animals.comments");
                if (text == String.Empty)
                {
                    labelComments.Text = "Comments";
                }
                else
                {
                    labelComments.Text = text;
                }

                //animals.male
                text = da.GetTranslationText(language, "animals.male");
                if (text == String.Empty)
                {
                    labelMale.Text = "Male";
                }
                else
                {
                    labelMale.Text = text;
                }

                //hobo.actions.save
                text = da.GetTranslationText(language, "hobo.actions.save");
                if (text == String.Empty)
                {
                    buttonUpdate.Text = "Save";
                }
                else
                {
                    buttonUpdate.Text = text;
                }
            }
            
            //Combobox of Species
            int i = 0;
            int specieSelected = 0;
            int j = 0;
            int herdSelected = 0;
            using (var da = new DataAccess())
            {
                // Species are loaded for globalUser.id, while herds below are loaded for
                // currentUser.idApp. The two pickers therefore draw on different users when the
                // page is opened for someone else.
                species = da.GetAllSpecies(globalUser.id);
                foreach (Species specie in species)
                {
                    ((IList<int>)listSpecies).Add(specie.idApp);
                    pickerSpecies.Items.Add(specie.name);
                    // There is no break, so if several species share the code, the last one wins.
                    // For example, codes [a, b, c] and species_type b give index 1.
                    if (currentAnimal.species_type == specie.code)
                    {
                        specieSelected = i;
                    }
                    i++;
                }

                //Combobox of Herds
                herds = da.GetHerdsApp(currentUser.idApp);
                foreach (Herd herd in herds)
                {
                    // Added in the same loop as the picker item, so listHerds indices line up with
                    // pickerHerd indices.
                    listHerds.Add(herd.idApp);
                    pickerHerd.Items.Add(herd.name);

                    if (herd.idApp == currentAnimal.herd_idApp)
                    {
                        herdSelected = j;
                    }
                    j++;
                }
            }

            // Both indices start at 0, so an animal whose species code or herd idApp matches
            // nothing opens with the first entry of that picker chosen.
            pickerSpecies.SelectedIndex = specieSelected;
            pickerHerd.SelectedIndex = herdSelected;

            //Asignación de evento para cada elemento del Form
            buttonUpdate.Clicked += ButtonUpdate_Clicked;
        }

        /// <summary>
        /// Every check and lookup runs before any field of currentAnimal is written, so an early
        /// return after an alert leaves the animal unchanged.
        /// </summary>
        public async void ButtonUpdate_Clicked(object sender, EventArgs e)
		{
            //Verificar que se selecciono la especie
            if (pickerSpecies.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Species is empty", "Ok");                
                pickerSpecies.Focus();
                return;
            }

            // The picker position is mapped to the species idApp through listSpecies, which was
            // filled in the same order as the picker items.
            int species_idApp = listSpecies[pickerSpecies.SelectedIndex];

            //Verificar que se selecciono el herd
            if (pickerHerd.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Herd is empty", "Ok");
                pickerHerd.Focus();
                return;
            }

            int herd_idApp = listHerds[pickerHerd.SelectedIndex];                     

            Herd herd = new Herd();
            Species specie = new Species();
            int globalHerdId = 0;
            int globalidAppHerd = 0;

            using (var da = new DataAccess())
            {
                // The fetched species record supplies the code stored in species_type further
                // down.
                specie = da.GetSpeciesApp(species_idApp);
                //Buscar las id globales
                if (currentUser.permission_level >= 500)
                {
                    herd = da.getHerdApp(herd_idApp);

                    if (herd.id != 0)
                    {
                        globalHerdId = herd.id;
                    }

                    globalidAppHerd = herd.idApp;
                }
                else
                {
                    globalHerdId = da.getHerdApp(herd_idApp).id;
                    globalidAppHerd = herd_idApp;
                }
            }

            int birth_weight = 0;
            // Empty text skips parsing and leaves birth_weight at 0. Otherwise TryParse must read
            // the whole text as an int, so "350" passes while "350.5" or "abc" shows the alert.
            if (!string.IsNullOrEmpty(entryBirthWeight.Text) && !int.TryParse(entryBirthWeight.Text, out birth_weight))
            {
                await DisplayAlert("Error", "Birth weight is not a number", "Ok");
                entryBirthWeight.Focus();
                return;
            }


            
            
			currentAnimal.breed = entryBreed.Text;
			currentAnimal.rp_dam = entryRpDam.Text;
            // The owner is the user the page was opened for, which can differ from the global
            // user.
            currentAnimal.owner_id = currentUser.id;
			currentAnimal.herd_id = globalHerdId;
			currentAnimal.category = entryCategory.Text;
			currentAnimal.rp_sire = entryRpSire.Text;
			currentAnimal.comments = entryComments.Text;
			// Empty text stores null rather than the 0 kept in birth_weight, so a blank field and
			// a typed 0 are saved differently.
			currentAnimal.birth_weight = string.IsNullOrEmpty(entryBirthWeight.Text) ? (int?)null : birth_weight;
			currentAnimal.species_type = specie.code;
			currentAnimal.sire_name = entrySireName.Text;
			// Read back from the read-only label, so the number stays the one shown when the page
			// opened.
			currentAnimal.rp_number = labelRpNumberValue.Text;
			currentAnimal.long_name = entryLongName.Text;
			currentAnimal.birth_date = entryBirthDate.Date;
			currentAnimal.male = switchMale.IsToggled;
			currentAnimal.dam_name = entryDamName.Text;
			currentAnimal.rfid_tag = entryRfidTag.Text;
			// Stamped in UTC at the moment of saving, before the write below.
			currentAnimal.updatedAtApp = DateTime.UtcNow;


            
            // Takes the herd idApp chosen by the permission branch above, next to the herd_id
            // already set from globalHerdId.
            currentAnimal.herd_idApp = globalidAppHerd;
            currentAnimal.owner_idApp = currentUser.idApp;


            using (var da = new DataAccess())
			{
                // This is the only write. All edits reach storage together through this one
                // UpdateAnimal call.
                da.UpdateAnimal(currentAnimal);
			}

			// The animated pop returns to the previous page only after the update has run.
			await Navigation.PopAsync (true);
        }
    }
}
