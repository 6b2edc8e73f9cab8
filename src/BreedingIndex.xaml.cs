/*
 * Shows a breeding menu page with four buttons whose texts are translated into the user's
 * language, with English fallbacks. Each click loads a list through DataAccess and pushes the
 * matching page. The services, pregnants and lactations handlers first fill in the missing local
 * animal link of each breeding and save it. The inseminations handler filters animals by
 * pending_service_warning and animates a progress bar. When there are more than 100 candidates, it
 * switches to the first page of a paginated query and passes that fact on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class BreedingIndex : ContentPage
    {
        /// <summary>
        /// Read once, when the page is created; it is compared with the user passed in, to tell
        /// whether another user's data is shown.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        User currentUser;
        string user_grant_email = string.Empty;
        int user_grant_id;
        int screenWidth = DependencyService.Get<IScreenData>().widthScreen();
        string language;

        public BreedingIndex(User user)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;

            // Viewing another account's data: its e-mail and server id are kept apart from the
            // logged-in user.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            // Any exception during setup is swallowed. If it happens before the handlers are
            // attached, the page shows without working buttons.
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    string titleText = data.GetTranslationText(currentUser.language, "breedings.menu_item");
                    labelTitle.Text = titleText == string.Empty ? "Breeding" : titleText;
                }

                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                using (DataAccess data = new DataAccess())
                {
                    string inseminationsText = data.GetTranslationText(language, "breedings.index.females_without_service");
                    buttonInseminations.Text = inseminationsText == string.Empty ? "Females to be served / inseminated" : inseminationsText;

                    string servicesText = data.GetTranslationText(language, "breedings.index.unconfirmed");
                    buttonServices.Text = servicesText == string.Empty ? "Insemination services with unconfirmed status" : servicesText;

                    string pregnantsText = data.GetTranslationText(language, "breedings.index.to_calve_next_months");
                    buttonPregnants.Text = pregnantsText == string.Empty ? "Pregnants to calve in next months" : pregnantsText;

                    string lactationsText = data.GetTranslationText(language, "breedings.index.active_lactation");
                    buttonLactations.Text = lactationsText == string.Empty ? "Active lactations" : lactationsText;
                }

                buttonInseminations.Clicked += ButtonInseminations_Clicked;
                buttonServices.Clicked += ButtonServices_Clicked;
                buttonPregnants.Clicked += ButtonPregnants_Clicked;
                buttonLactations.Clicked += ButtonLactations_Clicked;
            }
            catch (Exception)
            {
            }
        }

        private async void ButtonInseminations_Clicked(object sender, EventArgs e)
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    progressBarSync.IsVisible = true;
                    double progress = 0.01;
                    await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

                    bool pagination = false;
                    List<Animal> animalsPendingInseminations = new List<Animal>();
                    // The full list is loaded first only to be counted. Above 100 animals it is
                    // replaced by page 0, and pagination tells BreedingInsemination that more
                    // pages exist; for example, 250 animals load page 0 with pagination true.
                    List<Animal> animals = data.BreedingsPendingInseminations(currentUser.idApp);
                    if (animals.Count > 100)
                    {
                        animals = data.BreedingsPendingInseminationsPagination(currentUser.idApp, 0);
                        pagination = true;
                    }

                    foreach (Animal animal in animals)
                    {
                        // Each animal awaits a 250 ms animation, so 100 animals take about 25
                        // seconds, and the value reaches about 1.0 after 99 animals.
                        progress += 0.01;
                        await progressBarSync.ProgressTo(progress, 250, Easing.Linear);
                        // Only animals for which pending_service_warning(0, 3000) returns true are
                        // listed.
                        if (animal.pending_service_warning(0, 3000))
                        {
                            animalsPendingInseminations.Add(animal);
                        }
                    }

                    progressBarSync.IsVisible = false;
                    // The filtered list is handed over as an ObservableCollection, so the next
                    // page can bind to it.
                    ObservableCollection<Animal> pending = new ObservableCollection<Animal>(animalsPendingInseminations);
                    await Navigation.PushAsync(new BreedingInsemination(currentUser, pending, pagination));
                }
            }
            catch (Exception)
            {
                // On failure the bar is hidden and no page is pushed.
                progressBarSync.IsVisible = false;
            }
        }

        private async void ButtonServices_Clicked(object sender, EventArgs e)
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    // This query is keyed by the server id, whereas the inseminations query uses
                    // idApp.
                    List<Breeding> breedings = data.getBreedingServices(currentUser.id);
                    foreach (Breeding breeding in breedings)
                    {
                        // A breeding that has a server animal id but no local link gets the local
                        // idApp of that animal and is saved. The next page then receives linked
                        // records, and later visits skip the lookup.
                        if (breeding.animal_idApp == 0 && breeding.animal_id != 0)
                        {
                            breeding.animal_idApp = data.GetAnimalValbetra(breeding.animal_id).idApp;
                            data.updateBreeding(breeding);
                        }
                    }
                    await Navigation.PushAsync(new BreedingService(currentUser, breedings));
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ButtonPregnants_Clicked(object sender, EventArgs e)
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    List<Breeding> breedings = data.getBreedingPregnants(currentUser.id);
                    foreach (Breeding breeding in breedings)
                    {
                        // Same backfill as for services, before the pregnants page opens.
                        if (breeding.animal_idApp == 0 && breeding.animal_id != 0)
                        {
                            breeding.animal_idApp = data.GetAnimalValbetra(breeding.animal_id).idApp;
                            data.updateBreeding(breeding);
                        }
                    }
                    await Navigation.PushAsync(new BreedingPregnant(currentUser, breedings));
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ButtonLactations_Clicked(object sender, EventArgs e)
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    List<Breeding> breedings = data.getBreedingLactations(currentUser.id);
                    foreach (Breeding breeding in breedings)
                    {
                        // Same backfill as for services, before the lactations page opens.
                        if (breeding.animal_idApp == 0 && breeding.animal_id != 0)
                        {
                            breeding.animal_idApp = data.GetAnimalValbetra(breeding.animal_id).idApp;
                            data.updateBreeding(breeding);
                        }
                    }
                    await Navigation.PushAsync(new BreedingLactation(currentUser, breedings));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Nothing is refreshed when the page reappears; lists are loaded only on a click.
        /// </summary>
        protected override void OnAppearing()
        {
        }
    }
}
