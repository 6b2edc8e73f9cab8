/*
 * Shows the stored precipitations in a ListView. The list is reloaded by currentUser.idApp on
 * every appearance, and an empty message is shown when nothing comes back. Selecting a row opens
 * PrecipitationShow for that row.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.Connectivity;
using Newtonsoft.Json;

namespace SyreLin
{
	public partial class PrecipitationList: ContentPage
	{
		User globalUser = Global.globalCurrentUser;
		User currentUser;
		String language;
		List<Precipitation> listPrecipitations;
		public PrecipitationList(User user, List<Precipitation> precipitations)
		{
			InitializeComponent();
			currentUser = user;
			language = currentUser.language;
			listPrecipitations = precipitations;

			// Stays hidden until OnAppearing finds no rows.
			labelEmpty.IsVisible = false;     

			labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
			using (var data = new DataAccess())
			{
				String title = data.GetTranslationText(language, "precipitations.index.heading");
				if (title == String.Empty)
					labelTitle.Text = "Precipitations";
				else
					labelTitle.Text = title;
			}

			ListPrecipitations.ItemSelected += ListPrecipitations_ItemSelected;
		}

		/// <summary>
		/// Clearing the selection in OnAppearing raises this event again with null, which is
		/// ignored here.
		/// </summary>
		async void ListPrecipitations_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			// If no item was selected
			if (e.SelectedItem == null)
			{
				return;
			}

			await Navigation.PushAsync(new PrecipitationShow((Precipitation)e.SelectedItem, currentUser), true);
		}

		protected override void OnAppearing ()
		{
			using (var data = new DataAccess())
			{
				// Replaces the constructor's list, so records added elsewhere appear on return.
				listPrecipitations = data.GetPrecipitationsApp(currentUser.idApp);

				if (listPrecipitations.Count == 0)
				{
					String textEmpty = data.GetTranslationText(language, "hobo.collection.empty_message");
					if (textEmpty == String.Empty)
						labelEmpty.Text = "No records to display";
					else
						labelEmpty.Text = textEmpty;
					labelEmpty.IsVisible = true;
				}
			}

			ListPrecipitations.ItemsSource = listPrecipitations;
			// Clearing the selection lets the same row be tapped again after coming back.
			if(ListPrecipitations != null)
				ListPrecipitations.ClearValue(ListView.SelectedItemProperty);  
		}
	}
}
