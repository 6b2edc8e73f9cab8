/*
 * Shows and edits the current user's profile on a Xamarin.Forms page. The constructor fills the
 * static labels from translations, falls back to English text, and wires the buttons. OnAppearing
 * loads the user's values, rebuilds the three pickers and their parallel id lists, and switches to
 * the read-only view. Edit swaps the read-only labels for inputs. Save copies the picker and entry
 * values back to the user, stores them through DataAccess and returns to the read-only view. Two
 * delete buttons erase local data after confirmation: one first asks the server to reset the
 * account, the other closes the app afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class UserShow : ContentPage
	{

		/// <summary>
		/// The user object that the page reads in OnAppearing and changes in place on Save before
		/// passing it to UpdateUser.
		/// </summary>
		private User currentUser;

		/// <summary>
		/// Language code used to look up every label and dialog text. It is set once in the
		/// constructor, so a language chosen on Save does not change it.
		/// </summary>
		private string language;

		/// <summary>
		/// Language codes kept in the same order as pickerLanguage items, so Save can turn the
		/// selected index back into a code.
		/// </summary>
		IList<string> listLanguages = new List<string> ();

		/// <summary>
		/// Country ids kept in the same order as pickerCountry items. For example, if the countries
		/// come back with ids 4, 7 and 9 and index 1 is selected, Save stores 7.
		/// </summary>
		IList<int> listCountries = new List<int> ();

		/// <summary>
		/// Farm profile ids kept in the same order as pickerFarmProfile items, read by index on
		/// Save.
		/// </summary>
		IList<int> listFarmProfiles = new List<int> ();

		public UserShow (User user)
		{
			InitializeComponent ();

			currentUser = user;

			language = currentUser.language;

			labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));

			// One DataAccess serves every lookup below and is disposed once the labels are filled.
			using (var data = new DataAccess ()) {

				// Each label follows the same pattern: an empty translation counts as missing and
				// is replaced by English text.
				string description = data.GetTranslationText (language, "users.menu_desc");
				if (description == string.Empty) {
					labelTitle.Text = "user and account";
				} else {
					labelTitle.Text = description;
				}

				string userText = data.GetTranslationText (language, "users.name");
				if (userText == string.Empty) {
					labelUser.Text = "Username";
				} else {
					labelUser.Text = userText;
				}

				string userDesc = data.GetTranslationText (language, "users.hints.name");
				if (userDesc == string.Empty) {
					labelUserDescription.Text = "Enter your unique username." +
					"Please do not use any space or special characters. For example: valbetraweb";
				} else {
					labelUserDescription.Text = userDesc;
				}

				string fullName = data.GetTranslationText (language, "users.full_name");
				if (fullName == string.Empty) {
					labelName.Text = "Full name";
				} else {
					labelName.Text = fullName;
				}

				string fullNameDesc = data.GetTranslationText (language, "users.hints.full_name");
				if (fullNameDesc == string.Empty) {
					labelNameDescription.Text = "Your full name.";
				} else {
					labelNameDescription.Text = fullNameDesc;
				}

				string email = data.GetTranslationText (language, "users.email_address");
				if (email == string.Empty) {
					labelEmail.Text = "Email address";
				} else {
					labelEmail.Text = email;
				}

				string emailDesc = data.GetTranslationText (language, "users.hints.email_address");
				if (emailDesc == string.Empty) {
					labelEmailDescription.Text = "Please enter a valid email address." +
					"We will send you an activation mail.";
				} else {
					labelEmailDescription.Text = emailDesc;
				}

				string lang = data.GetTranslationText (language, "users.language");
				if (lang == string.Empty) {
					labelLanguage.Text = "Your preferred language";
				} else {
					labelLanguage.Text = lang;
				}

				string countryText = data.GetTranslationText (language, "users.country");
				if (countryText == string.Empty) {
					labelCountry.Text = "Country of residence";
				} else {
					labelCountry.Text = countryText;
				}

				string countryDesc = data.GetTranslationText (language, "users.hints.country");
				if (countryDesc == string.Empty) {
					labelCountryDescription.Text = "Choose your country of residence to enhance your " +
					"experience with local benefits and improvements.";
				} else {
					labelCountryDescription.Text = countryDesc;
				}

				string farm = data.GetTranslationText (language, "users.farm_profile");
				if (farm == string.Empty) {
					labelFarmProfile.Text = "Farm profile";
				} else {
					labelFarmProfile.Text = farm;
				}

				string farmDesc = data.GetTranslationText (language, "users.hints.farm_profile");
				if (farmDesc == string.Empty) {
					labelFarmProfileDescription.Text = "Please choose a the main activity of your farm. " +
					"We will create a sample farm in the system based on your needs.";
				} else {
					labelFarmProfileDescription.Text = farmDesc;
				}

				labelBiography.Text = "Biography";

				string labelSaveText = data.GetTranslationText (language, "hobo.actions.save");
				if (labelSaveText == string.Empty) {
					buttonSave.Text = "Save";
				} else {
					buttonSave.Text = labelSaveText;
				}

				string labelEditText = data.GetTranslationText (language, "users.edit");
				if (labelEditText == string.Empty) {
					buttonEdit.Text = "Edit";
				} else {
					buttonEdit.Text = labelEditText;
				}

				string labelDeleteDataText = data.GetTranslationText (language, 
					                             "activerecord.attributes.user/datasets.erase_all_my_data");
				if (labelDeleteDataText == string.Empty) {
					buttonDelete.Text = "ERASE all my data.";
				} else {
					buttonDelete.Text = labelDeleteDataText;
				}

				buttonDeleteApp.Text = "Borrar datos de mi App";
				// Shows the name of the user's own language, translated into that language through
				// the languages key plus the code.
				labelLanguageValue.Text = data.GetTranslationText (language, 
					"activerecord.attributes.user/languages." + language);

				// Looks up the country record by the user's country_id to show its name until the
				// picker is built.
				labelCountryValue.Text = data.GetCountry (currentUser.country_id).name;

				labelSync.Text = "Función de sincronización.";

				labelSyncD.Text = "Deshabilitando esta funcion la aplicación funcionará offline";
			}

			if (currentUser.permission_level >= 500) {
				stackSynchronization.IsVisible = true;
			} else {
				stackSynchronization.IsVisible = true;
			}

			//Eventos.
			buttonEdit.Clicked += ButtonEdit_Clicked;
			buttonDelete.Clicked += ButtonDelete_Clicked;
			buttonDeleteApp.Clicked += ButtonDeleteApp_Clicked;
			buttonSave.Clicked += ButtonSave_Clicked;



		}

		/// <summary>
		/// Erases only the local data for the current user, after a Yes/No confirmation, and then
		/// asks the platform to close the app.
		/// </summary>
		async void ButtonDeleteApp_Clicked (object sender, EventArgs e)
		{
			using (var data = new DataAccess ()) {
				string labelDelete = data.GetTranslationText (language, "hobo.actions.delete");
				if (labelDelete == string.Empty) {
					labelDelete = "Delete this record";
				}

				string labelActionYes = data.GetTranslationText (language, "hobo.boolean_yes");
				if (labelActionYes == string.Empty) {
					labelActionYes = "Yes";
				}

				string labelActionNo = data.GetTranslationText (language, "hobo.boolean_no");
				if (labelActionNo == string.Empty) {
					labelActionNo = "No";
				}

				// DisplayAlert returns true for the accept button (the Yes text) and false for No.
				// Choosing No leaves everything untouched.
				var result = await DisplayAlert ("Accept", labelDelete, labelActionYes, labelActionNo);

				if (!result) {
					return;
				}

				data.deleteAllData (currentUser.id);

				// The close service comes from the platform project. If none is registered, the
				// data is still deleted but the app stays open.
				var closer = DependencyService.Get<ICloseApplication> ();

				if (closer != null) {
					closer.closeApplication ();
				}
			}
		}



		/// <summary>
		/// Checks the three pickers in order, stopping at the first empty one and focusing it. It
		/// then maps the selections to ids and a code through the parallel lists and saves the
		/// user.
		/// </summary>
		async void ButtonSave_Clicked (object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is chosen. Indexing listCountries with it would
			// throw, so the check must come first.
			if (pickerCountry.SelectedIndex == -1) {
				await DisplayAlert ("Error", "Country is empty", "Ok");
				pickerCountry.Focus ();
				return;
			}


			var country = listCountries [pickerCountry.SelectedIndex];

			if (pickerFarmProfile.SelectedIndex == -1) {
				await DisplayAlert ("Error", "Farm profile empty", "Ok");
				pickerFarmProfile.Focus ();
				return;
			}

			var farmProfile = listFarmProfiles [pickerFarmProfile.SelectedIndex];

			if (pickerLanguage.SelectedIndex == -1) {
				await DisplayAlert ("Error", "Language empty", "Ok");
				pickerLanguage.Focus ();
				return;
			}

			// This local variable hides the language field, so only the user record gets the new
			// code.
			var language = listLanguages [pickerLanguage.SelectedIndex];

			FarmProfile farmProfileObj = new FarmProfile ();
			using (var data = new DataAccess ()) {
				// The farm profile record is loaded to copy its name onto the user along with its
				// id.
				farmProfileObj = data.getFarmProfile (farmProfile);
			}

			currentUser.farm_profile = farmProfileObj.farm_profile;
			currentUser.farm_profile_id = farmProfile;
			currentUser.language = language;
			currentUser.country_id = country;
			currentUser.full_name = entryName.Text;
			currentUser.biography = entryBiography.Text;
			currentUser.synchronization_function = switchSync.IsToggled;

			// Saves the updated user through a fresh DataAccess after all fields have been copied.
			using (var data = new DataAccess ()) {
				data.UpdateUser (currentUser);
			}

			// Refreshes both the entries and the read-only labels from the saved user, so the next
			// Edit starts from stored values.
			entryUser.Text = currentUser.name;
			labelUserValue.Text = currentUser.name;

			entryName.Text = currentUser.full_name;
			labelNameValue.Text = currentUser.full_name;

			entryEmail.Text = currentUser.email_address;
			labelEmailValue.Text = currentUser.email_address;

			entryBiography.Text = currentUser.biography;
			labelBiographyValue.Text = currentUser.biography;
			// The picker labels show the text of the selected item, not a new lookup, so they
			// match what the user picked.
			labelLanguageValue.Text = pickerLanguage.Items [pickerLanguage.SelectedIndex];
			labelCountryValue.Text = pickerCountry.Items [pickerCountry.SelectedIndex];
			labelFarmProfileValue.Text = pickerFarmProfile.Items [pickerFarmProfile.SelectedIndex];

			// Returns the page to read-only mode and starts a scroll to the top.
			blockObjects ();

			scrollPage.ScrollToAsync (0, 0, true);
		}

		/// <summary>
		/// Asks for confirmation, then asks the server to reset the account. Local data for the
		/// current user is erased only if the server answers OK.
		/// </summary>
		async void ButtonDelete_Clicked (object sender, EventArgs e)
		{

			using (var data = new DataAccess ()) {

				string labelDelete = data.GetTranslationText (language, "hobo.actions.delete");
				if (labelDelete == string.Empty) {
					labelDelete = "Delete this record";
				}

				string labelActionYes = data.GetTranslationText (language, "hobo.boolean_yes");
				if (labelActionYes == string.Empty) {
					labelActionYes = "Yes";
				}

				string labelActionNo = data.GetTranslationText (language, "hobo.boolean_no");
				if (labelActionNo == string.Empty) {
					labelActionNo = "No";
				}

				var result = await DisplayAlert ("Accept", labelDelete, labelActionYes, labelActionNo);

				if (!result) {
					return;
				}

				var client = new HttpClient ();
				// The request uses the user held in Global, not currentUser, for its token.
				var globalUser = Global.globalCurrentUser;

				client.BaseAddress = new Uri (Global.server);

				// The encrypted token goes into the query string of a GET request to the server
				// set in Global.server.
				string token = Global.Encrypt (globalUser.token);
				string url = String.Format ("/apiv3/reset_to_empty?encryption_token=" + token);
				HttpResponseMessage response;
				// A network failure shows its message and returns before any local data is
				// touched.
				try {
					response = await client.GetAsync (url);
				} catch (Exception ex) {
					await DisplayAlert ("Error", ex.Message, "Ok");
					return;
				}

				// Compares the status names as strings, which here works like comparing the enum
				// values. For example, a 200 response gives "OK" == "OK" and local data is
				// deleted, while 500 gives "InternalServerError" and an error is shown.
				if (HttpStatusCode.OK.ToString () == response.StatusCode.ToString ()) {
					data.deleteAllData (currentUser.id);
				} else {
					await DisplayAlert ("Error", "Ocurrio un error", "Ok");
				}
			}
		}

		/// <summary>
		/// Switches to edit mode and starts a scroll to the top so the first input is in view.
		/// </summary>
		void ButtonEdit_Clicked (object sender, EventArgs e)
		{
			unblockObjects ();
			scrollPage.ScrollToAsync (0, 0, true);
		}

		/// <summary>
		/// Runs each time the page is shown. It reloads the user's values and rebuilds the pickers
		/// from scratch, so values left unsaved in the inputs are replaced.
		/// </summary>
		protected override void OnAppearing ()
		{
			entryUser.Text = currentUser.name;
			labelUserValue.Text = currentUser.name;

			entryName.Text = currentUser.full_name;
			labelNameValue.Text = currentUser.full_name;

			entryEmail.Text = currentUser.email_address;
			labelEmailValue.Text = currentUser.email_address;

			entryBiography.Text = currentUser.biography;
			labelBiographyValue.Text = currentUser.biography;

			switchSync.IsToggled = currentUser.synchronization_function;

			using (var data = new DataAccess ()) {
				var i = 0;
				int indexLanguagesSelected = 0;
				// The pickers and their id lists are cleared together. Otherwise a second
				// appearance would append duplicates and shift the indexes that Save relies on.
				pickerLanguage.Items.Clear (); pickerCountry.Items.Clear (); pickerFarmProfile.Items.Clear ();
				listLanguages.Clear (); listCountries.Clear (); listFarmProfiles.Clear ();

				// Each language code is added to listLanguages, and its name, translated into the
				// user's language, is added to the picker. The position of the user's own code
				// becomes the selected index, which stays 0 if no code matches.
				foreach (var lang in data.GetLanguages()) {

					var currentLang = currentUser.language;
					listLanguages.Add (lang.code);
					string thisUserLanguageText = data.GetTranslationText (currentLang,
						                              "activerecord.attributes.user/languages." + lang.code);
					if (thisUserLanguageText == "" || thisUserLanguageText == null) {
						string tryToGetText = data.GetTranslationText (currentUser.language,
							                      "activerecord.attributes.user/languages." + lang.code);
						if (tryToGetText != "" || tryToGetText != null) {
							pickerLanguage.Items.Add (tryToGetText);
							if (currentLang == lang.code) {
								indexLanguagesSelected = i;
							}
						}
					} else {
						if (currentLang == lang.code) {
							indexLanguagesSelected = i;
						}
						pickerLanguage.Items.Add (thisUserLanguageText);
					}

					// i counts loop passes and stands for the picker index of the current item.
					i = i + 1;
				}

				pickerLanguage.SelectedIndex = indexLanguagesSelected;

				i = 0;
				indexLanguagesSelected = 0;

				// Same index tracking for countries. indexLanguagesSelected is reused here for the
				// country position.
				foreach (var country in data.GetCountries()) {
					pickerCountry.Items.Add (country.name.ToString ());
					listCountries.Add (country.id);
					if (currentUser.country_id == country.id) {
						indexLanguagesSelected = i;
					}
					i = i + 1;

				}

				pickerCountry.SelectedIndex = indexLanguagesSelected;

				i = 0;
				indexLanguagesSelected = 0;
				string currentLanguage = "";


				// Each profile's label is tried as a translation first, then in en_US, then falls
				// back to the raw farm_profile name. The matching profile also sets the read-only
				// label, which the constructor leaves empty.
				foreach (var farm in data.GetFarmProfiles()) {
					listFarmProfiles.Add (farm.id);
					string farmprofileTranslationKey = "activerecord.attributes.user/farm_profiles." +
					                                   farm.farm_profile.ToString ();
					string translatedText = data.GetTranslationText (currentLanguage, farmprofileTranslationKey);
					if (translatedText == "") {
						translatedText = data.GetTranslationText ("en_US", farmprofileTranslationKey);
						if (translatedText == "") {
							translatedText = farm.farm_profile;
						}
					}
					pickerFarmProfile.Items.Add (translatedText);
					if (farm.id == currentUser.farm_profile_id) {
						indexLanguagesSelected = i;
						labelFarmProfileValue.Text = translatedText;
					}
					i = i + 1;
				}

				pickerFarmProfile.SelectedIndex = indexLanguagesSelected;

				// The pickers are filled before the page is locked, so the read-only labels and
				// picker selections agree.
				blockObjects ();
			}
		}

		/// <summary>
		/// Shows the read-only labels and hides the inputs, with Save hidden and Edit and Delete
		/// shown.
		/// </summary>
		public void blockObjects ()
		{
			entryName.IsVisible = false;
			labelNameValue.IsVisible = true;

			entryBiography.IsVisible = false;
			labelBiographyValue.IsVisible = true;

			entryEmail.IsVisible = false;
			labelEmailValue.IsVisible = true;

			entryUser.IsVisible = false;
			labelUserValue.IsVisible = true;

			pickerLanguage.IsVisible = false;
			labelLanguageValue.IsVisible = true;

			pickerFarmProfile.IsVisible = false;
			labelFarmProfileValue.IsVisible = true;

			pickerCountry.IsVisible = false;
			labelCountryValue.IsVisible = true;

			buttonSave.IsVisible = false;
			buttonEdit.IsVisible = true;
			buttonDelete.IsVisible = true;
		}

		/// <summary>
		/// The reverse of blockObjects, except that entryUser and entryEmail stay hidden, so the
		/// username and email cannot be edited here.
		/// </summary>
		public void unblockObjects ()
		{
			entryName.IsVisible = true;
			labelNameValue.IsVisible = false;

			entryBiography.IsVisible = true;
			labelBiographyValue.IsVisible = false;

			pickerLanguage.IsVisible = true;
			labelLanguageValue.IsVisible = false;

			pickerFarmProfile.IsVisible = true;
			labelFarmProfileValue.IsVisible = false;

			pickerCountry.IsVisible = true;
			labelCountryValue.IsVisible = false;

			buttonSave.IsVisible = true;
			buttonEdit.IsVisible = false;
			buttonDelete.IsVisible = false;
		}
	}
}
