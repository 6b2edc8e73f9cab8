/*
 * Edits one herd record on a Xamarin.Forms page. The constructor copies the herd's values into
 * entry and switch controls and fills every label from translations, falling back to built-in
 * English text. OnAppearing rebuilds the class and icon pickers from the Herd enums and keeps
 * listClasses and listColors as parallel lists of the raw enum names. ButtonUpdate_Clicked checks
 * both picker selections and parses each numeric entry, writes the form values into currentHerd,
 * hands it to DataAccess.UpdateHerd and pops the page. ButtonDelete_Clicked deletes the herd
 * through DataAccess and pops two pages.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class HerdEdit : ContentPage
    {
        /// <summary>
        /// The herd being edited; saving writes every form value into this field before passing it
        /// to UpdateHerd, and deleting passes it to deleteHerd.
        /// </summary>
        private Herd currentHerd;
        /// <summary>
        /// The user the herd is edited for. Its language selects the translations, and on save its
        /// id, idApp and the object itself become the herd's owner fields.
        /// </summary>
        private User currentUser;
        /// <summary>
        /// Raw Herd_icon enum names in the same order as the pickerHerdIcon items, so a picker
        /// index maps back to the untranslated name stored in herd_icon. It is filled only in
        /// OnAppearing.
        /// </summary>
        private IList<string> listColors = new List<string>();
        /// <summary>
        /// Raw Herd_class enum names kept index-aligned with pickerHerdClass items, so the saved
        /// herd_class is the enum name rather than the translated text shown to the user.
        /// </summary>
        private IList<string> listClasses = new List<string> ();
        /// <summary>
        /// Read from Global when the page is created; only its id is used, to tell whether
        /// currentUser is someone other than the global user.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// Stays empty unless currentUser's id differs from the global user's id, in which case it
        /// holds currentUser's email address.
        /// </summary>
        private string user_grant_email = String.Empty;
        private string language;
        /// <summary>
        /// Stays 0 unless currentUser's id differs from the global user's id, in which case it
        /// holds currentUser's id.
        /// </summary>
        private int user_grant_id;

        /// <summary>
        /// Fills the controls from the herd and sets all label texts, but leaves both pickers
        /// empty; they are filled in OnAppearing. Numeric values are shown with ToString so the
        /// save handler can parse them back with TryParse.
        /// </summary>
        public HerdEdit (Herd herd, User user)
		{
			InitializeComponent ();
			currentHerd = herd;
            currentUser = user;
            language = currentUser.language;
            // The comparison is by id, so a different User object with the same id counts as the
            // global user and leaves the grant fields at their defaults.
            if (currentUser.id != globalUser.id) {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }
            labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));
            labelTitle.Text = currentHerd.name;
            entryName.Text = currentHerd.name;
			entryDescription.Text = currentHerd.description;
			switchDairyHerd.IsToggled = currentHerd.dairy_herd;
			switchExistAnimalControl.IsToggled = currentHerd.exist_animal_control;
			// Shown as text and parsed back on save; if the user clears the entry, the save stores
			// 0 for this value.
			entryProductionWarning.Text = currentHerd.production_warning.ToString ();
			switchExistBreeding.IsToggled = currentHerd.exist_breeding;
			entryWeaningAlert.Text = currentHerd.weaning_alert.ToString ();
			entryMoveAfter.Text = currentHerd.move_after.ToString ();
			entryMoveBefore.Text = currentHerd.move_before.ToString ();
			switchActiveAnimals.IsToggled = currentHerd.active_animals;
			switchWeightManagement.IsToggled = currentHerd.weight_management;
			entryWeightWarningDays.Text = currentHerd.weight_warning_days.ToString ();
			// A double shown with the current culture; the save handler parses it with
			// double.TryParse under the same culture, so an unchanged value reads back as the same
			// number.
			entryWeightWarningRate.Text = currentHerd.weight_warning_rate.ToString ();
			entryWeightMoveBefore.Text = currentHerd.weight_move_before.ToString();
			entryWeightMoveAfter.Text = currentHerd.weight_move_after.ToString ();


            // One DataAccess serves every label lookup and is disposed when the block ends. Each
            // lookup follows one rule: an exact empty string from GetTranslationText means no
            // translation and the hard-coded English text is used; any other result is shown as
            // returned.
            using (DataAccess DA = new DataAccess()) {
                // For example, when the language has no entry for "herds.herd_class", the label
                // shows "Type of animals".
                string label = DA.GetTranslationText(language, "herds.herd_class");
                if (label == String.Empty) {
                    labelHerdClass.Text = "Type of animals";
                }else {
                    labelHerdClass.Text = label;
                }
                string labelTwo = DA.GetTranslationText(language, "herds.name");
                if (labelTwo == String.Empty)
                {
                    labelName.Text = "Name of the herd ";
                }
                else
                {
                    labelName.Text = labelTwo;
                }
                string labelThree = DA.GetTranslationText(language, "herds.hints.name");
                if (labelThree == String.Empty)
                {
                    labelNameD.Text = "For example: High production herd.";
                }
                else
                {
                    labelNameD.Text = labelThree;
                }
                string labelFour = DA.GetTranslationText(language, "herds.description");
                if (labelFour == String.Empty)
                {
                    labelDescription.Text = "Description";
                }
                else
                {
                    labelDescription.Text = labelFour;
                }
                string labelFive = DA.GetTranslationText(language, "herds.hints.description");
                if (labelFive == String.Empty)
                {
                    labelDescriptionD.Text = "For example: Animals with maximum level of milk production.";
                }
                else
                {
                    labelDescriptionD.Text = labelFive;
                }
                string labelSix = DA.GetTranslationText(language, "herds.hints.herd_class");
                if (labelSix == String.Empty)
                {
                    labelHerdClassD.Text = "Used to choose the best icon to represent the herd in the system.";
                }
                else
                {
                    labelHerdClassD.Text = labelSix;
                }
                string labelSeven = DA.GetTranslationText(language, "herds.herd_icon");
                if (labelSeven == String.Empty)
                {
                    labelHerdIcon.Text = "Icon color";
                }
                else
                {
                    labelHerdIcon.Text = labelSeven;
                }
                string labelEight = DA.GetTranslationText(language, "herds.dairy_herd");
                if (labelEight == String.Empty)
                {
                    labelDairyHerd.Text = "This is a dairy herd.";
                }
                else
                {
                    labelDairyHerd.Text = labelEight;
                }
                string labelNine = DA.GetTranslationText(language, "herds.hints.dairy_herd");
                if (labelNine == String.Empty)
                {
                    labelDairyD.Text = "Check if you want to manage the milk production of this herd.";
                }
                else
                {
                    labelDairyD.Text = labelNine;
                }
                string labelTen = DA.GetTranslationText(language, "herds.exist_animal_control");
                if (labelTen == String.Empty)
                {
                    labelExistAnimalControl.Text = "Manage milkings";
                }
                else
                {
                    labelExistAnimalControl.Text = labelTen;
                }
                string labelEleven = DA.GetTranslationText(language, "herds.hints.exist_animal_control");
                if (labelEleven == String.Empty)
                {
                    labelExistAnimalControlD.Text = "Check if you want that the system generates metrics of milk production in this herd.";
                }
                else
                {
                    labelExistAnimalControlD.Text = labelEleven;
                }
                string labelTwelve = DA.GetTranslationText(language, "herds.production_warning");
                if (labelTwelve == String.Empty)
                {
                    labelProductionWarning.Text = "Low production warning";
                }
                else
                {
                    labelProductionWarning.Text = labelTwelve;
                }
                string labelThirteen = DA.GetTranslationText(language, "herds.hints.production_warning");
                if (labelThirteen == String.Empty)
                {
                    labelProductionWarningD.Text = "Creates an alert if any animal produces milk lower than this value during a milking session." +
                        "Put 0 to disable it.";
                }
                else
                {
                    labelProductionWarningD.Text = labelThirteen;
                }
                string labelFourteen = DA.GetTranslationText(language, "herds.exist_breeding");
                if (labelFourteen == String.Empty)
                {
                    labelExistBreeding.Text = "Manage breedings";
                }
                else
                {
                    labelExistBreeding.Text = labelFourteen;
                }
                string labelFifteen = DA.GetTranslationText(language, "herds.hints.exist_breeding");
                if (labelFifteen == String.Empty)
                {
                    labelExistBreedingD.Text = "With this checkbox enabled the system generates metrics of lactation and reproduction of the animals in this herd.";
                }
                else
                {
                    labelExistBreedingD.Text = labelFifteen;
                }
                string labelSixteen = DA.GetTranslationText(language, "herds.weaning_alert");
                if (labelSixteen == String.Empty)
                {
                    labelWeaningAlert.Text = "Weaning alert";
                }
                else
                {
                    labelWeaningAlert.Text = labelSixteen;
                }
                string labelSeventeen = DA.GetTranslationText(language, "herds.hints.weaning_alert");
                if (labelSeventeen == String.Empty)
                {
                    labelWeaningAlertD.Text = "Number of days after calving for weaning alert. Put 0 to disable it.";
                }
                else
                {
                    labelWeaningAlertD.Text = labelSeventeen;
                }
                string labelEighteen = DA.GetTranslationText(language, "herds.move_after");
                if (labelEighteen == String.Empty)
                {
                    labelMoveAfter.Text = "Move animals after";
                }
                else
                {
                    labelMoveAfter.Text = labelEighteen;
                }
                string labelNineteen = DA.GetTranslationText(language, "herds.hints.move_after");
                if (labelNineteen == String.Empty)
                {
                    labelMoveAfterD.Text = "Create an alert nn days after calving." +
                        "Put 0 to disable it.";
                }
                else
                {
                    labelMoveAfterD.Text = labelNineteen;
                }
                string labelTwenty = DA.GetTranslationText(language, "herds.move_before");
                if (labelTwenty == String.Empty)
                {
                    labelMoveBefore.Text = "Move animals before ";
                }
                else
                {
                    labelMoveBefore.Text = labelTwenty;
                }
                string labelTwentyOne = DA.GetTranslationText(language, "herds.hints.move_before");
                if (labelTwentyOne == String.Empty)
                {
                    labelMoveBeforeD.Text = "Create an alert nn days before calving. Put 0 to disable it.";
                }
                else
                {
                    labelMoveBeforeD.Text = labelTwentyOne;
                }
                string labelTwentyTwo = DA.GetTranslationText(language, "herds.active_animals");
                if (labelTwentyTwo == String.Empty)
                {
                    labelActiveAnimals.Text = "Active animals ";
                }
                else
                {
                    labelActiveAnimals.Text = labelTwentyTwo;
                }
                string labelTwentyThree = DA.GetTranslationText(language, "herds.hints.active_animals");
                if (labelTwentyThree == String.Empty)
                {
                    labelActiveAnimalsD.Text = "Inactive herds are used for grouping the animals that are dead or sold " +
                        "without having to remove their traceability.";
                }
                else
                {
                    labelActiveAnimalsD.Text = labelTwentyThree;
                }
                string labelTwentyFour = DA.GetTranslationText(language, "herds.weight_management");
                if (labelTwentyFour == String.Empty)
                {
                    labelWeightManagement.Text = "Weight management";
                }
                else
                {
                    labelWeightManagement.Text = labelTwentyFour;
                }
                string labelTwentyFive = DA.GetTranslationText(language, "herds.hints.weight_management");
                if (labelTwentyFive == String.Empty)
                {
                    labelWeightManagementD.Text = "Tracks and manages the fattening of animals in this herd.";
                }
                else
                {
                    labelWeightManagementD.Text = labelTwentyFive;
                }
                string labelTwentySix = DA.GetTranslationText(language, "herds.weight_warning_days");
                if (labelTwentySix == String.Empty)
                {
                    labelWeightWarningDays.Text = "Alert days without weighing";
                }
                else
                {
                    labelWeightWarningDays.Text = labelTwentySix;
                }
                string labelTwentySeven = DA.GetTranslationText(language, "herds.hints.weight_warning_days");
                if (labelTwentySeven == String.Empty)
                {
                    labelWeightWarningDaysD.Text = "Creates an alert after nn days without a weighing record." +
                        "Put 0 to disable it.";
                }
                else
                {
                    labelWeightWarningDaysD.Text = labelTwentySeven;
                }
                string labelTwentyEight = DA.GetTranslationText(language, "herds.weight_warning_rate");
                if (labelTwentyEight == String.Empty)
                {
                    labelWeightWarningRate.Text = "Alert Body Weight Gain ";
                }
                else
                {
                    labelWeightWarningRate.Text = labelTwentyEight;
                }
                string labelTwentyNine = DA.GetTranslationText(language, "herds.hints.weight_warning_rate");
                if (labelTwentyNine == String.Empty)
                {
                    labelWeightWarningRateD.Text = "Indicates which is the lower desired value " +
                        "in the daily Body Weight Gain rate. Put 0 to disable it.";
                }
                else
                {
                    labelWeightWarningRateD.Text = labelTwentyNine;
                }
                string labelThirty = DA.GetTranslationText(language, "herds.weight_move_before");
                if (labelThirty == String.Empty)
                {
                    labelWeightMoveBefore.Text = "Alert weight lower than";
                }
                else
                {
                    labelWeightMoveBefore.Text = labelThirty;
                }
                string labelThirtyOne = DA.GetTranslationText(language, "herds.hints.weight_move_before");
                if (labelThirtyOne == String.Empty)
                {
                    labelWeightMoveBeforeD.Text = "Creates an alert if the animal weighs lower than this value." +
                        "Put 0 to disable it.";
                }
                else
                {
                    labelWeightMoveBeforeD.Text = labelThirtyOne;
                }
                string labelThirtyTwo = DA.GetTranslationText(language, "herds.weight_move_after");
                if (labelThirtyTwo == String.Empty)
                {
                    labelWeightMoveAfter.Text = "Alert weight above than";
                }
                else
                {
                    labelWeightMoveAfter.Text = labelThirtyTwo;
                }
                string labelThirtyThree = DA.GetTranslationText(language, "herds.hints.weight_move_after");
                if (labelThirtyThree == String.Empty)
                {
                    labelWeightMoveAfterD.Text = "Creates an alert if the animal weighs more than this value." +
                        "Put 0 to disable it.";
                }
                else
                {
                    labelWeightMoveAfterD.Text = labelThirtyThree;
                }
                // The button texts use "hobo.actions" keys rather than the "herds" keys used for
                // the field labels.
                string labelThirtyFour = DA.GetTranslationText(language, "hobo.actions.save");
                if (labelThirtyFour == String.Empty)
                {
                    buttonUpdate.Text = "Save";
                }
                else
                {
                    buttonUpdate.Text = labelThirtyFour;
                }
                string labelThirtyFive = DA.GetTranslationText(language, "hobo.actions.remove");
                if (labelThirtyFive == String.Empty)
                {
                    buttonDelete.Text = "Remove";
                }
                else
                {
                    buttonDelete.Text = labelThirtyFive;
                }
            }
            // The handlers are attached in the constructor, so they are added once per page
            // instance and not again each time the page reappears.
            buttonUpdate.Clicked += ButtonUpdate_Clicked;
            buttonDelete.Clicked += ButtonDelete_Clicked;
		}

        /// <summary>
        /// Deletes the herd, then pops this page and the one beneath it from the navigation stack.
        /// The DataAccess is disposed before the pops, so the delete has returned before navigation
        /// starts.
        /// </summary>
        private async void ButtonDelete_Clicked (object sender, EventArgs e) {
			using (DataAccess DA = new DataAccess()) {
				DA.deleteHerd (currentHerd);
			}
			await Navigation.PopAsync (true);
			await Navigation.PopAsync (true);
        }

        /// <summary>
        /// Validates in a fixed order: class picker, icon picker, then each numeric entry. The
        /// first failure shows an alert and returns before any assignment, so a rejected save
        /// leaves currentHerd unchanged and the page open.
        /// </summary>
        private async void ButtonUpdate_Clicked (object sender, EventArgs e) {

			// -1 is the picker's no-selection value. OnAppearing always sets an index when the
			// enum has values, so this normally fires only when the picker holds no items.
			if (pickerHerdClass.SelectedIndex == -1) {
                await DisplayAlert ("Error", "Herd class is empty", "Ok");
				// Moves focus to the empty picker once the alert is dismissed, because
				// DisplayAlert is awaited first.
				pickerHerdClass.Focus();
                return;
			}

            var _item = this.pickerHerdClass.Items [this.pickerHerdClass.SelectedIndex];

			if (pickerHerdIcon.SelectedIndex == -1) {
                await DisplayAlert("Error", "Herd icon is empty", "Ok");
				pickerHerdIcon.Focus();
                return;
			}

			// Both lists are indexed by the picker positions; for example, a selected icon at
			// index 1 stores the second Herd_icon name, whatever translated text the picker
			// displayed.
			string colorApp = listColors [pickerHerdIcon.SelectedIndex];
			string classApp = listClasses [pickerHerdClass.SelectedIndex];

			// Each numeric field follows the same rule: empty text keeps 0; otherwise the text
			// must parse as an int. For example, "12" gives 12, "" gives 0, and "12.5" or "abc"
			// shows the alert and stops the save.
			int move_after = 0;
			// entryWeightMoveAfter is parsed into the local move_after, which is later stored in
			// weight_move_after; the local names do not match the herd fields they end up in.
			if (entryWeightMoveAfter.Text != String.Empty && !int.TryParse (entryWeightMoveAfter.Text, out move_after)) {
				await DisplayAlert ("Error", "Alert weight above than is not a number", "Ok");
				return;
			}

			int weaning_alert = 0;
			if (entryWeaningAlert.Text != String.Empty && !int.TryParse (entryWeaningAlert.Text, out weaning_alert)) {
				await DisplayAlert ("Error", "Weaning alert is not a number", "Ok");
				return;
			}

			int productionWarning = 0;
			if (entryProductionWarning.Text != String.Empty && !int.TryParse (entryProductionWarning.Text, out productionWarning)) {
				await DisplayAlert ("Error", "Low production warning is not a number", "Ok");
				return;
			}

			int moveBefore = 0;
			if (entryMoveBefore.Text != String.Empty && !int.TryParse (entryMoveBefore.Text, out moveBefore)) {
				await DisplayAlert ("Error", "Move animals before is not a number", "Ok");
				return;
			}

			// double.TryParse uses the device's current culture, so the decimal separator must
			// match it; under a culture using a comma, "1,5" gives 1.5.
			double weightsWarningRate = 0;
			if (entryWeightWarningRate.Text != String.Empty && !double.TryParse (entryWeightWarningRate.Text, out weightsWarningRate)) {
				await DisplayAlert ("Error", "Alert Body Weight Gain is not a number", "Ok");
				return;
			}

			// An empty entry here gives 0 days, the value the hint text describes for turning this
			// alert off.
			int weightWarningDays = 0;
			if (entryWeightWarningDays.Text != String.Empty && !int.TryParse (entryWeightWarningDays.Text, out weightWarningDays)) {
				await DisplayAlert ("Error", "Alert days without weighing is not a number", "Ok");
				return;
			}

			// entryMoveAfter is parsed into weightMoveAfter, which is later stored in move_after
			// on the herd.
			int weightMoveAfter = 0;
			if (entryMoveAfter.Text != String.Empty && !int.TryParse (entryMoveAfter.Text, out weightMoveAfter)) {
				await DisplayAlert ("Error", "Move animals after is not a number", "Ok");
				return;
			}

			int weightMoveBefore = 0;
			if (entryWeightMoveBefore.Text != String.Empty && !int.TryParse (entryWeightMoveBefore.Text, out weightMoveBefore)) {
				await DisplayAlert ("Error", "Alert weight lower than is not a number", "Ok");
				return;
			}
			// The assignments start only after every check has passed, so the herd never receives
			// a partial set of form values.
			currentHerd.herd_icon = colorApp;
			currentHerd.dairy_herd = switchDairyHerd.IsToggled;
			currentHerd.active_animals = switchActiveAnimals.IsToggled;
			// This value comes from entryWeightMoveAfter, matching the field the constructor
			// displayed there.
			currentHerd.weight_move_after = move_after;
			currentHerd.weaning_alert = weaning_alert;
			currentHerd.production_warning = productionWarning;
			currentHerd.move_before = moveBefore;
			currentHerd.weight_warning_rate = weightsWarningRate;
			currentHerd.weight_warning_days = weightWarningDays;
			// This value comes from entryMoveAfter, matching the field the constructor displayed
			// there.
			currentHerd.move_after = weightMoveAfter;
			currentHerd.weight_move_before = weightMoveBefore;
			// Name and description are stored exactly as typed, with no check for empty text.
			currentHerd.description = entryDescription.Text;
			currentHerd.exist_animal_control = switchExistAnimalControl.IsToggled;
            currentHerd.name = entryName.Text;
            // Ownership is rewritten on every save: owner_id, owner_idApp and the User reference
            // all come from currentUser, whichever user owned the herd before.
            currentHerd.owner_id = currentUser.id;
			currentHerd.herd_class = classApp;
			currentHerd.exist_breeding = switchExistBreeding.IsToggled;
			currentHerd.weight_management = switchWeightManagement.IsToggled;
			// Stamped in UTC when the app saves the edit.
			currentHerd.updatedAtApp = DateTime.UtcNow;
			currentHerd.owner_idApp = currentUser.idApp;
			currentHerd.User = currentUser;

			// Only the herd object is passed to UpdateHerd. Afterwards a single pop returns to the
			// page beneath this one, whereas a delete pops two pages.
			using (DataAccess DA = new DataAccess()) {
				DA.UpdateHerd (currentHerd);
			}
            await Navigation.PopAsync (true);
        }

        /// <summary>
        /// Rebuilds both pickers each time the page appears. Clearing the items and the parallel
        /// lists first keeps them aligned and stops entries from doubling on a second appearance.
        /// The selection is recomputed from currentHerd's stored values, so an unsaved picker
        /// change is replaced when the page appears again.
        /// </summary>
        protected override void OnAppearing () {
			int _counter = 0;
			int _selectedIndex = 0;
			pickerHerdClass.Items.Clear ();
			listClasses.Clear ();
			// Enum.GetValues sets the picker order. The name from ToString is used three ways: in
			// the translation key, in the match against the stored value, and in listClasses.
			foreach (var _type in Enum.GetValues (typeof(Herd.Herd_class))) {
                // A new DataAccess is opened and disposed for each enum value.
                using (DataAccess DA = new DataAccess()) {
                    // The key is the fixed prefix followed by the enum name. When no translation
                    // exists, the picker shows the raw enum name.
                    string stringValue = DA.GetTranslationText(language, "activerecord.attributes.herd/herd_classs." + _type.ToString());
                    if (stringValue == String.Empty) {
                        stringValue = _type.ToString();
                    }
                    pickerHerdClass.Items.Add(stringValue);
                }
                // When no name matches the stored herd_class, _selectedIndex stays 0. The first
                // class is then preselected, and a save without touching the picker writes that
                // first class. A stored value matching the third enum value gives index 2.
                if (currentHerd.herd_class == _type.ToString()) {
					_selectedIndex = _counter;
				}
				_counter++;
				// Added alongside the picker item in the same iteration, so list position and
				// picker position stay equal.
				listClasses.Add (_type.ToString ());
			}

			// Set after all items are added so the index refers to a filled picker.
			pickerHerdClass.SelectedIndex = _selectedIndex;

			int _counterColor = 0;
			int _selectedIndexColor = 0;
			pickerHerdIcon.Items.Clear ();
			listColors.Clear ();
			// The same process for icon colors: each Herd_icon name is translated for display and
			// kept raw in listColors.
			foreach (var _colors in Enum.GetValues (typeof(Herd.Herd_icon))) {
                using (DataAccess DA = new DataAccess()) {
                    // When the icon key has no translation, the raw enum name is shown instead.
                    string stringValue = DA.GetTranslationText(language, "activerecord.attributes.herd/herd_icons." + _colors.ToString());
                    if (stringValue == String.Empty) {
                        stringValue = _colors.ToString();
                    }
                    pickerHerdIcon.Items.Add(stringValue);
				}

				// An unmatched stored herd_icon leaves index 0, so the first color is preselected
				// and would be saved as is.
				if (currentHerd.herd_icon == _colors.ToString ()) {
					_selectedIndexColor = _counterColor;
				}
				_counterColor++;
				// Keeps listColors index-aligned with pickerHerdIcon, which the save handler
				// relies on when it reads listColors by the selected index.
				listColors.Add (_colors.ToString ());
			}
			// Applies the recomputed color selection after the picker is filled, matching the
			// class picker's handling.
			pickerHerdIcon.SelectedIndex = _selectedIndexColor;
				
	    }
    }
}
