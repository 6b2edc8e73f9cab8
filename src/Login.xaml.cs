/*
 * Shows a localized login page that checks credentials with a server and falls back to a locally
 * stored user when the request throws. Once that succeeds, it fills the local database before
 * opening MenuWeb. The constructor sets each label from a translation key, with an English
 * fallback, and wires the buttons. Both handlers share the normalized language, the device id and
 * the Remember switch. A server login stores or refreshes the user, downloads translations,
 * species, grants and missing countries, and moves a progress bar from 0.2 to 0.8. Signup seeds
 * countries, farm profiles and language codes before opening SignUp.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class Login : ContentPage
    {
        #region Managers
        /// <summary>
        /// Raw language value passed in by the caller; it is kept so SignUp receives the same
        /// value, while lookups use the normalized field below.
        /// </summary>
        string deviceLanguage;
        /// <summary>
        /// Token from the most recent login attempt, built from the credentials, the device id and
        /// a fixed suffix.
        /// </summary>
        string encryption_login;
        string currentDeviceId;
        #endregion

        /// <summary>
        /// Language code produced by Global.deviceLanguage and used as the key for every
        /// GetTranslationText lookup on this page.
        /// </summary>
        string language;

        /// <summary>
        /// The two parts of the download label text, for example "Synchronizing:" and "user",
        /// joined with a space.
        /// </summary>
        string textDownloadSync;
        string textDownloadObject;

        IServices _services = DependencyService.Get<IServices>();
        public Login(string deviceLang, string deviceId)
        {
            try
            {
                InitializeComponent();
                deviceLanguage = deviceLang;
                currentDeviceId = deviceId;
                // All three platforms get the same padding: 0 left, 20 top, 3 right and 3 bottom.
                this.Padding = Device.OnPlatform(new Thickness(0, 20, 3, 3),
                   new Thickness(0, 20, 3, 3),
                   new Thickness(0, 20, 3, 3));
                // Remember me starts on, so unless the user turns it off, a successful login calls
                // UpdateRemember.
                SwitchRemember.IsToggled = true;

                language = Global.deviceLanguage(deviceLanguage);
                // Each label follows the same pattern: an empty translation means the key has no
                // text for this language, so the English literal is used instead.
                using (var data = new DataAccess())
                {
                    var textUsername = data.GetTranslationText(language, "hobo.login.email");
                    if (textUsername == string.Empty)
                    {
                        labelUserName.Text = "Email";
                    }
                    else
                    {
                        labelUserName.Text = textUsername;
                    }
                    var textPassword = data.GetTranslationText(language, "hobo.login.password");
                    if (textPassword == string.Empty)
                    {
                        labelUserPass.Text = "Password";
                    }
                    else
                    {
                        labelUserPass.Text = textPassword;
                    }
                    var textLogin = data.GetTranslationText(language, "hobo.login.login");
                    if (textLogin == string.Empty)
                    {
                        buttonLogin.Text = "Login";
                    }
                    else
                    {
                        buttonLogin.Text = textLogin;
                    }
                    var textsignup = data.GetTranslationText(language, "hobo.login.signup");
                    if (textsignup == string.Empty)
                    {
                        buttonSignUp.Text = "Signup";
                    }
                    else
                    {
                        buttonSignUp.Text = textsignup;
                    }
                    var textRemember = data.GetTranslationText(language, "hobo.login.remember_me");
                    if (textRemember == string.Empty)
                    {
                        labelRemember.Text = "Remember me";
                    }
                    else
                    {
                        labelRemember.Text = textRemember;
                    }
                }
                // Handlers are attached only after the labels are set, so no click can run before
                // the language field has a value.
                buttonLogin.Clicked += ButtonLogin_Clicked;
                buttonSignUp.Clicked += ButtonSignUp_Clicked;
            }
            catch (Exception ex)
            {
                // Any failure during setup is caught here, so the page is still built and later
                // steps of the constructor are skipped.
                var exp = ex.Message;
            }
        }
        private async void ButtonLogin_Clicked(object sender, EventArgs e)
        {
            // Empty fields are caught before any network or database work, and focus moves to the
            // field that needs input.
            if (string.IsNullOrEmpty(entryUserName.Text))
            {
                await DisplayAlert("Error", "Enter Username", "Ok");
                entryUserName.Focus();
                return;
            }
            if (string.IsNullOrEmpty(entryUserPass.Text))
            {
                await DisplayAlert("Error", "Enter Password", "Ok");
                entryUserPass.Focus();
                return;
            }

            string result = String.Empty;
            User currentUser = null;
            // Global.server supplies the base address, so only the path and query are formatted
            // below.
            HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(Global.server);
            try
            {
                // Busy UI is shown and both buttons are disabled, so another tap cannot start a
                // second login while this one runs.
                indicator_true();
                // The four parts are joined with "%"; for user "u", pass "p" and device "d" the
                // input is "u%p%d%xamarin_app".
                encryption_login = Global.Encrypt(entryUserName.Text + "%" + entryUserPass.Text + "%" + currentDeviceId + "%" + "xamarin_app");

                string requestURI = string.Format("/apiv3/login_app?encryption_token={0}", encryption_login);
                var _Response = await httpClient.GetAsync(requestURI);

                // The body is read before the status check, because only a successful response's
                // body is later parsed as a user.
                result = _Response.Content.ReadAsStringAsync().Result;

                // Status names are compared as text, so only "OK" (200) continues; any other code,
                // such as "NotFound", shows the login error and returns.
                if (System.Net.HttpStatusCode.OK.ToString() != _Response.StatusCode.ToString())
                {
                    using (var data = new DataAccess())
                    {
                        var textError = data.GetTranslationText(language, "hobo.messages.login.error");
                        if (string.IsNullOrEmpty(textError))
                        {
                            textError = "Invalid user or password";
                        }
                        indicator_false();
                        await DisplayAlert("Error", textError, "Ok");
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception in the request block lands here and is treated as offline mode, so
                // access depends on the locally stored user.
                string exp = ex.Message;
                indicator_false();
                using (var data = new DataAccess())
                {
                    currentUser = data.FindUserByName(entryUserName.Text);
                    if (currentUser != null)
                    {
                        // The typed password is compared to the stored pass field; a match alone
                        // is not enough, because offline entry also requires permission_level 500
                        // or more.
                        if (entryUserPass.Text == currentUser.pass)
                        {
                            if (currentUser.permission_level >= 500)
                            {
                                if (SwitchRemember.IsToggled == true)
                                {
                                    data.UpdateRemember(currentUser);
                                }
                                indicator_false();
                                await Navigation.PushAsync(new MenuWeb(currentUser));
                                return;
                            }
                            else
                            {
                                await DisplayAlert("Error", "No puedes navegar sin conexión.", "Ok");
                                return;
                            }
                        }
                        else
                        {
                            var text = data.GetTranslationText(language, "app.invalid_pass");
                            if (text == string.Empty)
                            {
                                text = "Invalid pass";
                            }
                            await DisplayAlert("Error", text, "Ok");
                            return;
                        }
                    }
                    else
                    {
                        // No local user with this name means this account has never logged in on
                        // this device.
                        var noconnection = data.GetTranslationText(language, "app.connection");
                        if (noconnection == string.Empty)
                        {
                            noconnection = "The first time you must have Internet connection.";
                        }
                        await DisplayAlert("Error", noconnection, "Ok");
                        return;
                    }
                }
            }

            try
            {
                using (var data = new DataAccess())
                {
                    textDownloadSync = data.GetTranslationText(language, "app.wait");
                    if (textDownloadSync == string.Empty)
                    {
                        textDownloadSync = "Downloading information, this may take a few minutes";
                    }
                    labelDownload.Text = textDownloadSync;

                    // The server JSON is deserialized, and the license and token fields go through
                    // Global.Decrypt before being written to the local database.
                    User.RootObject rootObjectUser = JsonConvert.DeserializeObject<User.RootObject>(result);
                    rootObjectUser.user.api_license = Global.Decrypt(rootObjectUser.user.api_license);
                    rootObjectUser.user.token = Global.Decrypt(rootObjectUser.user.token);
                    data.GetFarmProfiles();
                    // GetUser by server id decides whether this is a first login on the device or
                    // a refresh of a known user.
                    currentUser = data.GetUser(rootObjectUser.user.id);
                    if (currentUser == null)
                    {
                        // A new user is inserted with synchronization_function set, then read back
                        // so currentUser is the stored row.
                        rootObjectUser.user.synchronization_function = true;
                        data.InsertUser(rootObjectUser.user);
                        currentUser = data.GetUser(rootObjectUser.user.id);
                        if (SwitchRemember.IsToggled == true)
                        {
                            data.UpdateRemember(currentUser);
                        }
                    }
                    else
                    {
                        // For a known user, the local idApp and synchronization_function override
                        // the server values, so the update keeps those local settings.
                        rootObjectUser.user.idApp = currentUser.idApp;
                        rootObjectUser.user.synchronization_function = currentUser.synchronization_function;
                        data.UpdateUser(rootObjectUser.user);
                        if (SwitchRemember.IsToggled == true)
                        {
                            data.UpdateRemember(rootObjectUser.user);
                        }
                        currentUser = rootObjectUser.user;
                    }
                }

                progressBarSync.IsVisible = true;
                // The progress bar steps through 0.2, 0.4, 0.5, 0.6, 0.7 and 0.8 as each stage
                // finishes; every ProgressTo call animates linearly over 250 ms.
                progressBarSync.Progress = 0.2;

                var connectionValbetraAsync = new ConnectionValbetraAsync();
                var synchronization = new Synchronization();
                using (var data = new DataAccess())
                {

                    // Translations are fetched for the user's own language code, which may differ
                    // from the device language used for labels.
                    var translationsDownload = await connectionValbetraAsync.GetTranslations(currentUser.language);
                    if (translationsDownload.Count > 0)
                    {
                        foreach (var translations in translationsDownload)
                        {
                            // If a translation with this hash_code already exists, only the column
                            // for the user's language is updated; otherwise the whole record is
                            // inserted.
                            if (data.GetTranslation(translations.translation.hash_code) != null)
                            {
                                object translationCultureValue = null;
                                // The property is found by reflection, ignoring case, so language
                                // "en_US" would match a property named "en_US". A missing property
                                // or a null value is stored as an empty string.
                                var propDest = translations.translation.GetType().GetRuntimeProperties().FirstOrDefault(p => String.Equals(p.Name, currentUser.language, StringComparison.OrdinalIgnoreCase));
                                if (propDest != null)
                                {
                                    translationCultureValue = propDest.GetValue(translations.translation);
                                }
                                if (translationCultureValue == null)
                                {
                                    translationCultureValue = string.Empty;
                                }
                                data.updateTranslationLanguage(currentUser.language, translationCultureValue.ToString(), translations.translation.hash_code);
                            }
                            else
                            {
                                data.InsertTranslation(translations.translation);
                            }
                        }
                    }
                    // The farm synchronization runs here for every user, before species and grants
                    // are downloaded.
                    await synchronization.Farmsynchronization(currentUser, string.Empty, 0, null);
                    await progressBarSync.ProgressTo(0.4, 250, Easing.Linear);

                    var speciesDownload = await connectionValbetraAsync.GetSpecies(currentUser);
                    if (speciesDownload.Count > 0)
                    {
                        data.insertManySpecies(speciesDownload);
                    }

                    await progressBarSync.ProgressTo(0.5, 250, Easing.Linear);

                    textDownloadSync = data.GetTranslationText(language, "app.synchronization");
                    if (textDownloadSync == string.Empty)
                    {
                        textDownloadSync = "Synchronizing:";
                    }
                    textDownloadObject = data.GetTranslationText(language, "users.menu_desc");
                    if (textDownloadObject == string.Empty)
                    {
                        textDownloadObject = "user";
                    }
                    labelDownload.Text = textDownloadSync + " " + textDownloadObject;
                    var userGrantDownload = await connectionValbetraAsync.GetUserGrants(currentUser);
                    if (userGrantDownload.Count > 0)
                    {
                        data.insertUserGrants(userGrantDownload);
                    }
                    await progressBarSync.ProgressTo(0.6, 250, Easing.Linear);

                    // Countries are downloaded only when the local table is empty, so later logins
                    // skip this request.
                    if (data.GetCountries().Count == 0)
                    {
                        var countryDownload = await connectionValbetraAsync.GetCountries();
                        if (countryDownload.Count > 0)
                        {
                            data.insertCountries(countryDownload);
                        }
                    }
                    await progressBarSync.ProgressTo(0.7, 250, Easing.Linear);

                    // The current user is set globally before the second farm synchronization,
                    // which runs only for permission_level 500 or more.
                    Global.setCurrentUser(currentUser);
                    if (currentUser.permission_level >= 500)
                    {
                        await synchronization.Farmsynchronization(currentUser, string.Empty, 0, null);
                        await progressBarSync.ProgressTo(0.8, 250, Easing.Linear);
                    }

                    progressBarSync.IsVisible = false;
                }
                // The busy UI is cleared before navigating, so the page is usable again if the
                // user comes back to it.
                indicator_false();
                await Navigation.PushAsync(new MenuWeb(currentUser));

            }
            catch (Exception ex)
            {
                // A failure at any download or sync stage shows the exception message and leaves
                // the user on this page. Data written before that point is not undone here.
                indicator_false();
                string exp = ex.Message;
                await DisplayAlert("Error", exp, "Ok");
            }
        }
        /// <summary>
        /// Signup needs countries, farm profiles and language codes in the local database, so each
        /// is seeded only when missing before SignUp opens.
        /// </summary>
        private async void ButtonSignUp_Clicked(object sender, EventArgs e)
        {
            using (var data = new DataAccess())
            {
                if (!data.ExistCountries())
                {
                    // The busy indicator is shown only when countries must be downloaded; the
                    // other seeding steps are local.
                    indicator_true();
                    try
                    {
                        string result = String.Empty;

                        HttpClient httpClient = new HttpClient();
                        httpClient.BaseAddress = new Uri(Global.server);

                        string requestURI = string.Format("/apiv2/countries?method=export");
                        var _Response = await httpClient.GetAsync(requestURI);

                        result = _Response.Content.ReadAsStringAsync().Result;


                        // Only a 200 response is parsed, as a list of country wrappers, and each
                        // inner country is inserted.
                        if (System.Net.HttpStatusCode.OK.ToString() == _Response.StatusCode.ToString())
                        {
                            var countries = JsonConvert.DeserializeObject<System.Collections.Generic.List<Country.RootObject>>(result);

                            foreach (var country in countries)
                            {
                                data.InsertCountry(country.country);
                            }
                        }
                        else
                        {
                            // On a non-OK status or an exception, the indicator is cleared and the
                            // handler returns without opening SignUp.
                            await DisplayAlert("Error", "Para registrarse debe tener conexión", "Ok");
                            indicator_false();
                            return;
                        }
                    }
                    catch(Exception ex) 
                    {
                        await DisplayAlert("Error", "Para registrarse debe tener conexión: " + ex, "Ok");
                        indicator_false();
                        return;
                    }

                }

                if (!data.ExistFarmProfiles())
                {
                    // The 21 farm profile codes are inserted once, each as a FarmProfile with only
                    // farm_profile set.
                    string[] farmProfiles = {"dairy_cattle_farm", "dairy_zebu_farm", "dairy_goat_farm", "dairy_buffalo_farm",
                    "dairy_sheep_farm", "dairy_camel_farm", "agriculture_farm",
                    "dual_purpose_cattle_farm", "dual_purpose_zebu_farm", "dual_purpose_goat_farm",
                    "beef_cattle_farm", "beef_zebu_farm", "beef_goat_farm", "beef_buffalo_farm",
                    "cattle_breeding_farm", "zebu_breeding_farm", "goat_breeding_farm", "llama_breeding_farm", "alpaca_breeding_farm", "camel_breeding_farm", "sheep_breeding_farm"};

                    foreach (string profile in farmProfiles)
                    {
                        FarmProfile farmProfile = new FarmProfile();
                        farmProfile.farm_profile = profile;
                        data.InsertFarmProfile(farmProfile);
                    }
                }

                if (!data.ExistLanguage())
                {
                    // The 20 language codes are inserted once when no language exists in the local
                    // database.
                    string[] languages = {"es_AR", "en_US", "fr_FR", "hu_HU", "pt_BR", "sw_SW", "tr_TR", "ar_AA", "as_IN", "bn_BN", "gu_IN", "hi_HI", 
                        "kn_IN", "ml_IN", "mr_IN", "or_IN", "pa_IN", "ta_IN", "te_IN", "ur_UR"};

                    foreach (string languageCode in languages)
                    {
                        // This local hides the language field inside the loop, so language here is
                        // the new Language object.
                        Language language = new Language();
                        language.code = languageCode;
                        data.InsertLanguage(language);
                    }
                }
                indicator_false();
                // SignUp receives the raw device language and device id that were passed to this
                // page.
                await Navigation.PushAsync(new SignUp(deviceLanguage, currentDeviceId));
            }
        }
        /// <summary>
        /// Shows the green activity indicator and the download area, and disables both buttons
        /// until indicator_false is called.
        /// </summary>
        public void indicator_true()
        {
            awaitActivityIndicator.IsRunning = true;
            awaitActivityIndicator.IsVisible = true;
            awaitActivityIndicator.Color = Color.FromHex("#84A225");
            buttonLogin.IsEnabled = false;
            buttonSignUp.IsEnabled = false;
            labelDownload.IsVisible = true;
            stackDownload.IsVisible = true;
        }
        /// <summary>
        /// Reverses indicator_true; it is called on every exit path of the login and signup
        /// handlers that had shown the indicator.
        /// </summary>
        public void indicator_false()
        {
            awaitActivityIndicator.IsRunning = false;
            awaitActivityIndicator.IsVisible = false;
            buttonLogin.IsEnabled = true;
            buttonSignUp.IsEnabled = true;
            labelDownload.IsVisible = false;
            stackDownload.IsVisible = false;
        }

        /// <summary>
        /// Resets the busy UI each time the page appears, including when the user returns to it
        /// from MenuWeb or SignUp.
        /// </summary>
        protected override void OnAppearing()
        {
            indicator_false();
        }
        /// <summary>
        /// Returns App.statusSynchronization; when that is false, App.runSynchronization is cleared
        /// first, so both flags are false after the call.
        /// </summary>
        public bool TickFunction()
        {
            if (App.statusSynchronization == false)
            {
                App.runSynchronization = false;
            }
            return App.statusSynchronization;
        }
    }
}
