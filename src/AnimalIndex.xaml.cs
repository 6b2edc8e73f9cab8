/*
 * Shows the current user's animals fifty at a time and opens an animal's detail page, either from
 * a tapped row or from a search by rp number. The constructor fills labels from the translation
 * table with English fallbacks, loads the first page and attaches the handlers. Next and Back move
 * a shared offset in steps of fifty and reload the list. Search and row selection both go through
 * searchAnimal, which loads the animal again before pushing its detail page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class AnimalIndex : ContentPage
    {
        User currentUser;
        String language;
        User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// These two are set only when the page is opened for a user other than the global
        /// signed-in user, that is, under a user grant; otherwise they stay empty and zero.
        /// </summary>
        String user_grant_email = String.Empty;
        int user_grant_id = 0;
        /// <summary>
        /// Row offset of the page on screen. It starts at zero and only Next and Back change it, in
        /// steps of 50, so it stays a multiple of 50.
        /// </summary>
        int offset;
        /// <summary>
        /// Seeded from the caller's count and then replaced with the row count of each page that
        /// Next loads; a value under 50 means no further page exists.
        /// </summary>
        int cantAnimals; 

        public AnimalIndex(User user,int animals_count)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;

            offset = 0;
            cantAnimals = animals_count;

            // Overwrite user info in case of a user grant
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            // Back starts hidden because the first page is at offset zero.
            buttonBack.IsVisible = false;

            using (DataAccess data = new DataAccess())
            {
                // Each label below uses the translated text for the user's language and falls back
                // to an English literal when the lookup returns an empty string.
                String nextButton = data.GetTranslationText(currentUser.language, "hobo.actions.next");
                if (nextButton == String.Empty)
                {
                    buttonNext.Text = "Next";
                }
                else
                {
                    buttonNext.Text = nextButton;
                }

                String backButton = data.GetTranslationText(currentUser.language, "hobo.actions.previous");
                if (backButton == String.Empty)
                {
                    buttonBack.Text = "Previous";
                }
                else
                {
                    buttonBack.Text = backButton;
                }

                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                String transTitle = data.GetTranslationText(language, "animals.index.heading");
                if (transTitle == String.Empty)
                {
                    labelTitle.Text = "Animal Database";
                }
                else
                {
                    labelTitle.Text = transTitle;
                }

                String transSearch = data.GetTranslationText(language, "animals.index.search");
                if (transSearch == String.Empty)
                {
                    buttonSearch.Text = "[Press here to search by eartag or name]";
                }
                else
                {
                    buttonSearch.Text = transSearch;
                }

                String transNewAnimal = data.GetTranslationText(language, "animals.new.heading");
                if (transNewAnimal == String.Empty)
                {
                    buttonNewAnimal.Text = "New animal";
                }
                else
                {
                    buttonNewAnimal.Text = transNewAnimal;
                }

                // The new-animal button is shown only when the grant between this page's user and
                // the global user has write permission for the Animal feature.
                if (data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Animal").write_permission)
                {
                    buttonNewAnimal.IsVisible = true;
                }
                else
                {
                    buttonNewAnimal.IsVisible = false;
                }
            }

            List<Animal> listAnimals = listAnimalsPagination(offset);
            // A first page shorter than 50 rows means nothing follows it, so Next is hidden; for
            // example, 12 animals give one page and no Next.
            if (listAnimals.Count < 50)
            {
                buttonNext.IsVisible = false;
            }

            if (listAnimals.Count > 0)
            {
                // A zero font size collapses the empty-state label so it takes no room above the
                // list.
                labelEmpty.Text = "";
                labelEmpty.FontSize = 0;
             
                listViewAnimals.ItemsSource = listAnimalsPagination(offset);
            }
            else
            {
               
                // With no rows at all, both navigation buttons are hidden and only the empty-state
                // text shows.
                labelEmpty.Text = "No records to display";
                labelEmpty.FontSize = 20;
                buttonNext.IsVisible = false;
                buttonBack.IsVisible = false;
            }

            buttonSearch.Clicked += ButtonSearch_Clicked;
            buttonNewAnimal.Clicked += ButtonNewAnimal_Clicked;
            listViewAnimals.ItemSelected += ListViewAnimals_ItemSelected;
            buttonNext.Clicked += ButtonNext_Clicked;
            buttonBack.Clicked += ButtonBack_Clicked;

        }

        /// <summary>
        /// Fetches the rows for the current user's app starting at the given offset; Next and Back
        /// assume each page holds 50 rows.
        /// </summary>
        private List<Animal> listAnimalsPagination(int offset)
        {
            using (DataAccess data = new DataAccess())
            {
                return data.getAnimalsPagination(currentUser.idApp, offset);
            }
        }

        private void ButtonNext_Clicked(object sender, EventArgs e)
        {
            // Worked case: from offset 50, Next loads rows from 100; if that call returns 20 rows,
            // cantAnimals becomes 20 and Next is hidden, while Back stays visible.
            offset = offset + 50;
            using (DataAccess data = new DataAccess())
            {
                var listAnimals = listAnimalsPagination(offset);
                listViewAnimals.ItemsSource = listAnimals;
                cantAnimals = listAnimals.Count;
            }
                buttonBack.IsVisible = true;

            if (cantAnimals <50)
            {

                buttonNext.IsVisible = false;
            }
        
        }

        private void ButtonBack_Clicked(object sender, EventArgs e)
        {
           // Back undoes one step; going from 50 to 0 hides Back again. Next is always shown here
           // because a later page has already been seen.
           offset = offset - 50;

            using (DataAccess data = new DataAccess())
            {
                listViewAnimals.ItemsSource = listAnimalsPagination(offset);
            }
            buttonNext.IsVisible = true;
            if (offset == 0)
            {
                buttonBack.IsVisible = false;
            }

        }

        private async void ButtonNewAnimal_Clicked(System.Object sender, EventArgs e)
        {
            using (DataAccess data = new DataAccess())
            {
                List<Herd> listHerds = new List<Herd>();
                listHerds = data.GetHerdsApp(currentUser.idApp);

                // A new animal needs a herd to belong to and a species to pick, so with no herds
                // or no species the page is popped instead of opening the form.
                if (listHerds.Count == 0)
                {
                    await Navigation.PopAsync(true);
                    return;
                }

                if (data.GetAllSpecies(currentUser.id).Count == 0)
                {
                    await Navigation.PopAsync(true);
                    return;
                }
                // The herd list already loaded here is handed to the new-animal form.
                await Navigation.PushAsync(new AnimalNew(currentUser, listHerds, null));
            }
        }

        private async void ButtonSearch_Clicked(System.Object sender, EventArgs e)
        {
            String rp_number = entrySearch.Text;

            // Only an exact empty string is rejected; any other text, spaces included, goes to the
            // lookup.
            if (rp_number == String.Empty)
            {
                await DisplayAlert("Error", "Rp Number is empty", "Ok");
            }
            else
            {
                searchAnimal(rp_number);

            }
        }


        protected override void OnAppearing()
        {
            try
            {
                // Runs each time the page comes back into view, such as after returning from
                // AnimalShow. It resets the search box and clears the selection, so tapping the
                // same row again raises ItemSelected.
                entrySearch.Text = String.Empty;
                //Clear the selected item on the listview

                if (listViewAnimals != null)
                {
                    listViewAnimals.ClearValue(ListView.SelectedItemProperty);
                }
            }catch(Exception e)
            {
                String msg = e.Message;
            }
        }

        void ListViewAnimals_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in OnAppearing raises this event with a null item, which is
            // ignored here.
            if (e.SelectedItem == null)
                return;
            Animal rp_number = (Animal)e.SelectedItem;
            // Only the row's rp number is used; searchAnimal reloads the animal from the data
            // layer.
            searchAnimal(rp_number.rp_number);
        }


        public async void searchAnimal(String rp)
        {
            String rp_number = rp;
            Animal animal = new Animal();
            AnimalDetail animalDetail = new AnimalDetail();

            using (DataAccess data = new DataAccess())
            {
                // The lookup is by rp number within the current user's app. A null result shows
                // the translated empty-collection message and the page stays put.
                animal = data.GetAnimalByRpNumber(rp_number, currentUser.idApp);

                if (animal == null)
                {
                    String transError = data.GetTranslationText(language, "hobo.collection.empty_message");
                    if (transError == String.Empty)
                    {
                       transError = "No records to display";
                    }
                    await DisplayAlert("Error", transError, "Ok");
                    return;
                }

                // The detail record is fetched by the animal's idApp and pushed together with the
                // animal and the user to AnimalShow.
                animalDetail = data.GetAnimalDetail(animal.idApp);

                await Navigation.PushAsync(new AnimalShow(animal, animalDetail, currentUser));
            }
        }

    }

}
