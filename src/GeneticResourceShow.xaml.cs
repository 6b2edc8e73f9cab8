/*
 * Shows one genetic resource record on a Xamarin.Forms page in read-only form, and lets a user
 * holding a write grant switch to editing, validate the input and save it. The constructor fills
 * every caption from the translation table with English fallbacks and reads the user grant that
 * decides write permission. OnAppearing rebuilds the five pickers from the GeneticResource enums,
 * loads the record into paired entry and value-label controls, and then locks the page. The Edit
 * button unlocks the controls, and Save copies them back into the shared currentGeneticResource,
 * persists it through DataAccess, refreshes the labels and locks the page again. The string lists
 * hold raw enum names in the same order as the picker items, so a SelectedIndex can be mapped back
 * to a stored value.
 */
using System;
using System.Collections.Generic;



using Xamarin.Forms;

namespace SyreLin
{
    public partial class GeneticResourceShow : ContentPage
    {
        /// <summary>
        /// The record being shown; Save writes the edited values into this same object before
        /// persisting it, and OnAppearing reloads the controls from it.
        /// </summary>
        private GeneticResource currentGeneticResource; 
        /// <summary>
        /// The owner of the page's record; its language picks the translations and its dateFormat
        /// formats the birth date label.
        /// </summary>
        private User currentUser;
        private string language;
        /// <summary>
        /// These four lists hold untranslated enum names, index-aligned with the items of the
        /// matching picker, so picker index i maps to list[i] for storage whatever the display
        /// language. The status picker has no list because its items are already raw names.
        /// </summary>
        IList<string> listResources = new List<string>();
        IList<string> listSpecies = new List<string>();
        IList<string> listTest = new List<string>();
        IList<string> listStraws = new List<string>();
        /// <summary>
        /// The signed-in user, read once when the page is created; it is compared with currentUser
        /// and used as the grantee in the permission lookup.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// Set once in the constructor; blockObjects reads it so the Edit button only reappears
        /// after a save when the grant allows writing.
        /// </summary>
        private bool writePermission;
        /// <summary>
        /// Filled only when the page shows a record of a user other than the signed-in one.
        /// </summary>
        string user_grant_email = String.Empty;
        int user_grant_id;

