/*
 * Lists the animals of one herd, fifty per page, using `AnimalCell` rows. Next and Previous move
 * `offset` by 50 and reload the list. Selecting an animal looks it up again by `rp_number` within
 * the user's app. If found, the page loads its detail and opens `AnimalShow`; if not, it shows a
 * translated alert. An empty first page hides both buttons and shows a message instead of the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace SyreLin
{
    public partial class HerdsAnimals : ContentPage
    {

		User currentUser;
        Herd currentHerd;
        string language;
        /// <summary>
        /// Starts as the count passed in by the caller. After each Next press it holds the size of
        /// the page just fetched, and only `ButtonNext_Clicked` reads it.
        /// </summary>
        int cantAnimalsHerd;
        private int offset;

        public HerdsAnimals(User user, Herd herd, int cantAnimals)
        {
            InitializeComponent();

            currentUser = user;
            currentHerd = herd;
            language = currentUser.language;
            offset = 0;
            cantAnimalsHerd = cantAnimals;

            labelTitle.FontSize = 30;

            labelTitle.Text = currentHerd.name;

			buttonBack.IsVisible = false;
			using (DataAccess data = new DataAccess())
			{
				string textButtonNext = data.GetTranslationText(currentUser.language, "hobo.actions.next");
				if (textButtonNext == string.Empty)
				{
					buttonNext.Text = "Next";
				}
				else
				{
					buttonNext.Text = textButtonNext;
				}

				string textButtonBack = data.GetTranslationText(currentUser.language, "hobo.actions.previous");
				if (textButtonBack == string.Empty)
				{
					buttonBack.Text = "Previous";
				}
				else
				{
					buttonBack.Text = textButtonBack;
				}
			}

			// This fetch decides button and empty-label visibility only. The same page is queried
			// again when the `ItemsSource` is assigned.
			List<Animal> animals = listAnimalsByHerdPagination(offset);
			if(animals.Count < 50)
			{
				buttonNext.IsVisible = false;
			}

			// Row height and template are set only when there are rows. The empty label is
			// collapsed by using an empty text and a font size of 0.
			if (animals.Count > 0)
            {
                labelEmpty.Text = "";
                labelEmpty.FontSize = 0;
                listViewAnimals.RowHeight = 180;
                listViewAnimals.ItemTemplate = new DataTemplate(typeof(AnimalCell));
                listViewAnimals.ItemsSource = listAnimalsByHerdPagination(offset);
            }
            else
            {
				// The empty case uses a fixed English text, unlike the translated message in the
				// selection handler.
				labelEmpty.Text = "No records to display";
				labelEmpty.FontSize = 20;
				buttonNext.IsVisible = false;
				buttonBack.IsVisible = false;
			}
            listViewAnimals.ItemSelected += ListViewAnimals_ItemSelected;
			buttonNext.Clicked += ButtonNext_Clicked;
			buttonBack.Clicked += ButtonBack_Clicked;
        }

		/// <summary>
		/// Opens a `DataAccess` per call and returns one page of this herd's animals at the given
		/// offset.
		/// </summary>
		private List<Animal> listAnimalsByHerdPagination(int offset)
		{
			using (DataAccess data = new DataAccess())
			{
				return data.getAnimalsByHerdPagination(currentHerd.idApp, currentHerd.id, offset);
			}
		}

		private void ButtonNext_Clicked(object sender, System.EventArgs e)
        {
            offset = offset + 50;
            using (DataAccess data = new DataAccess())
            {
				List<Animal> animals = listAnimalsByHerdPagination(offset);
				listViewAnimals.ItemsSource = animals;
				// Example: at offset 50, a fetch returning 7 animals sets `cantAnimalsHerd` to 7,
				// so Next is hidden below.
				cantAnimalsHerd = animals.Count;
			}
            buttonBack.IsVisible = true;
            if (cantAnimalsHerd < 50)
            {
                buttonNext.IsVisible = false;
            }
            
        }

        private void ButtonBack_Clicked(object sender, System.EventArgs e)
        {
            offset = offset - 50;
            using (DataAccess data = new DataAccess())
            {
                listViewAnimals.ItemsSource = listAnimalsByHerdPagination(offset);
            }
            buttonNext.IsVisible = true;
            // Previous is hidden when back on the first page, so `offset` cannot drop below 0
            // through the buttons.
            if (offset == 0)
            {
                buttonBack.IsVisible = false;
            }
        }

        private async void ListViewAnimals_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			try
			{
				// The event also fires with null when the selection is cleared.
				if (e.SelectedItem == null)
				{
					return;
				}
	            
				Animal selectedAnimal = (Animal)e.SelectedItem;
	            
				Animal animal = new Animal();
				AnimalDetail animalDetail = new AnimalDetail();
				using (DataAccess data = new DataAccess())
				{
					// A null result means no animal with that `rp_number` exists in the user's
					// app. The user gets an alert and stays on this page.
					animal = data.GetAnimalByRpNumber(selectedAnimal.rp_number, currentUser.idApp);
					
					if (animal == null)
					{
						string message = data.GetTranslationText(language, "hobo.collection.empty_message");
						if (message == string.Empty)
						{
							message = "No records to display";
						}
						await this.DisplayAlert("Error", message, "Ok");
						return;
					}

					animalDetail = data.GetAnimalDetail(animal.idApp);

					await this.Navigation.PushAsync(new AnimalShow(animal, animalDetail, currentUser), true);
				}
			}
			catch (Exception exception)
			{
				var val=exception.Message;
			} 
        }

		/// <summary>
		/// Overrides `OnAppearing` with an empty body and without calling the base method, so
		/// nothing is reloaded when the page comes back into view.
		/// </summary>
		protected override void OnAppearing()
		{

		}

    }
}
