/*
 * View model that is itself a Note: its inherited fields hold the note being edited, and each
 * command copies them into a new Note for DataAccess. Notas is filled once in the constructor from
 * GetNotesGroupByFarm for the user's idApp; the commands do not change it. Every command's
 * can-execute check is !isBusy, and Save, Edit and Delete set isBusy around their DataAccess call.
 * Clear resets the fields to zero and empty content.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyreLin
{
	class NoteViewModel:Note
	{
		public ObservableCollection<Note> Notas { get; set; }
		Note note = null;
		User currentUser = null;
		DataAccess data = new DataAccess();

        public NoteViewModel(User user)
		{
			currentUser = user;
			Notas = new ObservableCollection<Note>(data.GetNotesGroupByFarm(currentUser.idApp));
			SaveCommand = new Command(async () => await Save(), () => !isBusy);
			EditCommand = new Command(async () => await Edit(), () => !isBusy);
			DeleteCommand = new Command(async () => await Delete(), () => !isBusy);
			ClearCommand = new Command(Clear, () => !isBusy);

		}
        public Command SaveCommand { get; set; }
        public Command EditCommand { get; set; }
        public Command DeleteCommand { get; set; }
		public Command ClearCommand { get; set; }

		async Task Save()
		{
			isBusy = true;

			// Save copies id, owner, farm and content fields but not idApp.
			note = new Note();
			note.id = this.id;
			note.owner = this.owner;
			note.owner_idApp = this.owner_idApp;
			note.farm = this.farm;
			note.farm_idApp = this.farm_idApp;
			note.content = this.content;

			data.InsertNote(note);

			isBusy = false;
		}

		async Task Edit()
		{
			isBusy = true;

			// Edit sends only idApp and content; UpdateNote receives every other field at its
			// default.
			note = new Note();
			note.idApp = this.idApp;
			note.content = this.content;

			data.UpdateNote(note);

			isBusy = false;
		}

		async Task Delete()
		{
			isBusy = true;

			// Delete passes idApp plus every field Save copies.
			note = new Note();
			note.idApp = this.idApp;
			note.id = this.id;
			note.owner = this.owner;
			note.owner_idApp = this.owner_idApp;
			note.farm = this.farm;
			note.farm_idApp = this.farm_idApp;
			note.content = this.content;

			data.DeleteNote(note);

			isBusy = false;
		}

		void Clear()
		{
			this.id = 0;
			this.idApp = 0;
			this.owner = 0;
			this.owner_idApp = 0;
			this.farm = 0;
			this.farm_idApp = 0;
			this.content = string.Empty;
		}

	}
}
