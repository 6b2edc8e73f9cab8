/*
 * Builds the form page for creating a new animal. The constructor fills every label from
 * DataAccess translations, falling back to English text when a lookup returns an empty string. It
 * then loads species and herds into pickers, keeping parallel id lists whose positions match the
 * picker items. On save, the handler checks the RP number (non-empty and not already present for
 * the user's idApp), both picker selections and the birth weight. It then resolves the species
 * code and herd ids, inserts the Animal and pops the page. Which herd id is stored depends on
 * whether the user's permission_level is at least 500.
 */
using System;
using System.Collections.Generic;


using Xamarin.Forms;

namespace SyreLin
{
	public partial class AnimalNew : ContentPage
	{
		/// <summary>
		/// Parallel to pickerSpecies.Items: position i holds the idApp of picker item i.
		/// </summary>
		IList<int> listSpecies = new List<int>();
		/// <summary>
		/// Parallel to pickerHerd.Items, but it holds each herd's idApp when permission_level is at
		/// least 500 and its id otherwise, so its meaning depends on the user.
		/// </summary>
		IList<int> listHerds = new List<int>();

		private User globalUser = Global.globalCurrentUser;

		string user_grant_email = string.Empty;
		List<Species> species;
		List<Herd> herds;

		User currentUser;
		string language;
		int user_grant_id;

		public AnimalNew(User user, List<Herd> herdsBasicUser, Herd herd_fromHerdShow)
		{
			InitializeComponent();

			currentUser = user;
			language = currentUser.language;
			// The grant email and id are set only when the page is opened for a user other than
			// the global current one; otherwise they stay empty and zero.
			if (currentUser.id != globalUser.id)
			{
				user_grant_email = currentUser.email_address;
				user_grant_id = currentUser.id;
			}

			labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

			using (var data = new DataAccess())
			{
				// Every lookup in this block follows the same rule: an empty string means no
				// translation, so the hard-coded English text is used.
				var heading = data.GetTranslationText(language, "animals.new.heading");
				if (heading == string.Empty)
				{
					labelTitle.Text = "New animal";
				}
				else {
					labelTitle.Text = heading;
				}

				var rp_number = data.GetTranslationText(language, "animals.rp_number");
				if (rp_number == string.Empty)
				{
					labelRpNumber.Text = "Rp number";
				}
				else {
					labelRpNumber.Text = rp_number;
				}

				var long_name = data.GetTranslationText(language, "animals.long_name");
				if (long_name == string.Empty)
				{
					labelLongName.Text = "Name";
				}
				else {
					labelLongName.Text = long_name;
				}

				var species_type = data.GetTranslationText(language, "animals.species_type");
				if (species_type == string.Empty)
				{
					labelSpeciesType.Text = "Species Type";
				}
				else {
					labelSpeciesType.Text = species_type;
				}

				var breed = data.GetTranslationText(language, "animals.breed");
				if (breed == string.Empty)
				{
					labelBreed.Text = "Breed";
				}
				else {
					labelBreed.Text = breed;
				}

				var birthDate = data.GetTranslationText(language, "animals.birth_date");
				if (birthDate == string.Empty)
				{
					labelBirthDate.Text = "BirthDate";
				}
				else {
					labelBirthDate.Text = birthDate;
				}

				var birth_weight = data.GetTranslationText(language, "animals.birth_weight");
				if (birth_weight == string.Empty)
				{
					labelBirthWeight.Text = "Birth weight";
				}
				else {
					labelBirthWeight.Text = birth_weight;
				}

				var category = data.GetTranslationText(language, "animals.category");
				if (category == string.Empty)
				{
					labelCategory.Text = "Category";
				}
				else {
					labelCategory.Text = category;
				}

				var male = data.GetTranslationText(language, "animals.male");
				if (male == string.Empty)
				{
					labelMale.Text = "Male";
				}
				else {
					labelMale.Text = male;
				}

				var rp_dam = data.GetTranslationText(language, "animals.rp_dam");
				if (rp_dam == string.Empty)
				{
					labelRpDam.Text = "RP Dam";
				}
				else {
					labelRpDam.Text = rp_dam;
				}

				var dam_name = data.GetTranslationText(language, "animals.dam_name");
				if (dam_name == string.Empty)
				{
					labelDamName.Text = "Dam name";
				}
				else {
					labelDamName.Text = dam_name;
				}

				var rp_sire = data.GetTranslationText(language, "animals.rp_sire");
				if (rp_sire == string.Empty)
				{
					labelRpSire.Text = "RP Sire";
				}
				else {
					labelRpSire.Text = rp_sire;
				}

				var sire_name = data.GetTranslationText(language, "animals.sire_name");
				if (sire_name == string.Empty)
				{
					labelSireName.Text = "Sire name";
				}
				else {
					labelSireName.Text = sire_name;
				}

				var rfid_tag = data.GetTranslationText(language, "animals.rfid_tag");
				if (rfid_tag == string.Empty)
				{
					labelRfidTag.Text = "RFID tag";
				}
				else {
					labelRfidTag.Text = rfid_tag;
				}

				var Herd = data.GetTranslationText(language, "charts.animal_control.total_average.herd");
				if (Herd == string.Empty)
				{
					labelHerd.Text = "Herd";
				}
				else {
					labelHerd.Text = Herd;
				}

				var comments = data.GetTranslationText(language, "animals.comments");
				if (comments == string.Empty)
				{
					labelComments.Text = "Comments";
				}
				else {
					labelComments.Text = comments;
				}

				var save = data.GetTranslationText(language, "hobo.actions.save");
				if (save == string.Empty)
				{
					buttonSave.Text = "Save";
				}
				else {
					buttonSave.Text = save;
				}
			}

			using (var data = new DataAccess())
			{
				species = data.GetAllSpecies(currentUser.id);
				foreach (Species item in species)
				{
					pickerSpecies.Items.Add(item.name);
					listSpecies.Add(item.idApp);
				}

				// When a herd is passed in, the herd picker holds only that herd, preselected at
				// index 0, so the user cannot pick another one.
				if (herd_fromHerdShow == null)
				{
					// Users at level 500 or above get the herds loaded by their idApp; everyone
					// else gets the herdsBasicUser list supplied by the caller.
					if (currentUser.permission_level >= 500)
					{
						herds = data.GetHerdsApp(currentUser.idApp);
					}
					else {
						herds = herdsBasicUser;
					}

					foreach (Herd item in herds)
					{
						pickerHerd.Items.Add(item.name);
						if(currentUser.permission_level >= 500){
							listHerds.Add(item.idApp);
						}else {
							listHerds.Add(item.id);
						}
					}
				}
				else {
					pickerHerd.Items.Add(herd_fromHerdShow.name);
					pickerHerd.SelectedIndex = 0;
					// Uses the same idApp-or-id choice as the loop above, so listHerds[0] lines up
					// with the single picker item.
					listHerds.Add(currentUser.permission_level >= 500 ? herd_fromHerdShow.idApp : herd_fromHerdShow.id);
				}
			}

			// Attached after both pickers and their id lists are filled, so a save always indexes
			// complete lists.
			buttonSave.Clicked += ButtonSave_Clicked;
		}

