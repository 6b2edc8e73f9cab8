/*
 * Builds a form for recording a new service of one animal and saves it through BreedingValidates.
 * The constructor fills the labels from the translation table, loads the owner's genetic resources
 * into a picker while keeping their ids in a parallel list, and offers two fixed breeding methods.
 * On save, both pickers must have a selection. The chosen values and the picked date fill a new
 * Breeding, which is validated against a blank record, and the page closes only if that raises no
 * exception.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace SyreLin
{
    public partial class BreedingNew : ContentPage
    {
        User currentUser;
        Animal currentAnimal;
        List<GeneticResource> geneticResources;
        IList<int> listGeneticsID = new List<int>();
        String language;
        public BreedingNew(User user, Animal animal)
        {
            InitializeComponent();
            currentUser = user;
            currentAnimal = animal;
            language = currentUser.language;
            using (DataAccess conn = new DataAccess())
            {
                String tituloApp = conn.GetTranslationText(language, "breedings.index.heading");
                // Each label falls back to English text when its translation comes back empty.
                if (tituloApp == "")
                {
                    tituloApp = "Breedings and Lactations";
                }
                labelTitle.Text = tituloApp;
                labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));

                String geneticTemp = conn.GetTranslationText(language, "breedings.genetic_resource");
                if (geneticTemp == "")
                {
                    geneticTemp = "Genetic Resource";
                }
                labelGenetic.Text = geneticTemp;

                String methodTemp = conn.GetTranslationText(language, "breedings.breeding_method");
                if (methodTemp == "")
                {
                    methodTemp = "Breeding method";
                }
                labelMethod.Text = methodTemp;

                String serviceDateTemp = conn.GetTranslationText(language, "breedings.service_at");
                if (serviceDateTemp == "")
                {
                    serviceDateTemp = "Service date";
                }
                labelServiceDate.Text = serviceDateTemp;

                String saveTemp = conn.GetTranslationText(language, "hobo.actions.save");
                if (saveTemp == "")
                {
                    buttonSave.Text = "Save";
                }
                else
                {
                    buttonSave.Text = saveTemp;
                }
            }

            using (DataAccess conn = new DataAccess ()) 
            {
                geneticResources = conn.GetGeneticsApp(currentUser.idApp);
            }

            // The picker items, listGeneticsID and geneticResources share one order, so one picker
            // index addresses all three; picking the second name gives index 1, which is read as
            // listGeneticsID[1] and geneticResources[1].idApp.
            foreach(GeneticResource genetica in geneticResources)
            {
                pickerGenetic.Items.Add(genetica.name.ToString());
                listGeneticsID.Add(genetica.id);
            }

            // The picked text is stored as is in breeding_method.
            pickerMethod.Items.Add("natural");
            pickerMethod.Items.Add("artificial");

            buttonSave.Clicked += ButtonSave_Clicked;
        }

        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen; the handler returns, so the form stays
            // open for correction.
            if (pickerGenetic.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Genetic is empty", "Ok");
                pickerGenetic.Focus();
            return;
            }
            int genetic_id = listGeneticsID[pickerGenetic.SelectedIndex];

            if (pickerMethod.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Method is empty", "Ok");
                pickerMethod.Focus();
            return;
            }
            string methodTemp = pickerMethod.Items[pickerMethod.SelectedIndex];

            // A new record starts with id 0, status "service", no end of lactation, and both app
            // timestamps in UTC.
            Breeding breeding = new Breeding();
            breeding.createdAtApp = DateTime.UtcNow;
            breeding.updatedAtApp = DateTime.UtcNow;
            breeding.owner_id = currentUser.id;
            breeding.owner_idApp = currentUser.idApp;
            breeding.animal_idApp = currentAnimal.idApp;
            breeding.animal_id = int.Parse(currentAnimal.id.ToString());
            breeding.status = "service";
            breeding.end_of_lactancy = false;
            breeding.service_at = pickerServiceDate.Date;
            breeding.genetic_resource_id = genetic_id;
            breeding.genetic_resource_idApp = geneticResources[pickerGenetic.SelectedIndex].idApp;
            breeding.breeding_method = methodTemp;
            breeding.id = 0;
            using (DataAccess conn = new DataAccess())
            {
                try
                {
                            // A fresh Breeding serves as the first argument because there is no
                            // stored record yet; an exception from the validation is shown and
                            // leaves the page open.
                            new BreedingValidates(new Breeding(), breeding);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Ok");
                    return;
                }
            }
            // This is reached only when validation threw nothing; it returns to the previous page
            // with animation.
            await this.Navigation.PopAsync (true);
        }
    }
}
