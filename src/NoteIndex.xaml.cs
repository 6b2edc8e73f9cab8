/*
 * Lists the notes passed in and opens NoteChat for the one chosen. Selecting an item loads all
 * messages for that note's farm from DataAccess and pushes NoteChat with them. OnAppearing clears
 * the selection so the same item can be picked again after returning.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class NoteIndex : ContentPage
	{
		User currentUser = null;

		List<Note> listNotes = new List<Note>();

		public NoteIndex(User user, List<Note> notes)
		{
			InitializeComponent();

			currentUser = user;
			listNotes = notes;

			this.labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

			// The title depends only on whether the list passed in is empty.
			if (listNotes.Count == 0)
			{
				this.labelTitle.Text = "No existen registros";
			}
			else
			{
				this.labelTitle.Text = "Notas";
			}

			this.listViewNotes.ItemsSource = listNotes;
			this.listViewNotes.ItemSelected += ListViewNotes_ItemSelected;

		}

		private async void ListViewNotes_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection in OnAppearing raises ItemSelected with null, which is
			// ignored here.
			if (e.SelectedItem == null)
			{
				return;
			}
			Note noteFarm = (Note)e.SelectedItem;

			List<Note> allMessages;

			using (DataAccess data = new DataAccess())
			{
				allMessages = data.GetMessages(noteFarm.farm);

			}

			await this.Navigation.PushAsync(new NoteChat(currentUser, allMessages, noteFarm));
		}

		protected override void OnAppearing()
		{
			listViewNotes.ClearValue(ListView.SelectedItemProperty);
		}
	}
}
