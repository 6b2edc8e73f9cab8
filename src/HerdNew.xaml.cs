using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class HerdNew : ContentPage
	{
		/// <summary>
		/// These lists hold enum names in the same order as the picker entries. The pickers show
		/// translated text, and SelectedIndex reads the stored name here. Each list must stay in
		/// step with its picker.
		/// </summary>
		IList<string> listColors = new List<string>();
		IList<string> listClasses = new List<string>();
		User globalUser = Global.globalCurrentUser;
		private User currentUser;
		private string user_grant_email = string.Empty;
		private string language = string.Empty;
		private int user_grant_id = 0;

		/// <summary>
		/// Builds the create-herd form. Every caption is looked up in the user's language, and an
		/// empty translation falls back to the English text given here.
		/// </summary>
		public HerdNew (User user)
		{
			InitializeComponent ();
			currentUser = user;
			language = currentUser.language;
			// This applies when the form is opened for someone other than the global user. The
			// grant email and id are then kept. Otherwise they stay empty and 0.
			if (currentUser.id != globalUser.id)
			{
				user_grant_email = currentUser.email_address;
				user_grant_id = currentUser.id;
			}

			using (DataAccess dataAccess = new DataAccess())
			{
				string stringHerdClass = dataAccess.GetTranslationText(language, "herds.herd_class");
				if (stringHerdClass == string.Empty)
				{
					labelHerdClass.Text = "Type of animals";
				}
				else
				{
					labelHerdClass.Text = stringHerdClass;
				}

				string stringName = dataAccess.GetTranslationText(language, "herds.name");
				if (stringName == string.Empty)
				{
					labelName.Text = "Name of the herd ";
				}
				else
				{
					labelName.Text = stringName;
				}
				string stringNameD = dataAccess.GetTranslationText(language, "herds.hints.name");
				if (stringNameD == string.Empty)
				{
					labelNameD.Text = "For example: High production herd.";
				}
				else
				{
					labelNameD.Text = stringNameD;
				}

				string stringDescription = dataAccess.GetTranslationText(language, "herds.description");
				if (stringDescription == string.Empty)
				{
					labelDescription.Text = "Description";
				}
				else
				{
					labelDescription.Text = stringDescription;
				}
				string stringDescriptionD = dataAccess.GetTranslationText(language, "herds.hints.description");
				if (stringDescriptionD == string.Empty)
				{
					labelDescriptionD.Text = "For example: Animals with maximum level of milk production.";
				}
				else
				{
					labelDescriptionD.Text = stringDescriptionD;
				}
				string stringHerdClassD = dataAccess.GetTranslationText(language, "herds.hints.herd_class");
				if (stringHerdClassD == string.Empty)
				{
					labelHerdClassD.Text = "Used to choose the best icon to represent the herd in the system.";
				}
				else
				{
					labelHerdClassD.Text = stringHerdClassD;
				}

				string stringIconD = dataAccess.GetTranslationText(language, "herds.herd_icon");
				if (stringIconD == string.Empty)
				{
					labelHerdIcon.Text = "Icon color";
				}
				else
				{
					labelHerdIcon.Text = stringIconD;
				}

				string stringDairy = dataAccess.GetTranslationText(language, "herds.dairy_herd");
				if (stringDairy == string.Empty)
				{
					labelDairyHerd.Text = "This is a dairy herd.";
				}
				else
				{
					labelDairyHerd.Text = stringDairy;
				}

				string stringDairyD = dataAccess.GetTranslationText(language, "herds.hints.dairy_herd");
				if (stringDairyD == string.Empty)
				{
					labelDairyD.Text = "Check if you want to manage the milk production of this herd.";
				}
				else
				{
					labelDairyD.Text = stringDairyD;
				}

				string stringControl = dataAccess.GetTranslationText(language, "herds.exist_animal_control");
				if (stringControl == string.Empty)
				{
					labelExistAnimalControl.Text = "Manage milkings";
				}
				else
				{
					labelExistAnimalControl.Text = stringControl;
				}
				string stringControlD = dataAccess.GetTranslationText(language, "herds.hints.exist_animal_control");
				if (stringControlD == string.Empty)
				{
					labelExistAnimalControlD.Text = "Check if you want that the system generates metrics of milk production in this herd.";
				}
				else
				{
					labelExistAnimalControlD.Text = stringControlD;
				}

				string stringProductionWarning = dataAccess.GetTranslationText(language, "herds.production_warning");
				if (stringProductionWarning == string.Empty)
				{
					labelProductionWarning.Text = "Low production warning";
				}
				else
				{
					labelProductionWarning.Text = stringProductionWarning;
				}
				string stringProductionWarningD = dataAccess.GetTranslationText(language, "herds.hints.production_warning");
				if (stringProductionWarningD == string.Empty)
				{
					labelProductionWarningD.Text = "Creates an alert if any animal produces milk lower than this value during a milking session." +
						"Put 0 to disable it.";
				}
				else
				{
					labelProductionWarningD.Text = stringProductionWarningD;
				}

				string stringBreeding = dataAccess.GetTranslationText(language, "herds.exist_breeding");
				if (stringBreeding == string.Empty)
				{
					labelExistBreeding.Text = "Manage breedings";
				}
				else
				{
					labelExistBreeding.Text = stringBreeding;
				}
				string stringBreedingD = dataAccess.GetTranslationText(language, "herds.hints.exist_breeding");
				if (stringBreedingD == string.Empty)
				{
					labelExistBreedingD.Text = "With this checkbox enabled the system generates metrics of lactation and reproduction" +
						" of the animals in this herd.";
				}
				else
				{
					labelExistBreedingD.Text = stringBreedingD;
				}

				string stringWeaningAlert = dataAccess.GetTranslationText(language, "herds.weaning_alert");
				if (stringWeaningAlert == string.Empty)
				{
					labelWeaningAlert.Text = "Weaning alert";
				}
				else
				{
					labelWeaningAlert.Text = stringWeaningAlert;
				}
				string stringWeaningAlertD = dataAccess.GetTranslationText(language, "herds.hints.weaning_alert");
				if (stringWeaningAlertD == string.Empty)
				{
					labelWeaningAlertD.Text = "Number of days after calving for weaning alert. Put 0 to disable it.";
				}
				else
				{
					labelWeaningAlertD.Text = stringWeaningAlertD;
				}

				string stringMoveAfter = dataAccess.GetTranslationText(language, "herds.move_after");
				if (stringMoveAfter == string.Empty)
				{
					labelMoveAfter.Text = "Move animals after";
				}
				else
				{
					labelMoveAfter.Text = stringMoveAfter;
				}
				string stringMoveAfterD = dataAccess.GetTranslationText(language, "herds.hints.move_after");
				if (stringMoveAfterD == string.Empty)
				{
					labelMoveAfterD.Text = "Create an alert nn days after calving." +
						"Put 0 to disable it.";
				}
				else
				{
					labelMoveAfterD.Text = stringMoveAfterD;
				}

				string stringMoveBefore = dataAccess.GetTranslationText(language, "herds.move_before");
				if (stringMoveBefore == string.Empty)
				{
					labelMoveBefore.Text = "Move animals before ";
				}
				else
				{
					labelMoveBefore.Text = stringMoveBefore;
				}
				string stringMoveBeforeD = dataAccess.GetTranslationText(language, "herds.hints.move_before");
				if (stringMoveBeforeD == string.Empty)
				{
					labelMoveBeforeD.Text = "Create an alert nn days before" +
						" calving. Put 0 to disable it.";
				}
				else
				{
					labelMoveBeforeD.Text = stringMoveBeforeD;
				}

				string stringActive = dataAccess.GetTranslationText(language, "herds.active_animals");
				if (stringActive == string.Empty)
				{
					labelActiveAnimals.Text = "Active animals ";
				}
				else
				{
					labelActiveAnimals.Text = stringActive;
				}
				string stringActiveD = dataAccess.GetTranslationText(language, "herds.hints.active_animals");
				if (stringActiveD == string.Empty)
				{
					labelActiveAnimalsD.Text = "Inactive herds are used for grouping the animals that are dead or sold" +
						" without having to remove their traceability.";
				}
				else
				{
					labelActiveAnimalsD.Text = stringActiveD;
				}

				string stringWeight = dataAccess.GetTranslationText(language, "herds.weight_management");
				if (stringWeight == string.Empty)
				{
					labelWeightManagement.Text = "Weight management";
				}
				else
				{
					labelWeightManagement.Text = stringWeight;
				}
				string stringWeightD = dataAccess.GetTranslationText(language, "herds.hints.weight_management");
				if (stringWeightD == string.Empty)
				{
					labelWeightManagementD.Text = "Tracks and manages the fattening of animals in this herd.";
				}
				else
				{
					labelWeightManagementD.Text = stringWeightD;
				}

				string stringWeightWarningDays = dataAccess.GetTranslationText(language, "herds.weight_warning_days");
				if (stringWeightWarningDays == string.Empty)
				{
					labelWeightWarningDays.Text = "Alert days without weighing";
				}
				else
				{
					labelWeightWarningDays.Text = stringWeightWarningDays;
				}
				string stringWeightWarningDaysD = dataAccess.GetTranslationText(language,
					"herds.hints.weight_warning_days");
				if (stringWeightWarningDaysD == string.Empty)
				{
					labelWeightWarningDaysD.Text = "Creates an alert after nn days without a weighing record." +
						"Put 0 to disable it.";
				}
				else
				{
					labelWeightWarningDaysD.Text = stringWeightWarningDaysD;
				}

				string stringWeightWarningRate = dataAccess.GetTranslationText(language, "herds.weight_warning_rate");
				if (stringWeightWarningRate == string.Empty)
				{
					labelWeightWarningRate.Text = "Alert Body Weight Gain ";
				}
				else
				{
					labelWeightWarningRate.Text = stringWeightWarningRate;
				}
				string stringWeightWarningRateD = dataAccess.GetTranslationText(language, "herds.hints.weight_warning_rate");
				if (stringWeightWarningRateD == string.Empty)
				{
					labelWeightWarningRateD.Text = "Indicates which is the lower desired value in the daily Body Weight Gain rate." +
						" Put 0 to disable it.";
				}
				else
				{
					labelWeightWarningRateD.Text = stringWeightWarningRateD;
				}

				string stringWeightMoveBefore = dataAccess.GetTranslationText(language, "herds.weight_move_before");
				if (stringWeightMoveBefore == string.Empty)
				{
					labelWeightMoveBefore.Text = "Alert weight lower than";
				}
				else
				{
					labelWeightMoveBefore.Text = stringWeightMoveBefore;
				}
				string stringWeightMoveBeforeD = dataAccess.GetTranslationText(language,
					"herds.hints.weight_move_before");
				if (stringWeightMoveBeforeD == string.Empty)
				{
					labelWeightMoveBeforeD.Text = "Creates an alert if the animal weighs lower than this value." +
						"Put 0 to disable it.";
				}
				else
				{
					labelWeightMoveBeforeD.Text = stringWeightMoveBeforeD;
				}

				string stringWeightMoveAfter = dataAccess.GetTranslationText(language, "herds.weight_move_after");
				if (stringWeightMoveAfter == string.Empty)
				{
					labelWeightMoveAfter.Text = "Alert weight above than";
				}
				else
				{
					labelWeightMoveAfter.Text = stringWeightMoveAfter;
				}
				string stringWeightMoveAfterD = dataAccess.GetTranslationText(language,
					"herds.hints.weight_move_after");
				if (stringWeightMoveAfterD == string.Empty)
				{
					labelWeightMoveAfterD.Text = "Creates an alert if the animal weighs more than this value." +
						"Put 0 to disable it.";
				}
				else
				{
					labelWeightMoveAfterD.Text = stringWeightMoveAfterD;
				}

				string stringButtonSave = dataAccess.GetTranslationText(language, "hobo.actions.save");
				if (stringButtonSave == string.Empty)
				{
					buttonSave.Text = "Save";
				}
				else
				{
					buttonSave.Text = stringButtonSave;
				}
			}
			// There is one picker entry per Herd_class value. The key is
			// "activerecord.attributes.herd/herd_classs." plus the enum name. With no translation,
			// the raw enum name is shown.
			foreach (var value in Enum.GetValues(typeof(Herd.Herd_class)))
			{
				using (DataAccess dataAccess = new DataAccess())
				{
					var stringClass = dataAccess.GetTranslationText(language, "activerecord.attributes." +
						"herd/herd_classs." + value.ToString());
					if (stringClass == string.Empty)
					{
						stringClass = value.ToString();
					}
					pickerHerdClass.Items.Add(stringClass);
				}
				// This is added right after the picker entry, so index i in both refers to the
				// same enum value.
				listClasses.Add(value.ToString());
			}
			// Icons follow the same pattern: key prefix
			// "activerecord.attributes.herd/herd_icons.", enum name as fallback, and listColors
			// kept in picker order.
			foreach (var value in Enum.GetValues(typeof(Herd.Herd_icon)))
			{
				using (DataAccess dataAccess = new DataAccess())
				{
					var stringColor = dataAccess.GetTranslationText(language, "activerecord.attributes." +
						"herd/herd_icons." + value.ToString());
					if (stringColor == string.Empty)
					{
						stringColor = value.ToString();
					}
					pickerHerdIcon.Items.Add(stringColor);
				}
				listColors.Add(value.ToString());
			}
			// This is subscribed last, once both pickers and their index lists are filled.
			buttonSave.Clicked += ButtonSave_Clicked;
		}

		private async void ButtonSave_Clicked(object sender, EventArgs e)
		{
			try
			{
				// A name of only spaces passes this check.
				if (string.IsNullOrEmpty(entryName.Text))
				{
					await DisplayAlert("Error", "Name is empty", "Ok");
					entryName.Focus();
					return;
				}
				if (pickerHerdClass.SelectedIndex == -1)
				{
					await DisplayAlert("Error", "Herd Class is empty", "Ok");
					pickerHerdClass.Focus();
					return;
				}
				else
				{
					var localitem = pickerHerdClass.Items[pickerHerdClass.SelectedIndex];
				}
				if (pickerHerdIcon.SelectedIndex == -1)
				{
					await DisplayAlert("Error", "Herd Icon is empty", "Ok");
					pickerHerdIcon.Focus();
					return;
				}

				// The index was checked above. The lists match the pickers one to one, so this
				// yields the enum name, not the translated text.
				var herdColor = listColors[pickerHerdIcon.SelectedIndex];
				var herdClass = listClasses[pickerHerdClass.SelectedIndex];
				int iMoveAfter = 0;
				// A Text that was never set is null rather than empty, and Convert.ToInt32(null)
				// returns 0. Non-numeric text, or a decimal such as "2.5", throws FormatException.
				// The catch shows that as an alert and the form stays open. This value comes from
				// entryWeightMoveAfter and is stored in weight_move_after.
				if (entryWeightMoveAfter.Text != string.Empty)
				{
					iMoveAfter = Convert.ToInt32(entryWeightMoveAfter.Text);
				}

				int iWeaningAlert = 0;
				if (entryWeaningAlert.Text != string.Empty)
				{
					iWeaningAlert = Convert.ToInt32(entryWeaningAlert.Text);
				}

				int iProductionWarning = 0;
				if (entryProductionWarning.Text != string.Empty)
				{
					iProductionWarning = Convert.ToInt32(entryProductionWarning.Text);
				}

				int iMoveBefore = 0;
				if (entryMoveBefore.Text != string.Empty)
				{
					iMoveBefore = Convert.ToInt32(entryMoveBefore.Text);
				}

				// This is parsed with the device culture. Where the comma is the decimal mark,
				// "2.5" does not read as two and a half.
				double iWarningRate = 0;
				if (entryWeightWarningRate.Text != string.Empty)
				{
					iWarningRate = Convert.ToDouble(entryWeightWarningRate.Text);
				}

				int iWarningDays = 0;
				if (entryWeightWarningDays.Text != string.Empty)
				{
					iWarningDays = Convert.ToInt32(entryWeightWarningDays.Text);
				}

				// This value comes from entryMoveAfter and fills move_after. The similarly named
				// iMoveAfter above carries the weight value.
				int iWeighMoveAfter = 0;
				if (entryMoveAfter.Text != string.Empty)
				{
					iWeighMoveAfter = Convert.ToInt32(entryMoveAfter.Text);
				}

				int iWeightMoveBefore = 0;
				if (entryWeightMoveBefore.Text != string.Empty)
				{
					iWeightMoveBefore = Convert.ToInt32(entryWeightMoveBefore.Text);
				}

				int iFarmId = 0;
				Farm theFarm = new Farm();
				using (DataAccess dataAccess = new DataAccess())
				{
					// FirstOrDefault yields null when the user has no farm. The blank Farm is kept
					// instead, and farm_id stays 0.
					theFarm = dataAccess.GetFarmsApp(currentUser.idApp).FirstOrDefault() ?? theFarm;
					if (theFarm.id != 0)
					{
						iFarmId = theFarm.id;
					}
					else
					{
						theFarm = dataAccess.GetFarmsApp(currentUser.idApp).FirstOrDefault() ?? theFarm;
						if (theFarm.id != 0)
						{
							iFarmId = theFarm.id;
						}
					}

					// Both timestamps are UTC, taken by separate calls. id is set to 0.
					// owner_idApp and User tie the herd to the local user.
					Herd theHerd = new Herd
					{
						name = entryName.Text,
						owner_id = currentUser.id,
						weight_warning_rate = iWarningRate,
						weight_warning_days = iWarningDays,
						move_after = iWeighMoveAfter,
						move_before = iMoveBefore,
						weight_move_before = iWeightMoveBefore,
						weight_move_after = iMoveAfter,
						weaning_alert = iWeaningAlert,
						production_warning = iProductionWarning,
						herd_class = herdClass.ToString(),
						herd_icon = herdColor.ToString(),
						exist_breeding = switchExistBreeding.IsToggled,
						weight_management = switchWeightManagement.IsToggled,
						dairy_herd = switchDairyHerd.IsToggled,
						active_animals = switchActiveAnimals.IsToggled,
						description = entryDescription.Text,
						exist_animal_control = switchExistAnimalControl.IsToggled,
						updatedAtApp = DateTime.UtcNow,
						createdAtApp = DateTime.UtcNow,
						id = 0,
						owner_idApp = currentUser.idApp,
						User = currentUser,
						farm_id = iFarmId
					};
					dataAccess.InsertHerd(theHerd);
				}
				// This is reached only after InsertHerd returns. HerdIndex reloads its list when
				// it appears again.
				await Navigation.PopAsync();
			} catch (Exception ex)
			{
				string mesage = ex.Message;
				await DisplayAlert("Error", mesage, "Ok");
			}
		}
	}
}
