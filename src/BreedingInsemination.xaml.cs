/*
 * Shows the female animals waiting for service or insemination and records a breeding for one of
 * them. The constructor takes the first list of animals, fills the genetic and method pickers, and
 * sets the labels from translations, with English text when a translation comes back empty. Next
 * and Previous move a shared offset in steps of 100, fetch that page, filter it with
 * pending_service_warning, and swap the list's source. The add handler reads the pickers and date,
 * builds a Breeding for the animal whose button was pressed, passes it to BreedingValidates, and
 * drops that animal from the current list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Plugin.Connectivity;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace SyreLin
{
    public partial class BreedingInsemination: ContentPage
    {
        /// <summary>
        /// globalUser is read from Global when the page is built; currentUser is the user passed
        /// in, whose idApp, id and language drive every query here.
        /// </summary>
        User globalUser = Global.globalCurrentUser, currentUser;

        /// <summary>
        /// listGeneticResources and listGeneticsID are filled in the same order as
        /// pickerGenetic.Items, so one SelectedIndex picks the matching entry in all three.
        /// </summary>
        List<GeneticResource> listGeneticResources = new List<GeneticResource>();
        ObservableCollection<Animal> listAnimalsBreedings = new ObservableCollection<Animal>();
        IList<int> listGeneticsID = new List<int>();
        /// <summary>
        /// The grant fields stay empty or zero unless the page acts for a user other than the
        /// global one.
        /// </summary>
        string user_grant_email = string.Empty;
        int user_grant_id;
        string language;
        /// <summary>
        /// offset is the paging start passed to the query, moved in steps of 100.
        /// </summary>
        int offset;

        public BreedingInsemination(User user, ObservableCollection<Animal> listPendingInseminations, bool pagination)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;
            // The list view and listAnimalsBreedings share one collection, so a removal in the add
            // handler shows at once until a page change replaces it.
            listViewBreedings.ItemsSource = listPendingInseminations;
            listAnimalsBreedings = listPendingInseminations;
            offset = 0;
            buttonBack.IsVisible = false;

            // When currentUser is someone other than the logged-in global user, their email and id
            // are kept as the grant fields.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            // Without pagination both buttons stay hidden, so offset never leaves 0.
            if (!pagination)
            {
                buttonBack.IsVisible = false;
                buttonNext.IsVisible = false;
            }

            using (DataAccess data = new DataAccess())
            {
                // Each resource adds its name to the picker and its id to listGeneticsID in one
                // pass, which keeps the parallel order.
                listGeneticResources = data.GetGeneticsAppAndValbetra(currentUser.idApp, currentUser.id);
                foreach (GeneticResource genetic in listGeneticResources)
                {
                    pickerGenetic.Items.Add(genetic.name);
                    listGeneticsID.Add(genetic.id);
                }

                // GetTranslationText returning an empty string means no translation, so the
                // English default is used instead.
                string titleText = data.GetTranslationText(language, "breedings.index.females_without_service");
                labelTitle.Text = titleText == string.Empty ? "Females to be served / inseminated" : titleText;

                string nextText = data.GetTranslationText(currentUser.language, "hobo.actions.next");
                buttonNext.Text = nextText == string.Empty ? "Next" : nextText;

                string previousText = data.GetTranslationText(currentUser.language, "hobo.actions.previous");
                buttonBack.Text = previousText == string.Empty ? "Previous" : previousText;

                string serviceText = data.GetTranslationText(currentUser.language, "breedings.service_at");
                labelDate.Text = serviceText == string.Empty ? "Service at" : serviceText;

                string methodText = data.GetTranslationText(currentUser.language, "breedings.breeding_method");
                labelMethod.Text = methodText == string.Empty ? "Breeding method" : methodText;

                string geneticText = data.GetTranslationText(currentUser.language, "breedings.genetic_resource");
                labelGenetic.Text = geneticText == string.Empty ? "Genetic resource" : geneticText;
            }

            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            buttonNext.Clicked += ButtonNext_Clicked;
            buttonBack.Clicked += ButtonBack_Clicked;
            // The chosen item text is stored as breeding_method unchanged.
            pickerMethod.Items.Add("natural");
            pickerMethod.Items.Add("artificial");
        }

        /// <summary>
        /// Queries one page of pending animals for the app user at the given offset; the DataAccess
        /// is disposed once the list is returned.
        /// </summary>
        private List<Animal> listAnimalsPagination(int offset)
        {
            using (DataAccess data = new DataAccess())
            {
                return data.BreedingsPendingInseminationsPagination(currentUser.idApp, offset);
            }
        }

        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                // offset moves before the fetch, so the first press asks for offset 100.
                offset += 100;
                using (new DataAccess())
                {
                    progressBarSync.IsVisible = true;
                    // Each animal adds 0.01 and an awaited 250 ms animation, so a page of 100
                    // animals takes about 25 seconds to filter.
                    double progress = 0.01;
                    await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

                    List<Animal> pageAnimals = listAnimalsPagination(offset);
                    List<Animal> animalsPendingInseminations = new List<Animal>();
                    foreach (Animal animal in pageAnimals)
                    {
                        progress += 0.01;
                        await progressBarSync.ProgressTo(progress, 250, Easing.Linear);
                        // Only animals for which pending_service_warning(0, 3000) is true reach
                        // the list.
                        if (animal.pending_service_warning(0, 3000))
                        {
                            animalsPendingInseminations.Add(animal);
                        }
                    }
                    // A new collection replaces the old reference, so later removals act on the
                    // page now shown.
                    listAnimalsBreedings = new ObservableCollection<Animal>(animalsPendingInseminations);
                    listViewBreedings.ItemsSource = listAnimalsBreedings;
                }
                // Previous appears only after a page loads without an exception.
                buttonBack.IsVisible = true;
            }
            catch (Exception)
            {
            }
            // The progress bar is hidden whether the load finished or threw.
            progressBarSync.IsVisible = false;
        }

        private async void ButtonBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Stepping back from 100 gives 0, which hides Previous further down.
                offset -= 100;
                using (new DataAccess())
                {
                    progressBarSync.IsVisible = true;
                    double progress = 0.01;
                    await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

                    List<Animal> pageAnimals = listAnimalsPagination(offset);
                    List<Animal> animalsPendingInseminations = new List<Animal>();
                    foreach (Animal animal in pageAnimals)
                    {
                        progress += 0.01;
                        await progressBarSync.ProgressTo(progress, 250, Easing.Linear);
                        if (animal.pending_service_warning(0, 3000))
                        {
                            animalsPendingInseminations.Add(animal);
                        }
                    }
                    listAnimalsBreedings = new ObservableCollection<Animal>(animalsPendingInseminations);
                    listViewBreedings.ItemsSource = listAnimalsBreedings;
                }

                // After going back there is always a later page to return to, so Next is shown
                // again.
                buttonNext.IsVisible = true;
                if (offset == 0)
                {
                    buttonBack.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
            progressBarSync.IsVisible = false;
        }

        private async void buttonAddInsemination_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The genetic picker is checked before the method picker; the date picker always
                // has a value, so it is not checked.
                if (pickerGenetic.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Genetic is empty", "Ok");
                    pickerGenetic.Focus();
                    return;
                }
                if (pickerMethod.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Method is empty", "Ok");
                    pickerMethod.Focus();
                    return;
                }

                // The pressed button's CommandParameter is parsed as the animal's idApp; a value
                // that is not a number throws and is shown in the error alert.
                int animalIdApp = int.Parse(((Button)sender).CommandParameter.ToString());
                int geneticId = listGeneticsID[pickerGenetic.SelectedIndex];
                string method = pickerMethod.Items[pickerMethod.SelectedIndex];

                using (DataAccess data = new DataAccess())
                {
                    GeneticResource genetic = listGeneticResources[pickerGenetic.SelectedIndex];
                    // The stored animal is looked up to copy its id next to its idApp.
                    Animal animalSelected = data.GetAnimal(animalIdApp);

                    Breeding newBreeding = new Breeding();
                    newBreeding.service_at = pickerDate.Date;
                    newBreeding.breeding_method = method;
                    // A new record always starts with status "service" and end_of_lactancy false.
                    newBreeding.status = "service";
                    newBreeding.end_of_lactancy = false;
                    newBreeding.owner_id = currentUser.id;
                    newBreeding.owner_idApp = currentUser.idApp;
                    newBreeding.genetic_resource_id = geneticId;
                    newBreeding.genetic_resource_idApp = genetic.idApp;
                    newBreeding.animal_idApp = animalIdApp;
                    newBreeding.animal_id = animalSelected.id;
                    newBreeding.createdAtApp = DateTime.Now;
                    newBreeding.updatedAtApp = DateTime.Now;

                    // An empty Breeding and the new one go to BreedingValidates; the row is
                    // removed below only if that constructor does not throw.
                    new BreedingValidates(new Breeding(), newBreeding);

                    // SingleOrDefault throws if two listed animals share an idApp, and the catch
                    // then shows that message.
                    Animal served = listAnimalsBreedings.SingleOrDefault(animal => animal.idApp == newBreeding.animal_idApp);
                    if (served != null)
                    {
                        listAnimalsBreedings.Remove(served);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The full or empty panel is chosen only when the page appears, from the list's count at
        /// that moment.
        /// </summary>
        protected override void OnAppearing()
        {
            if (listAnimalsBreedings.Count > 0)
            {
                stackFull.IsVisible = true;
                stackEmpty.IsVisible = false;
                return;
            }
            stackFull.IsVisible = false;
            stackEmpty.IsVisible = true;
        }
    }
}