		async void ButtonSave_Clicked(object sender, EventArgs e)
		{

			if (string.IsNullOrEmpty(entryRpNumber.Text))
			{
				await DisplayAlert("Error", "Rp Number is empty", "Ok");
				entryRpNumber.Focus();
				return;
			}

			using (var data = new DataAccess())
			{
				// The duplicate check is scoped to the current user's idApp; any non-null result
				// blocks the save before anything is written.
				if (data.GetAnimalByRpNumber(entryRpNumber.Text, currentUser.idApp) != null)
				{
					await DisplayAlert("Error", "The animal already exists", "Ok");
					entryRpNumber.Focus();
					return;
				}
			}

			if (pickerSpecies.SelectedIndex == -1)
			{
				await DisplayAlert("Error", "Species is empty", "Ok");
				pickerSpecies.Focus();
				return;
			}

			// The picker index maps straight into the parallel list, e.g. choosing the third
			// species (index 2) yields listSpecies[2].
			int species_idApp = listSpecies[pickerSpecies.SelectedIndex];

			if (pickerHerd.SelectedIndex == -1)
			{
				await DisplayAlert("Error", "Herd is empty", "Ok");
				pickerHerd.Focus();
				return;
			}

			int idHerd= listHerds[pickerHerd.SelectedIndex];


			Herd herd = new Herd();
			Species species = new Species();

			int herdId = 0;
			int herdAppId = 0;

			using (var data = new DataAccess())
			{
				species = data.GetSpeciesApp(species_idApp);

				// For level 500 and above, idHerd is an idApp, so the herd is fetched to get its
				// server id; herdId stays 0 when that id is 0. For other users, idHerd is already
				// the server id and herdAppId stays 0.
				if (currentUser.permission_level >= 500)
				{
					herd = data.getHerdApp(idHerd);
					if (herd.id != 0)
					{
						herdId = herd.id;
					}
					herdAppId = herd.idApp;
				}else {
					herdId = idHerd;
				}
			}
			//Insert animal
			Animal animal = new Animal();
			animal.id = 0;
			animal.breed = entryBreed.Text;
			animal.rp_dam = entryRpDam.Text;
			animal.owner_id = currentUser.id;
			animal.herd_id = herdId;
			animal.category = entryCategory.Text;
			animal.rp_sire = entryRpSire.Text;
			animal.comments = entryComments.Text;
			int birth_weight = 0;
			// An empty birth weight is accepted and stored as 0; text that int.TryParse rejects,
			// such as "12kg", stops the save before any insert.
			if (!string.IsNullOrEmpty(entryBirthWeight.Text) && !int.TryParse(entryBirthWeight.Text, out birth_weight))
			{
				await DisplayAlert("Error", "Birth weight is not a number", "Ok");
				entryBirthWeight.Focus();
				return;
			}
			animal.birth_weight = birth_weight;
			animal.species_type = species.code;
			animal.sire_name = entrySireName.Text;
			animal.rp_number = entryRpNumber.Text;
			animal.long_name = entryLongName.Text;
			animal.birth_date = pickerBirthDate.Date;
			animal.male = SwitchMale.IsToggled;
			animal.dam_name = entryDamName.Text;
			animal.rfid_tag = entryRfidTag.Text;
			// The two timestamps come from separate DateTime.Now calls, so they can differ by a
			// tiny amount.
			animal.updatedAtApp = DateTime.Now;
			animal.createdAtApp = DateTime.Now;
			animal.owner_idApp = currentUser.idApp;
			animal.herd_idApp = herdAppId;

			using (var data = new DataAccess())
			{
				data.InsertAnimal(animal);
				// The page is popped only after InsertAnimal returns, while the DataAccess
				// instance is still open.
				await Navigation.PopAsync(true);
			}
		}
	}
}
