/*
 * A Xamarin.Forms page that shows one control detail record (milking values, Scc, fat, protein,
 * weight and herd) and lets it be edited in place. Every value has both a read-only label and an
 * entry. blockObjects and unblockObjects switch between the two sets, together with the herd label
 * and picker. The constructor fills both sets, fills the herd picker, decides whether Edit is
 * visible and sets translated captions. Save parses the entries, writes the record through
 * DataAccess, refreshes both sets and returns the page to read-only mode.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class ControlDetailShow : ContentPage
	{
		/// <summary>
		/// The record shown on the page; ButtonSave_Clicked overwrites its fields before passing it
		/// to UpdateControlDetail.
		/// </summary>
		private ControlDetail currentControlDetail;

		private Herd currentHerd;
		private User currentUser;
		private string language;
		List<Herd> listHerds;

		/// <summary>
		/// Runs parallel to pickerHerd.Items, so picker index i maps to listHerdId[i], the herd id
		/// used when saving.
		/// </summary>
		IList<int> listHerdId = new List<int>();
		/// <summary>
		/// Read from Global when the page is constructed, before the constructor body runs.
		/// </summary>
		User globalUser = Global.globalCurrentUser;
		int user_grant_id;
		string user_grant_email = string.Empty;

		/// <summary>
		/// When herds is null, the herds are loaded from the database for currentUser.idApp.
		/// </summary>
		public ControlDetailShow(ControlDetail controlDetail, User user, List<Herd> herds)
		{
			InitializeComponent ();
			currentControlDetail = controlDetail;
			currentUser = user;
			language = currentUser.language;
			listHerds = herds;

			// These fields are set only when the shown user is not the globally current user.
			if(currentUser.id != globalUser.id)
			{
				user_grant_email = currentUser.email_address;
				user_grant_id = currentUser.id;

			}

			// blockObjects also makes buttonEdit visible, so it must run before the grant check
			// below, which sets the final visibility of Edit.
			blockObjects();

			using (var db = new DataAccess ()) {
				if (listHerds == null) {
					listHerds = db.GetHerdsApp (currentUser.idApp);
				}
				// With an empty list the picker stays empty, currentHerd stays null and
				// labelHerdValue is left unset.
				if (listHerds.Count > 0) {
					int i = 0;
					int selected_herd = -1;
					foreach (var item in listHerds) {
						pickerHerd.Items.Add (item.name.ToString ());
						// A permission level of 500 or more matches herds by idApp; any lower
						// level matches by id. The choice must agree with how herd_id is stored on
						// the record.
						if (currentUser.permission_level >= 500) {
							listHerdId.Add (item.idApp);
						} else {
							listHerdId.Add (item.id);
						}
						// If several herds match, the last one wins. If none match, selected_herd
						// stays -1 and the picker has no selection.
						if (listHerdId [i] == currentControlDetail.herd_id) {
							currentHerd = item;
							selected_herd = i;
						}
						i++;
					}
					pickerHerd.SelectedIndex = selected_herd;
				}
					
				// Edit is shown only when a grant exists for this user pair on "AnimalControl" and
				// it has write permission; a null grant hides it.
				var grant = db.GetUserGrantByFeature (currentUser.id, globalUser.id, "AnimalControl");

				if(grant != null && grant.write_permission)
					buttonEdit.IsVisible = true;
				else
					buttonEdit.IsVisible = false;
			}

			if (currentHerd != null) {
				labelHerdValue.Text = currentHerd.name;
			}
			labelAnimalValue.Text = currentControlDetail.basic_rp_number;
			// Entries and labels get the same text, so toggling between modes shows matching
			// values.
			entryTotalValue.Text = currentControlDetail.total_value.ToString ();
			labelTotalValueValue.Text = currentControlDetail.total_value.ToString ();

			entryValue1.Text = currentControlDetail.value_1.ToString ();
			labelValue1Value.Text = currentControlDetail.value_1.ToString ();

			entryValue2.Text = currentControlDetail.value_2.ToString ();
			labelValue2Value.Text = currentControlDetail.value_2.ToString ();

			entryValue3.Text = currentControlDetail.value_3.ToString ();
			labelValue3Value.Text = currentControlDetail.value_3.ToString ();

			entryScc.Text = currentControlDetail.scc.ToString ();
			labelSccValue.Text = currentControlDetail.scc.ToString ();

			entryFat.Text = currentControlDetail.fat.ToString ();
			labelFatValue.Text = currentControlDetail.fat.ToString ();

			entryProtein.Text = currentControlDetail.protein.ToString ();
			labelProteinValue.Text = currentControlDetail.protein.ToString ();

			entryWeight.Text = currentControlDetail.weight.ToString ();
			labelWeightValue.Text = currentControlDetail.weight.ToString ();

			using (var db = new DataAccess ()) {
				labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
				// An empty translation falls back to the English caption; each caption below
				// follows the same pattern.
				string tmplabel = db.GetTranslationText(language, "control_details.animal_control");
				if (tmplabel == string.Empty)
					labelTitle.Text = "Milking";
				else
					labelTitle.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.animal");
				if (tmplabel == string.Empty)
					labelAnimal.Text = "Animal";
				else
					labelAnimal.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.total_value");
				if (tmplabel == string.Empty)
					labelTotalValue.Text = "Total Value";
				else
					labelTotalValue.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.herd");
				if (tmplabel == string.Empty)
					labelHerd.Text = "Herd during milking";
				else
					labelHerd.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.value_1");
				if (tmplabel == string.Empty)
					labelValue1.Text = "Milking 1";
				else
					labelValue1.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.value_2");
				if (tmplabel == string.Empty)
					labelValue2.Text = "Milking 2";
				else
					labelValue2.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.value_3");
				if (tmplabel == string.Empty)
					labelValue3.Text = "Milking 3";
				else
					labelValue3.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.fat");
				if (tmplabel == string.Empty)
					labelFat.Text = "Fat";
				else
					labelFat.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.protein");
				if (tmplabel == string.Empty)
					labelProtein.Text = "Protein";
				else
					labelProtein.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "control_details.weight");
				if (tmplabel == string.Empty)
					labelWeight.Text = "Weight";
				else
					labelWeight.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "hobo.actions.save");
				if (tmplabel == string.Empty)
					buttonSave.Text = "Save";
				else
					buttonSave.Text = tmplabel;

				tmplabel = db.GetTranslationText(language, "hobo.show.edit_link");
				if (tmplabel == string.Empty)
					buttonEdit.Text = "Edit";
				else
					buttonEdit.Text = tmplabel;
				
			}
			// The Scc caption is fixed and not translated.
			labelScc.Text = "Scc";

			// The handlers are attached once here, for the life of the page.
			buttonEdit.Clicked += ButtonEdit_Clicked;
			buttonSave.Clicked += ButtonSave_Clicked;

		}

		/// <summary>
		/// Fields are parsed in page order and the first invalid one stops the save with an alert,
		/// so nothing is written. An empty entry counts as 0. float.TryParse uses the current
		/// culture, so whether "7,5" parses depends on the device settings.
		/// </summary>
		async void ButtonSave_Clicked(object sender, EventArgs e)
		{
			float total_value;
			if (string.IsNullOrEmpty (entryTotalValue.Text)) {
				total_value = 0;
			} else if (!float.TryParse (entryTotalValue.Text, out total_value)) {
				await DisplayAlert ("Error", "Total Value is not a number", "Ok");
				return;
			}

			float value1;
			if (string.IsNullOrEmpty (entryValue1.Text)) {
				value1 = 0;
			} else if (!float.TryParse (entryValue1.Text, out value1)) {
				await DisplayAlert ("Error", "Milking 1 is not a number", "Ok");
				return;
			}

			float value2;
			if (string.IsNullOrEmpty (entryValue2.Text)) {
				value2 = 0;
			} else if (!float.TryParse (entryValue2.Text, out value2)) {
				await DisplayAlert ("Error", "Milking 2 is not a number", "Ok");
				return;
			}

			float value3;
			if (string.IsNullOrEmpty (entryValue3.Text)) {
				value3 = 0;
			} else if (!float.TryParse (entryValue3.Text, out value3)) {
				await DisplayAlert ("Error", "Milking 3 is not a number", "Ok");
				return;
			}

			float scc;
			if (string.IsNullOrEmpty (entryScc.Text)) {
				scc = 0;
			} else if (!float.TryParse (entryScc.Text, out scc)) {
				await DisplayAlert ("Error", "Scc is not a number", "Ok");
				return;
			}

			float fat;
			if (string.IsNullOrEmpty (entryFat.Text)) {
				fat = 0;
			} else if (!float.TryParse (entryFat.Text, out fat)) {
				await DisplayAlert ("Error", "Fat is not a number", "Ok");
				return;
			}

			float protein;
			if (string.IsNullOrEmpty (entryProtein.Text)) {
				protein = 0;
			} else if (!float.TryParse (entryProtein.Text, out protein)) {
				await DisplayAlert ("Error", "Protein is not a number", "Ok");
				return;
			}

			float weight;
			if (string.IsNullOrEmpty (entryWeight.Text)) {
				weight = 0;
			} else if (!float.TryParse (entryWeight.Text, out weight)) {
				await DisplayAlert ("Error", "Weight is not a number", "Ok");
				return;
			}

			int herd;
			// With no selection the record keeps its existing herd_id. Otherwise the picker index
			// is looked up in the parallel listHerdId.
			if (pickerHerd.SelectedIndex == -1) {
				herd = currentControlDetail.herd_id;
			} else {
				herd = listHerdId[pickerHerd.SelectedIndex];
			}

			// The record is changed only after every field has parsed.
			currentControlDetail.total_value = total_value;
			currentControlDetail.value_1 = value1;
			currentControlDetail.value_2 = value2;
			currentControlDetail.value_3 = value3;
			currentControlDetail.scc = scc;
			currentControlDetail.fat = fat;
			currentControlDetail.protein = protein;
			currentControlDetail.weight = weight;
			// The timestamp is in UTC, and the owner is set to the shown user's idApp.
			currentControlDetail.updatedAtApp = DateTime.UtcNow;
			currentControlDetail.herd_id = herd;
			currentControlDetail.owner_idApp = currentUser.idApp;

			using (var db = new DataAccess ()) {
				db.UpdateControlDetail(currentControlDetail);
			}

			// The display is rebuilt from the parsed floats, so an entry typed as "07.50" shows as
			// 7.5 afterwards.
			labelAnimalValue.Text = currentControlDetail.basic_rp_number;
			entryTotalValue.Text = currentControlDetail.total_value.ToString ();
			labelTotalValueValue.Text = currentControlDetail.total_value.ToString ();

			entryValue1.Text = currentControlDetail.value_1.ToString ();
			labelValue1Value.Text = currentControlDetail.value_1.ToString ();

			entryValue2.Text = currentControlDetail.value_2.ToString ();
			labelValue2Value.Text = currentControlDetail.value_2.ToString ();

			entryValue3.Text = currentControlDetail.value_3.ToString ();
			labelValue3Value.Text = currentControlDetail.value_3.ToString ();

			entryScc.Text = currentControlDetail.scc.ToString ();
			labelSccValue.Text = currentControlDetail.scc.ToString ();

			entryFat.Text = currentControlDetail.fat.ToString ();
			labelFatValue.Text = currentControlDetail.fat.ToString ();

			entryProtein.Text = currentControlDetail.protein.ToString ();
			labelProteinValue.Text = currentControlDetail.protein.ToString ();

			entryWeight.Text = currentControlDetail.weight.ToString ();
			labelWeightValue.Text = currentControlDetail.weight.ToString ();

			// Saving returns the page to read-only mode.
			blockObjects();

		}

		/// <summary>
		/// Switches to edit mode and starts scrolling to the top. The scroll task is not awaited,
		/// so the handler returns at once.
		/// </summary>
		async void ButtonEdit_Clicked(object sender, EventArgs e)
		{
			unblockObjects ();
			scrollPage.ScrollToAsync(0, 0, true);
		}


		/// <summary>
		/// Read-only mode: each entry is hidden and its label shown, the picker gives way to the
		/// herd label, Save is hidden and Edit is shown.
		/// </summary>
		public void blockObjects()
		{
			entryTotalValue.IsVisible = false;
			labelTotalValueValue.IsVisible = true;

			entryValue1.IsVisible = false;
			labelValue1Value.IsVisible = true;

			entryValue2.IsVisible = false;
			labelValue2Value.IsVisible = true;

			entryValue3.IsVisible = false;
			labelValue3Value.IsVisible = true;

			entryScc.IsVisible = false;
			labelSccValue.IsVisible = true;

			entryFat.IsVisible = false;
			labelFatValue.IsVisible = true;

			entryProtein.IsVisible = false;
			labelProteinValue.IsVisible = true;

			entryWeight.IsVisible = false;
			labelWeightValue.IsVisible = true;

			pickerHerd.IsVisible = false;
			labelHerdValue.IsVisible = true;

			buttonSave.IsVisible = false; 
			buttonEdit.IsVisible = true; 


		}

		/// <summary>
		/// Edit mode is the exact mirror of blockObjects. Each entry and the picker are shown
		/// instead of their labels, Save appears and Edit is hidden.
		/// </summary>
		public void unblockObjects()
		{
			entryTotalValue.IsVisible = true;
			labelTotalValueValue.IsVisible = false;

			entryValue1.IsVisible = true;
			labelValue1Value.IsVisible = false;

			entryValue2.IsVisible = true;
			labelValue2Value.IsVisible = false;

			entryValue3.IsVisible = true;
			labelValue3Value.IsVisible = false;

			entryScc.IsVisible = true;
			labelSccValue.IsVisible = false;

			entryFat.IsVisible = true;
			labelFatValue.IsVisible = false;

			entryProtein.IsVisible = true;
			labelProteinValue.IsVisible = false;

			entryWeight.IsVisible = true;
			labelWeightValue.IsVisible = false;

			pickerHerd.IsVisible = true;
			labelHerdValue.IsVisible = false;

			buttonSave.IsVisible = true; 
			buttonEdit.IsVisible = false; 
		}
	}
}
