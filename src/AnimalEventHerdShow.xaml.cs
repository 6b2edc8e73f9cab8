/*
 * Shows a herd's current animal events as a list with a translated heading, and opens an event's
 * detail page when one is selected.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class AnimalEventHerdShow : ContentPage
	{
		Herd currentHerd;
		string language;
		User currentUser;


		public AnimalEventHerdShow (Herd herd, User user)
		{
			InitializeComponent ();

			currentHerd = herd;
			currentUser = user;

			language = currentUser.language;
			using (DataAccess datos = new DataAccess ()) {

				labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Label));

				string translationText = datos.GetTranslationText (language, "animal_events.index.heading");
				// An empty translation means there is no text for the user's language, so the
				// English heading is used instead.
				if (translationText == string.Empty) {
					labelTitle.Text = "Health events";
				} else {
					labelTitle.Text = translationText;
				}
				listAnimalEvents.ItemsSource = datos.GetAnimalEventCurrentByHerd (currentHerd);			
				listAnimalEvents.ItemTemplate = new DataTemplate (typeof (AnimalEventCell));
			}
			listAnimalEvents.ItemSelected += ListAnimalEvents_ItemSelected;

		}

		async void ListAnimalEvents_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			// Selection can change to null, for example when it is cleared, and nothing is opened
			// then.
			if (e.SelectedItem == null) {
				return;
			}
			await this.Navigation.PushAsync (new AnimalEventShow ((AnimalEvent)e.SelectedItem, currentUser));
		}
	}
}
