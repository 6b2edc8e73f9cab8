/*
 * Chat-style page listing one farm's notes and posting a new one when stackNewMessage is tapped.
 * OnStackNew builds a Note from the entry text, the current user and the chosen farm note. Users
 * at permission_level 500 or above save it locally, sync if enabled, and reload the farm's
 * messages from DataAccess. Lower levels send it through notesSynchronization and show the notes
 * that come back, or open Premium_required when none do. The entry is disabled and the indicator
 * shown while this runs, and restored after success or error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class NoteChat : ContentPage
	{
		User currentUser = null;
		List<Note> listMessages = new List<Note>();
		Note currentNoteFarm = null;

		public NoteChat(User user, List<Note> notes, Note noteFarm)
		{
			InitializeComponent();

			this.listMessages = notes;

			this.listViewNotes.ItemsSource = listMessages;

			currentUser = user;
			currentNoteFarm = noteFarm;


			TapGestureRecognizer tstackNewMessage = new TapGestureRecognizer();
			tstackNewMessage.Tapped += (s, e) =>
			{
				OnStackNew();
			};

			stackNewMessage.GestureRecognizers.Add(tstackNewMessage);


		}


		protected override void OnAppearing()
		{
			if (listViewNotes != null)
			{
				listViewNotes.ClearValue(ListView.SelectedItemProperty);
			}
		}

		private async void OnStackNew()
		{
			try
			{

				// An empty entry only gets focus back; nothing is sent.
				if (String.IsNullOrEmpty(entryMessage.Text))
				{
					entryMessage.Focus();
				}
				else
				{
					entryMessage.IsEnabled = false;

					Note newNote = new Note();
					newNote.id = 0;
					newNote.owner_email = currentUser.email_address;
					newNote.owner = currentUser.id;
					newNote.owner_idApp = currentUser.idApp;
					newNote.farm_name = currentNoteFarm.farm_name;
					newNote.farm = currentNoteFarm.farm;
					newNote.content = entryMessage.Text;
					newNote.updatedAtApp = DateTime.Now;
					newNote.createdAtApp = DateTime.Now;
					newNote.created_at = DateTime.Now;
					newNote.updated_at = DateTime.Now;

					awaitActivityIndicator.IsVisible = true;
					awaitActivityIndicator.IsRunning = true;

					using (DataAccess data = new DataAccess())
					{
						Synchronization synchronization = new Synchronization();

						// Example: level 500 takes this local-save branch, level 499 the server
						// branch below.
						if (currentUser.permission_level >= 500)
						{
							data.InsertNote(newNote);

							if (currentUser.synchronization_function)
							{
								// Runs the sync with a null note before the list is reloaded from
								// the local store.
								List<Note.RootObject> allMessages = await synchronization.notesSynchronization(currentUser, null);
							}

							listMessages = data.GetMessages(currentNoteFarm.farm);

							// Clearing ItemsSource before assigning makes the list view rebuild
							// its rows.
							listViewNotes.ItemsSource = null;
							listViewNotes.ItemsSource = listMessages;

							awaitActivityIndicator.IsVisible = false;
							awaitActivityIndicator.IsRunning = false;

							entryMessage.IsEnabled = true;

							entryMessage.Text = string.Empty;
						}
						else
						{
							List<Note.RootObject> RootNotes = await synchronization.notesSynchronization(currentUser, newNote);

							listMessages = new List<Note>();
							foreach (var item in RootNotes)
							{
								listMessages.Add(item.note);
							}

							awaitActivityIndicator.IsVisible = false;
							awaitActivityIndicator.IsRunning = false;

							// No notes back from the server branch opens Premium_required and
							// leaves the list's previous rows in place.
							if (listMessages.Count() == 0)
							{
								await this.Navigation.PushAsync(new Premium_required(currentUser));
							}
							else
							{
								listViewNotes.ItemsSource = null;
								listViewNotes.ItemsSource = listMessages;
							}

							awaitActivityIndicator.IsVisible = false;
							awaitActivityIndicator.IsRunning = false;

							entryMessage.IsEnabled = true;

							entryMessage.Text = string.Empty;

						}


					}


				}
			}
			catch (Exception ex)
			{
				// On failure the entry is re-enabled and keeps its text, so the message can be
				// sent again.
				string mensaje = ex.Message;
				awaitActivityIndicator.IsVisible = false;
				awaitActivityIndicator.IsRunning = false;
				entryMessage.IsEnabled = true;
				await DisplayAlert("Error", mensaje, "Ok");
			}


		}

	}
}