        /// <summary>
        /// Sets captions and permissions only; the record's values and the picker contents are
        /// loaded later by OnAppearing, which runs after construction.
        /// </summary>
        public GeneticResourceShow(GeneticResource geneticResource, User user)
        {
			
            InitializeComponent ();

            currentGeneticResource  = geneticResource;
            currentUser = user;
            // Must be set before any translation lookup here and in OnAppearing, since every
            // lookup key is paired with this language.
            language = currentUser.language;

            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            labelTitle.Text = currentGeneticResource.name;
            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                
            using(DataAccess dataAccess = new DataAccess()){
                // Every caption follows the same rule: GetTranslationText returns an empty string
                // when no translation is found, and the hard-coded English text is used instead.
                string tmpString = dataAccess.GetTranslationText(language,"genetic_resources.hints.published");
                if(tmpString == String.Empty){
                    labelPubicDescription.Text = "Allows you to share this genetic resource as a public webpage.";  
                }else{
                    labelPubicDescription.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.published");
                if(tmpString == String.Empty){
                    labelPublic.Text = "Published";  
                }else{
                    labelPublic.Text = tmpString; 
                }   

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.name");
                if(tmpString == String.Empty){
                    labelName.Text = "Name";  
                }else{
                    labelName.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.short_name");
                if(tmpString == String.Empty){
                    labelShortName.Text = "Short name";  
                }else{
                    labelShortName.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.rp_number");
                if(tmpString == String.Empty){
                    labelRpNumber.Text = "Eartag / RP Number";  
                }else{
                    labelRpNumber.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.resource_type");
                if(tmpString == String.Empty){
                    labelResourceType.Text = "Resource type";  
                }else{
                    labelResourceType.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.species_type");
                if(tmpString == String.Empty){
                    labelSpeciesType.Text = "Species type";  
                }else{
                    labelSpeciesType.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.birth");
                if(tmpString == String.Empty){
                    labelBirthDate.Text = "Date of birth";  
                }else{
                    labelBirthDate.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.breed");
                if(tmpString == String.Empty){
                    labelBreed.Text = "Breed";  
                }else{
                    labelBreed.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.description");
                if(tmpString == String.Empty){
                    labelDescription.Text = "Description";  
                }else{
                    labelDescription.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.category");
                if(tmpString == String.Empty){
                    labelCategory.Text = "Category";  
                }else{
                    labelCategory.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.straws");
                if(tmpString == String.Empty){
                    labelStraws.Text = "Number of straws";  
                }else{
                    labelStraws.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.sexed_straws");
                if(tmpString == String.Empty){
                    labelSexedStraws.Text = "Sexed straws";  
                }else{
                    labelSexedStraws.Text = tmpString; 
                }

                // The test type caption is fixed English text and is not looked up.
                labelTestType.Text = "Test Type";

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.rates");
                if(tmpString == String.Empty){
                    labelRates.Text = "Rates";
                }else{
                    labelRates.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.father");
                if(tmpString == String.Empty){
                    labelFather.Text = "Sire information";
                }else{
                    labelFather.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.mother");
                if(tmpString == String.Empty){
                    labelMother.Text = "Dam information";
                }else{
                    labelMother.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.status");
                if(tmpString == String.Empty){
                    labelStatus.Text = "Status";
                }else{
                    labelStatus.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.hints.status");
                if(tmpString == String.Empty){
                    labelStatusDescription.Text = "Inactive resources not listed as available for new insemination services and deliveries.";
                }else{
                    labelStatusDescription.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.company");
                if(tmpString == String.Empty){
                    labelCompany.Text = "Company";
                }else{
                    labelCompany.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"genetic_resources.contact");
                if(tmpString == String.Empty){
                    labelContact.Text = "Company contact";
                }else{
                    labelContact.Text = tmpString; 
                }

                // Button captions come from the shared action keys under the hobo prefix rather
                // than the genetic_resources keys.
                tmpString = dataAccess.GetTranslationText(language,"hobo.actions.save");
                if(tmpString == String.Empty){
                    buttonSave.Text = "Save";  
                }else{
                    buttonSave.Text = tmpString; 
                }

                tmpString = dataAccess.GetTranslationText(language,"hobo.show.edit_link");
                if(tmpString == String.Empty){
                    buttonEdit.Text = "Edit";  
                }else{
                    buttonEdit.Text = tmpString; 
                }

                // The grant is looked up by owner id, grantee id and feature name. Without a grant
                // row, or with write_permission false, editing is hidden, even when the owner and
                // the signed-in user are the same person.
                UserGrant userGrant = dataAccess.GetUserGrantByFeature(currentUser.id,globalUser.id,"GeneticResource");
                writePermission = userGrant != null && userGrant.write_permission;
                if(userGrant != null && userGrant.write_permission){
                    buttonEdit.IsVisible = true;
                }else{
                    buttonEdit.IsVisible = false;
                }
            }

            // Handlers are attached once here, so each click raises its handler a single time for
            // the life of the page.
            buttonSave.Clicked += ButtonSave_Clicked;
            buttonEdit.Clicked += ButtonEdit_Clicked;
        }

        /// <summary>
        /// Switches the page into edit mode by showing the entry and picker controls, then scrolls
        /// back to the top without awaiting the scroll.
        /// </summary>
        private void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            unblockObjects();
            scrollPage.ScrollToAsync(0, 0, true);
        }

        /// <summary>
        /// Declared async void as an event handler, so every failure is caught locally and shown in
        /// an alert. Checks run in order (name, breed, then each picker); the first failed check
        /// alerts, focuses the control and returns before any field of the record is changed.
        /// </summary>
        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try{
                if(String.IsNullOrEmpty(entryName.Text))
                {
                    await DisplayAlert("Error", "Name is empty", "Ok");
                    entryName.Focus();
                    return;
                }

                if(String.IsNullOrEmpty(entryBreed.Text))
                {
                    await DisplayAlert("Error", "Breed is empty", "Ok");
                    entryBreed.Focus();
                    return;
                }

                // A SelectedIndex of -1 means the picker has no selection.
                if(pickerResourceType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Resources type is empty", "Ok");
                    pickerResourceType.Focus();
                    return;
                }

                if(pickerSexedStraws.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Sexed straws is empty", "Ok");
                    pickerSexedStraws.Focus();
                    return;
                }

                if(pickerSpeciesType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Species type is empty", "Ok");
                    pickerSpeciesType.Focus();
                    return;
                }

                if(pickerStatus.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Status is empty", "Ok");
                    pickerStatus.Focus();
                    return;
                }

                if(pickerTestType.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Test type is empty", "Ok");
                    pickerTestType.Focus();
                    return;
                }

                // Empty text counts as zero straws. Otherwise int.Parse throws on text such as
                // "12a" or on a value beyond the int range; the catch below shows that message,
                // and nothing is saved because this runs before any assignment to the record.
                int int_straws = 0;
                if(String.IsNullOrEmpty(entryStraws.Text))
                {
                    int_straws = 0;
                }else{
                    int_straws = int.Parse(entryStraws.Text);
                }

                // Picker indexes are turned into stored values through the parallel lists:
                // choosing the third resource type stores listResources[2], the raw enum name, not
                // the translated text shown to the user.
                string str_resource_type = listResources[pickerResourceType.SelectedIndex];
                string str_species_type = listSpecies[pickerSpeciesType.SelectedIndex];
                string str_test_type = listTest[pickerTestType.SelectedIndex];
                string str_sexed_straws = listStraws[pickerSexedStraws.SelectedIndex];

                // The edit time is stamped in UTC.
                currentGeneticResource.updatedAtApp = DateTime.UtcNow;
                currentGeneticResource.published = SwitchPublic.IsToggled;
                currentGeneticResource.description = entryDescription.Text;
                currentGeneticResource.name = entryName.Text;
                currentGeneticResource.short_name = entryShortName.Text;
                currentGeneticResource.rp_number = entryRpNumber.Text;
                currentGeneticResource.resource_type = str_resource_type;
                currentGeneticResource.species_type = str_species_type;

                currentGeneticResource.birth = pickerBirthDate.Date;
                currentGeneticResource.breed = entryBreed.Text;
                currentGeneticResource.description = entryDescription.Text;
                currentGeneticResource.category = entryCategory.Text;
                currentGeneticResource.straws = int_straws;
                currentGeneticResource.sexed_straws = str_sexed_straws;
                currentGeneticResource.test_type = str_test_type;
                currentGeneticResource.rates = entryRates.Text;
                currentGeneticResource.father = entryFather.Text;
                currentGeneticResource.mother = entryMother.Text;
                // Status is read from the picker items directly, because OnAppearing fills that
                // picker with raw enum names rather than translations.
                currentGeneticResource.status = pickerStatus.Items[pickerStatus.SelectedIndex];
                currentGeneticResource.company = entryCompany.Text;
                currentGeneticResource.contact = entryContact.Text;
                // The owner link is rewritten on every save from currentUser, using its idApp
                // value.
                currentGeneticResource.owner_idApp = currentUser.idApp;
                currentGeneticResource.User = currentUser;

                // If UpdateGeneticResource throws, the catch shows the message and the page stays
                // in edit mode, while the in-memory record already holds the new values.
                using(DataAccess dataAccess = new DataAccess()){
                    dataAccess.UpdateGeneticResource(currentGeneticResource);
                }

                using (DataAccess dataAccess = new DataAccess())
                {
                    // Re-derives each picker's index by walking the enum in declaration order and
                    // matching names against the stored value. Because the stored value came from
                    // lists built in that same order, the user's selection is reproduced; a value
                    // that matches no name leaves the index at 0.
                    int countEnum = 0;
                    int countEnumIndex = 0;
                    foreach (var name in Enum.GetValues(typeof(GeneticResource.Sexed_straws)))
                    {
                        if (currentGeneticResource.sexed_straws == name.ToString())
                        {
                            countEnumIndex = countEnum;
                        }
                        countEnum++;
                    }
                    pickerSexedStraws.SelectedIndex = countEnumIndex;


                    countEnum = 0;
                    countEnumIndex = 0;
                    foreach (var name in Enum.GetValues(typeof(GeneticResource.Resource_type)))
                    {
                        if (currentGeneticResource.resource_type == name.ToString())
                        {
                            countEnumIndex = countEnum;
                        }
                        countEnum++;
                    }
                    pickerResourceType.SelectedIndex = countEnumIndex;


                    countEnum = 0;
                    countEnumIndex = 0;
                    foreach (var name in Enum.GetValues(typeof(GeneticResource.Species_type)))
                    {
                        if (currentGeneticResource.species_type == name.ToString())
                        {
                            countEnumIndex = countEnum;
                        }
                        countEnum++;
                    }

                    pickerSpeciesType.SelectedIndex = countEnumIndex;


                    countEnum = 0;
                    countEnumIndex = 0;
                    foreach (var name in Enum.GetValues(typeof(GeneticResource.Test_type)))
                    {
                        if (currentGeneticResource.test_type == name.ToString())
                        {
                            countEnumIndex = countEnum;
                        }
                        countEnum++;
                    }

                    pickerTestType.SelectedIndex = countEnumIndex;


                    countEnum = 0;
                    countEnumIndex = 0;
                    foreach (var name in Enum.GetValues(typeof(GeneticResource.Status)))
                    {
                        if (currentGeneticResource.status == name.ToString())
                        {
                            countEnumIndex = countEnum;
                        }
                        countEnum++;
                    }


                    pickerStatus.SelectedIndex = countEnumIndex;
                }

                // After saving, both the entries and the value labels are refreshed from the
                // record so view mode shows what was stored.
                labelTitle.Text = currentGeneticResource.name;

                SwitchPublic.IsToggled = currentGeneticResource.published;
                entryName.Text = currentGeneticResource.name;
                labelNameValue.Text = currentGeneticResource.name;
                entryShortName.Text = currentGeneticResource.short_name;
                labelShortNameValue.Text = currentGeneticResource.short_name;
                entryRpNumber.Text = currentGeneticResource.rp_number;
                labelRpNumberValue.Text = currentGeneticResource.rp_number;
                entryBreed.Text = currentGeneticResource.breed;
                labelBreedValue.Text = currentGeneticResource.breed;
                entryDescription.Text = currentGeneticResource.description;
                labelDescriptionValue.Text = currentGeneticResource.description;
                entryCategory.Text = currentGeneticResource.category;
                labelCategoryValue.Text = currentGeneticResource.category;
                // The straws value label is refreshed further down, together with the
                // picker-backed labels.
                entryStraws.Text = currentGeneticResource.straws.ToString();
                labelBirthDateValue.Text = currentGeneticResource.birth.ToString(currentUser.dateFormat);
                entryRates.Text = currentGeneticResource.rates;
                labelRatesValue.Text = currentGeneticResource.rates;
                entryFather.Text = currentGeneticResource.father;
                labelFatherValue.Text = currentGeneticResource.father;
                entryMother.Text = currentGeneticResource.mother;
                labelMotherValue.Text = currentGeneticResource.mother;
                entryCompany.Text = currentGeneticResource.company;
                labelCompanyValue.Text = currentGeneticResource.company;
                entryContact.Text = currentGeneticResource.contact;
                labelContactValue.Text = currentGeneticResource.contact;

                // The status label shows the stored raw name, the same text as the untranslated
                // status picker item.
                labelStatusValue.Text = currentGeneticResource.status;
                labelStrawsValue.Text = currentGeneticResource.straws.ToString();
                // These labels read from the picker items rather than the record, so they show the
                // translated text for the stored value.
                labelSexedStrawsValue.Text = pickerSexedStraws.Items[pickerSexedStraws.SelectedIndex];
                labelResourceTypeValue.Text = pickerResourceType.Items[pickerResourceType.SelectedIndex];
                labelSpeciesTypeValue.Text = pickerSpeciesType.Items[pickerSpeciesType.SelectedIndex];
                labelTestTypeValue.Text = pickerTestType.Items[pickerTestType.SelectedIndex];

                // Returns the page to view mode and waits for the scroll to the top before the
                // handler finishes.
                blockObjects();
                await scrollPage.ScrollToAsync(0, 0, true);
            }catch(Exception exception){
                string exceptionMessage = exception.Message;
                await DisplayAlert("Error", exceptionMessage, "Ok");
            }

        }

        /// <summary>
        /// Puts the page in view mode: every entry and picker is hidden and its value label is
        /// shown, while the published switch stays visible but disabled. Each control pair here
        /// must mirror unblockObjects exactly, or a field would show both controls or neither.
        /// </summary>
        public void blockObjects(){
            SwitchPublic.IsEnabled = false;
            entryName.IsVisible = false;
            labelNameValue.IsVisible = true;
            entryShortName.IsVisible = false;
            labelShortNameValue.IsVisible = true;
            entryRpNumber.IsVisible = false;
            labelRpNumberValue.IsVisible = true;
            entryBreed.IsVisible = false;
            labelBreedValue.IsVisible = true; 
            pickerResourceType.IsVisible = false; 
            labelResourceTypeValue.IsVisible = true;
            pickerSpeciesType.IsVisible = false;
            labelSpeciesTypeValue.IsVisible = true;
            pickerBirthDate.IsVisible = false;
            labelBirthDateValue.IsVisible = true;
            entryDescription.IsVisible = false;
            labelDescriptionValue.IsVisible = true;
            entryCategory.IsVisible = false;
            labelCategoryValue.IsVisible = true;
            entryStraws.IsVisible = false;
            labelStrawsValue.IsVisible = true; 
            pickerSexedStraws.IsVisible = false;
            labelSexedStrawsValue.IsVisible = true;
            pickerTestType.IsVisible = false;
            labelTestTypeValue.IsVisible = true;
            entryRates.IsVisible = false;
            labelRatesValue.IsVisible = true;
            entryFather.IsVisible = false;
            labelFatherValue.IsVisible = true;
            entryMother.IsVisible = false;
            labelMotherValue.IsVisible = true;
            entryCompany.IsVisible = false;
            labelCompanyValue.IsVisible = true;
            entryContact.IsVisible = false;
            labelContactValue.IsVisible = true;
            pickerStatus.IsVisible = false;
            labelStatusValue.IsVisible = true;
            buttonSave.IsVisible = false;
            // Edit is shown again only when the grant allows writing, since this method also runs
            // after every save.
            buttonEdit.IsVisible = writePermission;
        }

        /// <summary>
        /// Puts the page in edit mode, the exact inverse of blockObjects. It does not check
        /// writePermission itself; it is reached through the Edit button, which is shown only when
        /// that permission is set.
        /// </summary>
        public void unblockObjects(){
            SwitchPublic.IsEnabled = true;
            entryName.IsVisible = true;
            labelNameValue.IsVisible = false;
            entryShortName.IsVisible = true;
            labelShortNameValue.IsVisible = false;
            entryRpNumber.IsVisible = true;
            labelRpNumberValue.IsVisible = false;
            entryBreed.IsVisible = true;
            labelBreedValue.IsVisible = false;  
            pickerResourceType.IsVisible = true; 
            labelResourceTypeValue.IsVisible = false;
            pickerSpeciesType.IsVisible = true;
            labelSpeciesTypeValue.IsVisible = false;
            pickerBirthDate.IsVisible = true;
            labelBirthDateValue.IsVisible = false;
            entryDescription.IsVisible = true;
            labelDescriptionValue.IsVisible = false;
            entryCategory.IsVisible = true;
            labelCategoryValue.IsVisible = false;
            entryStraws.IsVisible = true;
            labelStrawsValue.IsVisible = false;  
            pickerSexedStraws.IsVisible = true; 
            labelSexedStrawsValue.IsVisible = false;
            pickerTestType.IsVisible = true;
            labelTestTypeValue.IsVisible = false;
            entryRates.IsVisible = true;
            labelRatesValue.IsVisible = false;
            entryFather.IsVisible = true;
            labelFatherValue.IsVisible = false;
            entryMother.IsVisible = true;
            labelMotherValue.IsVisible = false;
            entryCompany.IsVisible = true;
            labelCompanyValue.IsVisible = false;
            entryContact.IsVisible = true;
            labelContactValue.IsVisible = false;
            pickerStatus.IsVisible = true;
            labelStatusValue.IsVisible = false;
            buttonSave.IsVisible = true;
            buttonEdit.IsVisible = false;
        }

        /// <summary>
        /// Runs every time the page appears. It rebuilds all pickers and lists from scratch,
        /// reloads every control from currentGeneticResource and returns the page to view mode, so
        /// edits that were not saved are discarded when the page comes back.
        /// </summary>
        protected override void OnAppearing()
        {
            using(DataAccess dataAccess = new DataAccess()){
                int countEnum = 0;
                int countEnumIndex = 0;

                // The picker items and the parallel list are cleared together so that repeated
                // appearances neither duplicate entries nor break the index alignment between
                // them.
                pickerSexedStraws.Items.Clear();
                listStraws.Clear();
                foreach (var name in Enum.GetValues(typeof(GeneticResource.Sexed_straws)))
                {
                    // The translation key is the prefix plus the enum name; when no translation
                    // exists, the raw enum name is shown instead.
                    string tmpString = dataAccess.GetTranslationText(language, "activerecord.attributes.genetic_resource/sexed_straws."+name);
                    if(tmpString == string.Empty){
                        tmpString = name.ToString();
                    }

                    pickerSexedStraws.Items.Add(tmpString);

                    // If the stored value matches no enum name, for example when it is null on a
                    // new record, countEnumIndex stays 0 and the first item is selected.
                    if(currentGeneticResource.sexed_straws == name.ToString())
                    {
                        countEnumIndex = countEnum;
                    }

                    countEnum++;
                    listStraws.Add(name.ToString());
                }
                // The selection is set only after all items have been added, and the value label
                // copies that item's display text.
                pickerSexedStraws.SelectedIndex = countEnumIndex;
                labelSexedStrawsValue.Text = pickerSexedStraws.Items[pickerSexedStraws.SelectedIndex];


                countEnum = 0;
                countEnumIndex = 0;
                pickerResourceType.Items.Clear();
                listResources.Clear();
                foreach (var name in Enum.GetValues(typeof(GeneticResource.Resource_type)))
                {
                    // Resource types use the resource_types key prefix, with the same fallback to
                    // the raw enum name.
                    string tmpString = dataAccess.GetTranslationText(language, "activerecord.attributes.genetic_resource/resource_types."+name);
                    if(tmpString == string.Empty){
                        tmpString = name.ToString();
                    }

                    pickerResourceType.Items.Add(tmpString);

                    if(currentGeneticResource.resource_type == name.ToString())
                    {
                        countEnumIndex = countEnum;
                    }

                    countEnum++;
                    listResources.Add(name.ToString());
                }
                pickerResourceType.SelectedIndex = countEnumIndex;
                labelResourceTypeValue.Text = pickerResourceType.Items[pickerResourceType.SelectedIndex];


                countEnum = 0;
                countEnumIndex = 0;
                pickerSpeciesType.Items.Clear();
                listSpecies.Clear();
                foreach (var name in Enum.GetValues(typeof(GeneticResource.Species_type)))
                {
                    // Species names are translated from the animal attribute keys, not the
                    // genetic_resource ones.
                    string tmpString = dataAccess.GetTranslationText(language, "activerecord.attributes.animal/species_types."+name);
                    if(tmpString == string.Empty){
                        tmpString = name.ToString();
                    }

                    pickerSpeciesType.Items.Add(tmpString);

                    if(currentGeneticResource.species_type == name.ToString())
                    {
                        countEnumIndex = countEnum;
                    }

                    countEnum++;
                    listSpecies.Add(name.ToString());
                }

                pickerSpeciesType.SelectedIndex = countEnumIndex;
                labelSpeciesTypeValue.Text = pickerSpeciesType.Items[pickerSpeciesType.SelectedIndex];


                countEnum = 0;
                countEnumIndex = 0;
                pickerTestType.Items.Clear();
                listTest.Clear();
                foreach (var name in Enum.GetValues(typeof(GeneticResource.Test_type)))
                {
                    // Test types follow the same pattern, with their keys under test_types.
                    string tmpString = dataAccess.GetTranslationText(language, "activerecord.attributes.genetic_resource/test_types."+name);
                    if(tmpString == string.Empty){
                        tmpString = name.ToString();
                    }

                    pickerTestType.Items.Add(tmpString);

                    if(currentGeneticResource.test_type == name.ToString())
                    {
                        countEnumIndex = countEnum;
                    }

                    countEnum++;
                    listTest.Add(name.ToString());
                }

                pickerTestType.SelectedIndex = countEnumIndex;
                labelTestTypeValue.Text = pickerTestType.Items[pickerTestType.SelectedIndex];


                countEnum = 0;
                countEnumIndex = 0;
                // The status picker gets raw enum names with no translation and no parallel list,
                // which is why Save reads pickerStatus.Items directly.
                pickerStatus.Items.Clear();
                foreach (var name in Enum.GetValues(typeof(GeneticResource.Status)))
                {
                    pickerStatus.Items.Add(name.ToString());

                    if(currentGeneticResource.status == name.ToString())
                    {
                        countEnumIndex = countEnum;
                    }

                    countEnum++;
                }
                // As with the other pickers, a stored status that matches no enum name selects the
                // first item.
                pickerStatus.SelectedIndex = countEnumIndex;
            }

            SwitchPublic.IsToggled = currentGeneticResource.published;
            entryName.Text = currentGeneticResource.name;
            labelNameValue.Text = currentGeneticResource.name;
            entryShortName.Text = currentGeneticResource.short_name;
            labelShortNameValue.Text = currentGeneticResource.short_name;
            entryRpNumber.Text = currentGeneticResource.rp_number;
            labelRpNumberValue.Text = currentGeneticResource.rp_number;
            entryBreed.Text = currentGeneticResource.breed;
            labelBreedValue.Text = currentGeneticResource.breed;
            entryDescription.Text = currentGeneticResource.description;
            labelDescriptionValue.Text = currentGeneticResource.description;
            entryCategory.Text = currentGeneticResource.category;
            labelCategoryValue.Text = currentGeneticResource.category;
            entryStraws.Text = currentGeneticResource.straws.ToString();
            labelStrawsValue.Text = currentGeneticResource.straws.ToString();
            // The birth date label uses the owner's dateFormat string, while the date picker below
            // takes the raw DateTime that Save reads back.
            labelBirthDateValue.Text = currentGeneticResource.birth.ToString(currentUser.dateFormat);
            pickerBirthDate.Date = currentGeneticResource.birth;
            entryRates.Text = currentGeneticResource.rates;
            labelRatesValue.Text = currentGeneticResource.rates;
            entryFather.Text = currentGeneticResource.father;
            labelFatherValue.Text = currentGeneticResource.father;
            entryMother.Text = currentGeneticResource.mother;
            labelMotherValue.Text = currentGeneticResource.mother;
            entryCompany.Text = currentGeneticResource.company;
            labelCompanyValue.Text = currentGeneticResource.company;
            entryContact.Text = currentGeneticResource.contact;
            labelContactValue.Text = currentGeneticResource.contact;

            labelStatusValue.Text = currentGeneticResource.status;

            // Every appearance ends in view mode, whatever state the page was left in.
            blockObjects();
        }
    }
}
