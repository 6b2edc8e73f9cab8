/*
 * Builds a page that adds one milking detail record to an existing animal control. The constructor
 * fills the herd picker and a list of herd ids kept in the same order, then sets label texts from
 * translations with English fallbacks. On save, the animal is looked up by its RP number for the
 * current user, and each numeric entry is parsed, with empty meaning zero. The selected picker
 * index is mapped through the id list to a herd id. The record is linked to the control by both
 * its id and app id, stored, and the page is popped.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;

namespace SyreLin
{
	public partial class ControlDetailNew : ContentPage
	{ 
		AnimalControl currentAnimalControl;
		User currentUser;
		/// <summary>
		/// Holds one herd id per picker item, in the same order, so a picker index can be used
		/// directly as an index here.
		/// </summary>
		IList<int> listHerdId = new List<int>();
		Animal currentAnimal;
		User globalUser = Global.globalCurrentUser;
		string user_grant_email = string.Empty;
		List<Herd> listHerds;
		List<Animal> listAnimals;
		string language;
		int user_grant_id;

		public ControlDetailNew (AnimalControl animalControl, User user, List<Animal> animals, List<Herd> herds)
		{
			InitializeComponent ();
			currentAnimalControl = animalControl;
			listHerds = herds;
			listAnimals = animals;
			currentUser = user;
			language = currentUser.language;
			if(currentUser.id != globalUser.id)
			{
				user_grant_email = currentUser.email_address;
				user_grant_id=currentUser.id;
			}
			using(DataAccess data = new DataAccess())
			{
				// Each herd adds one picker item and one list entry, which keeps the two lists
				// aligned; an empty herd list leaves the picker empty.
				foreach (var item in herds) {
					pickerHerd.Items.Add (item.name.ToString ());
					// Users with permission level 500 or higher get the herd's app id, others its
					// server id. For herds A (id 4, idApp 10) and B (id 7, idApp 11), level 500
					// yields [10, 11] and level 100 yields [4, 7].
					if (currentUser.permission_level >= 500)
					{
						listHerdId.Add (item.idApp);
					}
					else
					{
						listHerdId.Add (item.id);
					}
				}
				labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));
				var labelTitleTranslate = data.GetTranslationText (language, "hobo.show.new_link");
				// Empty translations fall back to English defaults here and for each label below.
				if (labelTitleTranslate == string.Empty)
				{
					labelTitle.Text = "New";
				}
				else
				{
					labelTitle.Text = labelTitleTranslate;
				}
				var animalTranslate = data.GetTranslationText (language, "control_details.animal");
				if (animalTranslate == string.Empty)
				{
					labelAnimal.Text = "Animal";
				}
				else
				{
					labelAnimal.Text = animalTranslate;
				}
				var totalValueTranslate = data.GetTranslationText (language, "control_details.total_value");
				if (totalValueTranslate == string.Empty)
				{
					labelTotalValue.Text = "Total Value";
				}
				else
				{
					labelTotalValue.Text = totalValueTranslate;
				}
				var herdTranslate = data.GetTranslationText (language, "control_details.herd");
				if (herdTranslate == string.Empty)
				{
					labelHerd.Text = "Herd during milking";
				}
				else
				{
					labelHerd.Text = herdTranslate;
				}
				var herdDescTranslate = data.GetTranslationText (language, "control_details.hints.herd");
				if (herdDescTranslate == string.Empty)
				{
					labelHerdD.Text = "Herd of the animal during the milking. If you do not enter any value, the current herd will be automatically entered.";
				}
				else
				{
					labelHerdD.Text = herdDescTranslate;
				}
				var value1Translate = data.GetTranslationText (language, "control_details.value_1");
				if (value1Translate == string.Empty)
				{
					labelValue1.Text = "Milking 1";
				}
				else
				{
					labelValue1.Text = value1Translate;
				}
				var value2Translate = data.GetTranslationText (language, "control_details.value_2");
				if (value2Translate == string.Empty)
				{
					labelValue2.Text = "Milking 2";
				}
				else
				{
					labelValue2.Text = value2Translate;
				}
				var value3Translate = data.GetTranslationText (language, "control_details.value_3");
				if (value3Translate == string.Empty)
				{
					labelValue3.Text = "Milking 3";
				}
				else
				{
					labelValue3.Text = value3Translate;
				}
				var fatTranslate = data.GetTranslationText (language, "control_details.fat");
				if (fatTranslate == string.Empty)
				{
					labelFat.Text = "Fat";
				}
				else
				{
					labelFat.Text = fatTranslate;
				}
				var proteinTranslate = data.GetTranslationText (language, "control_details.protein");
				if (proteinTranslate == string.Empty)
				{
					labelProtein.Text = "Protein";
				}
				else
				{
					labelProtein.Text = proteinTranslate;
				}
				var weightTranslate = data.GetTranslationText (language, "control_details.weight");
				if (weightTranslate == string.Empty)
				{
					labelWeight.Text = "Weight";
				}
				else
				{
					labelWeight.Text = weightTranslate;
				}
				var buttonSaveTranslate = data.GetTranslationText (language, "control_details.actions.create");
				if (buttonSaveTranslate == string.Empty)
				{
					buttonSave.Text = "Create milking detail record";
				}
				else
				{
					buttonSave.Text = buttonSaveTranslate;
				}
			}
			// The Scc label is set directly, without a translation lookup.
			labelScc.Text = "Scc";
			buttonSave.Clicked += ButtonSave_Clicked;
		}

		async void ButtonSave_Clicked (object sender, EventArgs e)
		{
			// An RP number is required because the detail is tied to an animal found by that
			// number.
			if (String.IsNullOrEmpty(this.entryAnimal.Text))
			{
				await DisplayAlert ("Error", "Animal is empty", "Ok");
				this.entryAnimal.Focus ();
				return;
			}
			var rp = this.entryAnimal.Text;
			using (DataAccess data = new DataAccess ())
			{
				// Looks up the animal by RP number within the current user's app id; when none is
				// found, an alert is shown and nothing is saved.
				currentAnimal = data.GetAnimalByRpNumber (this.entryAnimal.Text, this.currentUser.idApp);
				if (currentAnimal == null)
				{
					await DisplayAlert ("Error", "No existe el animal con rp"+rp, "Ok");
					return;
				}
			}
			// currentAnimal is non-null once the lookup's early return is passed, so animal_id
			// ends up as the found animal's server id.
			int animal_id = 0;
			if (currentAnimal != null)
			{
				animal_id = currentAnimal.id;
			}
			// Each numeric field follows the same rule: an empty entry becomes 0, and text that
			// float.TryParse rejects under the current culture shows an alert and stops the save.
			// One bad field therefore means no record; an empty Fat entry stores 0, while "abc"
			// stops with "Fat is not a number".
			var total_value = 0.0f;
			if (string.IsNullOrEmpty (entryTotalValue.Text))
			{
				total_value = 0.0f;
			} else if (!float.TryParse (entryTotalValue.Text, out total_value))
			{
				await DisplayAlert ("Error", "Total Value is not a number", "Ok");
				return;
			}
			var value_1 = 0.0f;
			if (string.IsNullOrEmpty (entryValue1.Text))
			{
				value_1 = 0.0f;
			}
			else if (!float.TryParse (entryValue1.Text, out value_1))
			{
				await DisplayAlert ("Error", "Milking 1 is not a number", "Ok");
				return;
			}
			var value_2 = 0.0f;
			if (string.IsNullOrEmpty (entryValue2.Text))
			{
				value_2 = 0.0f;
			}
			else if (!float.TryParse (entryValue2.Text, out value_2))
			{
				await DisplayAlert ("Error", "Milking 2 is not a number", "Ok");
				return;
			}
			var value_3 = 0.0f;
			if (string.IsNullOrEmpty (entryValue3.Text))
			{
				value_3 = 0.0f;
			}
			else if (!float.TryParse (entryValue3.Text, out value_3))
			{
				await DisplayAlert ("Error", "Milking 3 is not a number", "Ok");
				return;
			}
			var scc = 0.0f;
			if (string.IsNullOrEmpty (entryScc.Text))
			{
				scc = 0.0f;
			}
			else if (!float.TryParse (entryScc.Text, out scc))
			{
				await DisplayAlert ("Error", "Scc is not a number", "Ok");
				return;
			}
			var fat = 0.0f;
			if (string.IsNullOrEmpty (entryFat.Text))
			{
				fat = 0.0f;
			}
			else if (!float.TryParse (entryFat.Text, out fat))
			{
				await DisplayAlert ("Error", "Fat is not a number", "Ok");
				return;
			}
			var protein = 0.0f;
			if (string.IsNullOrEmpty (entryProtein.Text))
			{
				protein = 0.0f;
			}
			else if (!float.TryParse (entryProtein.Text, out protein))
			{
				await DisplayAlert ("Error", "Protein is not a number", "Ok");
				return;
			}
			var weight = 0.0f;
			if (string.IsNullOrEmpty (entryWeight.Text))
			{
				weight = 0.0f;
			}
			else if (!float.TryParse (entryWeight.Text, out weight))
			{
				await DisplayAlert ("Error", "Weight is not a number", "Ok");
				return;
			}
			var herd_id = 0;
			// With no herd chosen, the record is stored with herd_id 0.
			if (this.pickerHerd.SelectedIndex == -1)
			{
				herd_id = 0;
			}
			else
			{
				// The picker index maps into the aligned id list; picking B in the example above
				// gives 11 at level 500 or 7 below it.
				herd_id = listHerdId[pickerHerd.SelectedIndex];
			}
			// The record carries both the server and app ids of the control and owner, the RP
			// number as typed, and id 0; both timestamps hold the current UTC time.
			var controlDetail = new ControlDetail 
			{
				total_value=total_value, herd_id=herd_id, value_1=value_1, value_2=value_2, 
				value_3=value_3, scc=scc, fat=fat, protein=protein, weight=weight, 
				createdAtApp=DateTime.UtcNow, updatedAtApp=DateTime.UtcNow, 
				animal_control_id=currentAnimalControl.id, 
				animal_control_idApp=currentAnimalControl.idApp, 
				basic_rp_number=this.entryAnimal.Text, 
				animal_id=animal_id, 
				owner_id=currentUser.id, 
				owner_idApp=currentUser.idApp, 
				id=0, 
				AnimalControl = currentAnimalControl
			};

			using (DataAccess data = new DataAccess ())
			{
				data.InsertControlDetail (controlDetail);
				// The page closes only after the insert returns, while the DataAccess instance is
				// still open.
				await Navigation.PopAsync (true);
			}
		}
	}
}
