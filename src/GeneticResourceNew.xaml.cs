/*
 * Shows a form for creating a new genetic resource for a given user and saves it through
 * DataAccess. The constructor first fills every label with translated text from
 * DataAccess.GetTranslationText, using an English default whenever the lookup returns an empty
 * string. It then fills the pickers from the GeneticResource enums: each picker shows the
 * translated name, while a parallel list keeps the raw enum name at the same index. On save, the
 * handler checks the required fields and uses those lists to turn picker indexes back into enum
 * names. It then builds a GeneticResource owned by the passed-in user, inserts it with
 * DataAccess.InsertGenetic and pops the page; any exception is shown in an alert.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class GeneticResourceNew : ContentPage
    {
        /// <summary>
        /// The user the new resource is created for; its id, idApp and language decide ownership
        /// and the language of every label on the page.
        /// </summary>
        User currentUser;
        string language;
        /// <summary>
        /// Read from Global.globalCurrentUser when the page object is created, before the
        /// constructor body runs, so it reflects whichever user was global at that moment.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        
        /// <summary>
        /// These four lists run parallel to the picker items: index i holds the untranslated enum
        /// name of the item shown at index i. The save handler depends on this alignment to map
        /// SelectedIndex back to a stored value, so items and list entries must always be appended
        /// together and in the same order.
        /// </summary>
        IList<string> listResourcesType = new List<string>();
        IList<string> listSpecies = new List<string>();
        IList<string> listTestType = new List<string>();
        IList<string> listSexedStraws = new List<string>();

        /// <summary>
        /// Stays 0 and empty unless the page is opened for a user other than the global one.
        /// </summary>
        int user_grant_id;
        string user_grant_email = string.Empty;

        public GeneticResourceNew(User user)
        {
            InitializeComponent();
          

            currentUser = user;
            // The language comes from the user passed in, not from the global user, so labels
            // follow the target user's language.
            language = currentUser.language;

           

            // The grant fields are filled only when the target user differs from the global user;
            // when they are the same, the defaults set at declaration remain.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            
            // One DataAccess instance serves every label lookup below and is disposed when this
            // block ends.
            using (var data = new DataAccess())
            {

               labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                // An empty result from GetTranslationText means there is no translation for the
                // key, so the English text is used instead. Every label below follows the same
                // pattern with its own key.
                string headingString = data.GetTranslationText(language, "genetic_resources.new.heading");
                if (headingString == string.Empty)
                {
                    labelTitle.Text = "New genetic resource";
                }
                else
                {
                    labelTitle.Text = headingString;
                }

                // This is the hint text shown under the Published switch; the key sits under
                // "genetic_resources.hints" rather than directly under "genetic_resources".
                string labelPublishedString = data.GetTranslationText(language, "genetic_resources.hints.published");
                if (labelPublishedString == string.Empty)
                {
                    labelPubicDescription.Text = "Allows you to share this genetic resource as a public webpage.";
                }
                else
                {
                    labelPubicDescription.Text = labelPublishedString;
                }

                string publicString = data.GetTranslationText(language, "genetic_resources.published");
                if (publicString == string.Empty)
                {
                    labelPublic.Text = "Published";
                }
                else
                {
                    labelPublic.Text = publicString;
                }

                string nameString = data.GetTranslationText(language, "genetic_resources.name");
                if (nameString == string.Empty)
                {
                    labelName.Text = "Name";
                }
                else
                {
                    labelName.Text = nameString;
                }


                string shortNameString = data.GetTranslationText(language, "genetic_resources.short_name");
                if (shortNameString == string.Empty)
                {
                    labelShortName.Text = "Short name";
                }
                else
                {
                    labelShortName.Text = shortNameString;
                }
                string rpString = data.GetTranslationText(language, "genetic_resources.rp_number");
                if (rpString == string.Empty)
                {
                    labelRpNumber.Text = "Eartag / RP Number";
                }
                else
                {
                    labelRpNumber.Text = rpString;
                }
                string resourceTypePickerString = data.GetTranslationText(language, "genetic_resources.resource_type");
                if (resourceTypePickerString == string.Empty)
                {
                    labelResourceType.Text = "Resource type";
                }
                else
                {
                    labelResourceType.Text = resourceTypePickerString;
                }
                string speciesTypeString = data.GetTranslationText(language, "genetic_resources.species_type");
                if (speciesTypeString == string.Empty)
                {
                    labelSpeciesType.Text = "Species type";
                }
                else
                {
                    labelSpeciesType.Text = speciesTypeString;
                }
                string birthDateString = data.GetTranslationText(language, "genetic_resources.birth");
                if (birthDateString == string.Empty)
                {
                    labelBirthDate.Text = "Date of birth";
                }
                else
                {
                    labelBirthDate.Text = birthDateString;
                }
                string breedString = data.GetTranslationText(language, "genetic_resources.breed");
                if (breedString == string.Empty)
                {
                    labelBreed.Text = "Breed";
                }
                else
                {
                    labelBreed.Text = breedString;
                }
                string descriptionString = data.GetTranslationText(language, "genetic_resources.description");
                if (descriptionString == string.Empty)
                {
                    labelDescription.Text = "Description";
                }
                else
                {
                    labelDescription.Text = descriptionString;
                }
                string categoryString = data.GetTranslationText(language, "genetic_resources.category");
                if (categoryString == string.Empty)
                {
                    labelCategory.Text = "Category";
                }
                else
                {
                    labelCategory.Text = categoryString;
                }
                string strawsString = data.GetTranslationText(language, "genetic_resources.straws");
                if (strawsString == string.Empty)
                {
                    labelStraws.Text = "Number of straws";
                }
                else
                {
                    labelStraws.Text = strawsString;
                }
                string sexedStrawsString = data.GetTranslationText(language, "genetic_resources.sexed_straws");
                if (sexedStrawsString == string.Empty)
                {
                    labelSexedStraws.Text = "Sexed straws";
                }
                else
                {
                    labelSexedStraws.Text = sexedStrawsString;
                }

                // The Test Type label is a fixed English string with no translation lookup, unlike
                // the labels around it.
                string labelTestTypeString = "Test Type";
                   
                labelTestType.Text = labelTestTypeString;
                

                string ratesString = data.GetTranslationText(language, "genetic_resources.rates");
                if (ratesString == string.Empty)
                {
                    labelRates.Text = "Rates";
                }
                else
                {
                    labelRates.Text = ratesString;
                }
                string fatherString = data.GetTranslationText(language, "genetic_resources.father");
                if (fatherString == string.Empty)
                {
                    labelFather.Text = "Sire information";
                }
                else
                {
                    labelFather.Text = fatherString;
                }
                string motherString = data.GetTranslationText(language, "genetic_resources.mother");
                if (motherString == string.Empty)
                {
                    labelMother.Text = "Dam information";
                }
                else
                {
                    labelMother.Text = motherString;
                }
                string statusString = data.GetTranslationText(language, "genetic_resources.status");
                if (statusString == string.Empty)
                {
                    labelStatus.Text = "Status";
                }
                else
                {
                    labelStatus.Text = statusString;
                }
                // This is the hint that explains the Status field; it is shown beside the Status
                // picker.
                string hintStatusString = data.GetTranslationText(language, "genetic_resources.hints.status");
                if (hintStatusString == string.Empty)
                {
                    labelStatusDescription.Text = "Inactive resources not listed as available for new insemination services and deliveries.";
                }
                else
                {
                    labelStatusDescription.Text = hintStatusString;
                }
                string companyString = data.GetTranslationText(language, "genetic_resources.company");
                if (companyString == string.Empty)
                {
                    labelCompany.Text = "Company";
                }
                else
                {
                    labelCompany.Text = companyString;
                }
                string contactString = data.GetTranslationText(language, "genetic_resources.contact");
                if (contactString == string.Empty)
                {
                    labelContact.Text = "Company contact";
                }
                else
                {
                    labelContact.Text = contactString;
                }

                // The Save button text comes from the shared "hobo.actions" namespace rather than
                // "genetic_resources".
                string saveString = data.GetTranslationText(language, "hobo.actions.save");
                if (saveString == string.Empty)
                {
                    buttonSave.Text = "Save";
                }
                else
                {
                    buttonSave.Text = saveString;
                }
            }

            // For each Resource_type value, the translation key is built from the enum name, for
            // example "activerecord.attributes.genetic_resource/resource_types." plus
            // t.ToString(). If a value X has no translation, the picker shows "X" and the list
            // also holds "X". A new DataAccess is opened and disposed for each enum value.
            foreach (GeneticResource.Resource_type t in Enum.GetValues(typeof(GeneticResource.Resource_type)))
            {
                using (var data = new DataAccess())
                {
                    string nomString = data.GetTranslationText(language, "activerecord.attributes.genetic_resource/resource_types." + t.ToString());
                    if (nomString == string.Empty)
                    {
                        nomString = t.ToString();
                    }


                    pickerResourceType.Items.Add(nomString);

                }
                // The raw name is added in the same loop pass as its picker item, which keeps the
                // picker and listResourcesType at the same length and index order.
                listResourcesType.Add(t.ToString());
            }


            // Species translations are looked up under the "animal/species_types" prefix, not a
            // "genetic_resource/" prefix like the other pickers.
            foreach (GeneticResource.Species_type t in Enum.GetValues(typeof(GeneticResource.Species_type)))
            {
                using (var data = new DataAccess())
                {
                    string nomString = data.GetTranslationText(language, "activerecord.attributes.animal/species_types." + t.ToString());
                    if (nomString == string.Empty)
                    {
                        nomString = t.ToString();
                    }

                    pickerSpeciesType.Items.Add(nomString);

                }
                listSpecies.Add(t.ToString());
            }

            // Test types use the same translate-or-fall-back pattern, and listTestType stays
            // index-aligned with pickerTestType.
            foreach (GeneticResource.Test_type t in Enum.GetValues(typeof(GeneticResource.Test_type)))
            {
                using (var data = new DataAccess())
                {
                    string nomString = data.GetTranslationText(language, "activerecord.attributes.genetic_resource/test_types." + t.ToString());
                    if (nomString == string.Empty)
                    {
                        nomString = t.ToString();
                    }

                    pickerTestType.Items.Add(nomString);

                }
                listTestType.Add(t.ToString());
            }
          

            // Sexed straws options follow the same pattern, so listSexedStraws[i] is the enum name
            // behind pickerSexedStraws item i.
            foreach (GeneticResource.Sexed_straws t in Enum.GetValues(typeof(GeneticResource.Sexed_straws)))
            {
                using (var data = new DataAccess())
                {
                    string nomString = data.GetTranslationText(language, "activerecord.attributes.genetic_resource/sexed_straws." + t.ToString());
                    if (nomString == string.Empty)
                    {
                        nomString = t.ToString();
                    }

                    pickerSexedStraws.Items.Add(nomString);

                }
                listSexedStraws.Add(t.ToString());
            }

            // Status options show the raw enum names with no translation and have no parallel
            // list. The save handler therefore reads the selected item text itself as the stored
            // status.
            foreach (GeneticResource.Status t in Enum.GetValues(typeof(GeneticResource.Status)))
            {
                pickerStatus.Items.Add(t.ToString());

            }

            // The handler is attached only after all pickers are filled, so a save can never see
            // half-built option lists.
            buttonSave.Clicked += ButtonSave_Clicked;

        }

        

        /// <summary>
        /// Runs the checks in a fixed order: the first one that fails shows an alert, moves focus
        /// to the offending control and returns without saving. Because the method is async void,
        /// exceptions cannot reach the caller, so the surrounding try/catch is the only place they
        /// are reported.
        /// </summary>
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {

            int intStraws;

            try
            {
                // Required fields

                if (string.IsNullOrEmpty(entryName.Text))
                {
                    await DisplayAlert("Error", "Name is empty", "Ok");
                    entryName.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(entryBreed.Text))
                {
                    await DisplayAlert("Error", "Breed is empty", "Ok");
                    entryBreed.Focus();
                    return;
                }

                // SelectedIndex is -1 when nothing has been chosen; all five pickers must have a
                // selection before the method continues.
                if (pickerResourceType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Resources type is empty", "Ok");
                    pickerResourceType.Focus();
                    return;
                }

                if (pickerSexedStraws.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Sexed straws is empty", "Ok");
                    pickerSexedStraws.Focus();
                    return;
                }

                if (pickerSpeciesType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Species type is empty", "Ok");
                    pickerSpeciesType.Focus();
                    return;
                }

                if (pickerStatus.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Status is empty", "Ok");
                    pickerStatus.Focus();
                    return;
                }


                if (pickerTestType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Test type is empty", "Ok");
                    pickerTestType.Focus();
                    return;
                }

                // The straws count is optional and defaults to 0 when the field is left blank.
                // int.Parse throws on input such as "12a" or on values above int.MaxValue. The
                // catch below turns that into an alert, and nothing is saved.
                if (string.IsNullOrEmpty(entryStraws.Text))
                {
                    intStraws = 0;
                }
                else
                {
                    intStraws = int.Parse(entryStraws.Text);
                }
                
                // Each picker's SelectedIndex is used to index its parallel list, so the
                // untranslated enum name is stored, not the displayed text. For example, index 2
                // stores listSpecies[2] whatever language the picker shows.
                var resourcesType = listResourcesType[pickerResourceType.SelectedIndex];

                var species = listSpecies[pickerSpeciesType.SelectedIndex];
                var testType = listTestType[pickerTestType.SelectedIndex];
                var sexedStraws = listSexedStraws[pickerSexedStraws.SelectedIndex];

                GeneticResource geneticResource = new GeneticResource();

                geneticResource.owner_id = currentUser.id;
                // Two separate DateTime.UtcNow calls are used, so createdAtApp and updatedAtApp
                // can differ by a few ticks.
                geneticResource.updatedAtApp = DateTime.UtcNow;
                geneticResource.createdAtApp = DateTime.UtcNow;
               
                // Published comes straight from the switch state; it is never validated.
                geneticResource.published = SwitchPublic.IsToggled;

                geneticResource.description = entryDescription.Text;
                geneticResource.name = entryName.Text;
                geneticResource.short_name = entryShortName.Text;
                geneticResource.rp_number = entryRpNumber.Text;
                geneticResource.resource_type = resourcesType;
                geneticResource.species_type = species;
                // The birth date is always taken from the date picker, which always holds some
                // date, so this field can never be missing.
                geneticResource.birth = pickerBirthDate.Date;
                geneticResource.breed = entryBreed.Text;
                geneticResource.description = entryDescription.Text;
                geneticResource.category = entryCategory.Text;
                geneticResource.straws = intStraws;

                geneticResource.sexed_straws = sexedStraws;

                geneticResource.test_type = testType;


                geneticResource.rates = entryRates.Text;
                geneticResource.father = entryFather.Text;
                geneticResource.mother = entryMother.Text;
                // Status is stored as the picker's item text, which is the enum name because that
                // picker is filled with raw names.
                geneticResource.status = (pickerStatus.Items[pickerStatus.SelectedIndex]);
                geneticResource.company = entryCompany.Text;
                 geneticResource.contact = entryContact.Text; 
              


                // The id is set to 0, and ownership is also recorded through owner_idApp and a
                // direct reference to the user object.
                geneticResource.id = 0;
                geneticResource.owner_idApp = currentUser.idApp;
                geneticResource.User = currentUser;
                
                


                // The page is popped only after InsertGenetic returns without throwing. If the
                // insert fails, the page stays open and the catch shows the error.
                using (var data = new DataAccess())
                {
                    data.InsertGenetic(geneticResource);
                }


                // Returns to the previous page with animation once the record is stored.
                await Navigation.PopAsync(true);


            }
            catch (Exception er)
            {
                 er.Message.ToString();
                // Any failure during building or inserting the record, including a bad straws
                // number, is shown with its exception message. The form keeps its contents so the
                // user can correct the input and try again.
                await DisplayAlert("Error", er.Message, "Ok");
            }
            
        }

    }
}
