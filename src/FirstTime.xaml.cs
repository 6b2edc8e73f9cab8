/*
 * Shows the first-launch page, which greets the user in English or Spanish. Any of its three
 * buttons downloads translations and countries into the local database, seeds fixed farm profile
 * and language lists when they are absent, logs the run and moves on to sign-up. An empty download
 * or any exception restores the buttons and spinner so the user can retry. Only a complete pass
 * reaches navigation.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Net.Http;
using System.Net.Http.Headers;
using Com.OneSignal;
using SQLite.Net;
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace SyreLin
{
	/// <summary>
	/// A Picker subclass that adds nothing to its base.
	/// </summary>
	public class MyPicker : Picker
	{

		public MyPicker ()
		{
		}
	}

	public partial class FirstTime : ContentPage
	{
		// Campos
		string deviceLang;
		string currentDeviceId;
		public FirstTime (string deviceLanguage, string deviceId)
		{

			// Vinculacion de los elementos XAML
			InitializeComponent ();
			// Instanciando los campos
			deviceLang = deviceLanguage;
			currentDeviceId = deviceId;
			// Also stored globally so later pages can read the device language.
			Global.deviceLang = deviceLanguage;

			button1.Image = new FileImageSource {
				File = "valbetraiso100.png"
			};
			// Only the exact code en gets English; any other value, including null, gets Spanish.
			if (deviceLang == "en") {
				button2.Text = "Welcome to Valbetra.com";
				button3.Text = "click here to start";
			} else {
				button2.Text = "Bienvenido a Valbetra.com";
				button3.Text = "click aquí para comenzar";
			}
			button1.IsEnabled = true;
			button2.IsEnabled = true;


			// Eventos click
			button1.Clicked += Button1_Clicked;
			button2.Clicked += Button1_Clicked;
			button3.Clicked += Button1_Clicked;
		}

		async void Button1_Clicked (object sender, EventArgs e)
		{
			awaitActivityIndicator.IsRunning = true;
			awaitActivityIndicator.IsVisible = true;
			awaitActivityIndicator.Color = Color.FromHex ("#84A225");
			// Metodos button
			button1.IsEnabled = false;
			button2.IsEnabled = false;
			button3.IsEnabled = false;
			button2.IsVisible = false;
			button3.IsVisible = false;
			ConnectionValbetraAsync connectionValbetraAsync = new ConnectionValbetraAsync ();
			using (DataAccess data = new DataAccess ()) {
				try {

					var listTranslationForValbetra = await connectionValbetraAsync.GetTranslations (deviceLang);
					// An empty translation list counts as a lost connection: the user is alerted,
					// the UI is restored and countries are not fetched.
					if (listTranslationForValbetra.Count > 0) {
						data.insertTranslations (listTranslationForValbetra);
					} else {
						await DisplayAlert ("Error", "Se perdió la conexión vuelva a intentarlo", "Ok");
						awaitActivityIndicator.IsRunning = false;
						awaitActivityIndicator.IsVisible = false;
						button1.IsEnabled = true;
						button2.IsEnabled = true;
						button3.IsEnabled = true;
						button2.IsVisible = true;
						button3.IsVisible = true;
						return;
					}
					var listCountryValbetra = await connectionValbetraAsync.GetCountries ();
					// Countries load only after translations are stored; an empty list aborts, but
					// the translations already inserted remain.
					if (listCountryValbetra.Count > 0) {
						data.insertCountries (listCountryValbetra);
					} else {
						await DisplayAlert ("Error", "Se perdió la conexión vuelva a intentarlo", "Ok");
						awaitActivityIndicator.IsRunning = false;
						awaitActivityIndicator.IsVisible = false;
						button1.IsEnabled = true;
						button2.IsEnabled = true;
						button3.IsEnabled = true;
						button2.IsVisible = true;
						button3.IsVisible = true;
						return;
					}
					// cargando los datos de fincas
					if (!data.ExistFarmProfiles ()) {
						string[] farmProfiles_dis = { "dairy_cattle_farm", "dairy_zebu_farm", "dairy_goat_farm", "dairy_buffalo_farm", "dairy_sheep_farm", "dairy_camel_farm", "agriculture_farm" };
						string[] farmProfiles_greater_dis = { "dual_purpose_cattle_farm", "dual_purpose_zebu_farm", "dual_purpose_goat_farm" };
						string[] farmProfiles_mea = { "beef_cattle_farm", "beef_zebu_farm", "beef_goat_farm", "beef_buffalo_farm" };
						string[] farmProfiles_breed = { "cattle_breeding_farm", "zebu_breeding_farm", "goat_breeding_farm", "llama_breeding_farm", "alpaca_breeding_farm", "camel_breeding_farm", "sheep_breeding_farm" };

						foreach (var item in farmProfiles_dis.Concat (farmProfiles_greater_dis).Concat (farmProfiles_mea).Concat (farmProfiles_breed)) {
							FarmProfile objFarmProfile = new FarmProfile ();
							objFarmProfile.farm_profile = item;
							data.InsertFarmProfile (objFarmProfile);
						}
					}

					// Seeds 20 language codes the same way, only when the table is empty.
					if (!data.ExistLanguage ()) {

						string[] languages = { "es_AR", "en_US", "fr_FR", "hu_HU", "pt_BR", "sw_SW", "tr_TR", "ar_AA", "as_IN", "bn_BN", "gu_IN", "hi_HI", "kn_IN", "ml_IN", "mr_IN", "or_IN", "pa_IN", "ta_IN", "te_IN", "ur_UR" };

						foreach (var item in languages) {
							Language objLanguages = new Language ();
							objLanguages.code = item;
							data.InsertLanguage (objLanguages);
						}

					}
				} catch {
					await DisplayAlert ("Error", "Se perdió la conexión vuelva a intentarlo", "Ok");
					awaitActivityIndicator.IsRunning = false;
					awaitActivityIndicator.IsVisible = false;
					button1.IsEnabled = true;
					button2.IsEnabled = true;
					button3.IsEnabled = true;
					button2.IsVisible = true;
					button3.IsVisible = true;
					return;
				}
			}
			using (DataAccess data = new DataAccess ()) {
				// The success entry carries user_id 0 and an empty object_id.
				ApiLog objApiLog = new ApiLog () {
					ProcessName = "FirstTime",
					ProcessType = "FirstTime",
					Result = true,
					user_id = 0,
					object_id = "",
				};
				data.InsertApiLog (objApiLog);

				awaitActivityIndicator.IsRunning = false;
				awaitActivityIndicator.IsVisible = false;
				// Buttons stay disabled here; the same language and device id pass on to sign-up.
				await Navigation.PushAsync (new SignUp (deviceLang, currentDeviceId));
			}
		}
	}
}
