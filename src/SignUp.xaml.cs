/*
 * Drives new-account creation. The constructor fills the labels with translated text and loads the
 * three pickers from the local database. A tap on the save button validates the form and posts the
 * same JSON body first to an authentication endpoint and then to a sign-up endpoint. It then logs
 * in with an encrypted token and stores the returned user. On a user's first login it downloads
 * farm, species and country data, may start background synchronization, and ends on the activation
 * page. indicator_true and indicator_false lock and unlock the form around this work, and
 * TickFunction keeps the sync timer alive.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using SQLite.Net;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;


#pragma warning disable CS0168 // La variable está declarada pero nunca se usa
#pragma warning disable CS0219 // La variable está asignada pero su valor nunca se usa

namespace SyreLin
{
    public partial class SignUp : ContentPage
    {
        /// <summary>
        /// Set only after a successful login, from the deserialized response; it is then passed to
        /// the synchronization calls and to the Activation page.
        /// </summary>
        User currentUser;
        string deviceLanguage;
        string currentDeviceId;
        string textDownloadSync;
        string textDownloadObject;
        string language;
        /// <summary>
        /// These three lists run in step with the pickers: item i of a picker matches entry i of
        /// its list. So a picker's SelectedIndex can be turned straight into a language code,
        /// country id or raw farm profile value for the request body.
        /// </summary>
        IList<string> listLanguages = new List<string>();
        IList<int> listCountries = new List<int>();
        IList<string> listFarmProfiles = new List<string>();

        /// <summary>
        /// Resolved once when the page is built; it is used only to start the background sync
        /// service for users who qualify.
        /// </summary>
        IServices _services = DependencyService.Get<IServices>();

        public SignUp(string deviceLang, string deviceId)
        {
            
            InitializeComponent();

            

            deviceLanguage = deviceLang;
            currentDeviceId = deviceId;
            // The resolved language is the key for every translation lookup on this page,
            // including the error messages in the save handler.
            language = Global.deviceLanguage(deviceLanguage);

            using (var data = new DataAccess())
            {

                //Translation
                textDownloadSync = data.GetTranslationText(language, "app.synchronization");
                // An empty result means the key has no translation, so the English default is
                // used; every label below follows the same pattern.
                if (textDownloadSync == String.Empty)
                {
                    textDownloadSync = "Synchronizing:";
                }

                var row_text1 = data.GetTranslationText(language, "hobo.signup.heading");
                if (row_text1 == string.Empty)
                {
                    labelTitle.Text = "Create your free account";
                }
                else
                {
                    labelTitle.Text = row_text1;
                }


                var row_text2 = data.GetTranslationText(language, "users.country");
                if (row_text2 == string.Empty)
                {
                    labelContry.Text = "Country of residence";
                }
                else
                {
                    labelContry.Text = row_text2;
                }

                var row_text3 = data.GetTranslationText(language, "users.farm_profile");
                if (row_text3 == string.Empty)
                {
                    labelFarm.Text = "Farm profile";
                }
                else
                {
                    labelFarm.Text = row_text3;
                }

                var row_text4 = data.GetTranslationText(language, "users.language");
                if (row_text4 == string.Empty)
                {
                    labelLanguage.Text = "Your preferred language";
                }
                else
                {
                    labelLanguage.Text = row_text4;
                }

                var row_text5 = data.GetTranslationText(language, "hobo.login.password");
                if (row_text5 == string.Empty)
                {
                    labelPassword.Text = "Password";
                }
                else
                {
                    labelPassword.Text = row_text5;
                }

                var row_text6 = data.GetTranslationText(language, "users.email_address");
                if (row_text6 == string.Empty)
                {
                    labelEmail.Text = "Email address";
                }
                else
                {
                    labelEmail.Text = row_text6;
                }

                var row_text7 = data.GetTranslationText(language, "users.actions.signup");
                if (row_text7 == string.Empty)
                {
                    buttonSave.Text = "Free sign up";
                }
                else
                {
                    buttonSave.Text = row_text7;
                }

                var row_text8 = data.GetTranslationText(language, "hobo.login.login");
                if (row_text8 == string.Empty)
                {
                    buttonLogin.Text = "Login";
                }
                else
                {
                    buttonLogin.Text = row_text8;
                }

                textDownloadObject = data.GetTranslationText(language, "app.wait");
                if (textDownloadObject == String.Empty)
                {
                    textDownloadObject = "Downloading information, this may take a few minutes";
                }


                // At first the label shows only the sync prefix; the save handler appends the
                // object name later, as in "Synchronizing: user".
                labelDownload.Text = textDownloadSync;

                //Load language list
                int picker_index = 0;//selected index
                // Example: the codes en, es and fr, with es untranslated, give picker items en and
                // fr; if the current language is fr, select_index is 1 there, so picker_index
                // becomes 1.
                int select_index = 0;//number of position
                foreach (var row in data.GetLanguages())
                {
                    var lang_name = data.GetTranslationText(language, "activerecord.attributes.user/languages." + row.code);
                    // A language with no translated name is left out of both the picker and
                    // listLanguages, which keeps the two in step.
                    if (lang_name != "")
                    {
                        listLanguages.Add(row.code);
                        pickerLanguage.Items.Add(lang_name);
                        if (row.code == language)
                        {
                            picker_index = select_index;
                        }
                        select_index++;
                    }
                }
                // If the current language is not among the listed ones, picker_index stays 0 and
                // the first listed language is preselected.
                pickerLanguage.SelectedIndex = picker_index;

                //Load Country List
                foreach (var row in data.GetCountries())
                {
                    pickerCountry.Items.Add(row.name.ToString());
                    listCountries.Add(row.id);
                }

                //Load Farm profile
                foreach (var row in data.GetFarmProfiles())
                {
                    listFarmProfiles.Add(row.farm_profile.ToString());
                    var farm_key = "activerecord.attributes.user/farm_profiles." + row.farm_profile.ToString();
                    var farm_str = data.GetTranslationText(language, farm_key);
                    // Farm profiles with no translation show their raw value, while
                    // listFarmProfiles always keeps the raw value that is sent to the server.
                    if (farm_str == "")
                    {
                        farm_str = row.farm_profile;
                    }
                    pickerFarmProfile.Items.Add(farm_str);
                }
            }

            // Handlers are attached only after the pickers are filled, so a tap can always index
            // into the parallel lists.
            buttonSave.Clicked += ButtonSave_Clicked;
            buttonLogin.Clicked += ButtonLogin_Clicked;
        }

        async void ButtonLogin_Clicked(object sender, EventArgs e)
        {
            // Passes on the same device language and id this page received, so the login page
            // translates the same way.
            await Navigation.PushAsync(new Login(deviceLanguage, currentDeviceId));
        }

        async void ButtonSave_Clicked(object sender, EventArgs e)
        {


            //Validations
            if (String.IsNullOrEmpty(entryEmail.Text))
            {
                // The checks stop at the first failure, show an alert and move focus to that
                // field; only the password message is translated.
                await DisplayAlert("Error", "Email is empty", "Ok");
                entryEmail.Focus();

                return;
            }

            if (String.IsNullOrEmpty(entryPassword.Text))
            {

                using (var data = new DataAccess())
                {
                    var msge1 = data.GetTranslationText(language, "app.invalid_pass");
                    if (msge1 == string.Empty)
                    {
                        msge1 = "Invalid pass";
                    }

                    await DisplayAlert("Error", msge1, "Ok");
                }
                entryPassword.Focus();

                return;
            }

            // A SelectedIndex of -1 means nothing is picked; these checks guard the list lookups
            // used to build the request body.
            if (pickerLanguage.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Language is empty", "Ok");
                pickerLanguage.Focus();

                return;
            }

            if (pickerCountry.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Country is empty", "Ok");
                pickerCountry.Focus();

                return;
            }

            if (pickerFarmProfile.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Farm profile is empty", "Ok");
                pickerFarmProfile.Focus();

                return;
            }

            // Disables every input and the save button so the values cannot change while requests
            // are running; the login button stays enabled.
            indicator_true();


            //POST
            JObject json_object = new JObject
            {   {"user", new JObject (){
                    {"email_address", entryEmail.Text},
                    {"password", entryPassword.Text},
                    {"country_id", listCountries[pickerCountry.SelectedIndex] },
                    {"language", listLanguages[pickerLanguage.SelectedIndex] },
                    {"farm_profile", listFarmProfiles[pickerFarmProfile.SelectedIndex] }
                }
              }
            };

            //consulta a la base de datos
            progressBarSync.IsVisible = true;
            // The request body nests email, password, country id, language code and raw farm
            // profile under a "user" key.
            progressBarSync.Progress = 0.2;
            indicator_true();
            try
            {
                
                using (var data = new DataAccess())
                {
                    // Replaces the wait text with the translated users.menu_desc label, or "user"
                    // when it has none.
                    textDownloadObject = data.GetTranslationText(language, "users.menu_desc");
                }
                if (textDownloadObject == String.Empty)
                {
                    textDownloadObject = "user";
                }

                labelDownload.Text = textDownloadSync + " " + textDownloadObject;

                #region ES necesario para hacer POST pero con HTTP CLIENT
                // The endpoint paths below are relative and resolve against Global.server.
                var client = new HttpClient();
                client.BaseAddress = new Uri(Global.server);

                String uri = String.Format("/apiv2/authentication_user");

                var response = await client.PostAsync(uri, new StringContent(JsonConvert.SerializeObject(json_object).ToString(), Encoding.UTF8, "application/json"));
                String jsonResult = await response.Content.ReadAsStringAsync();

                // A 200 from the authentication endpoint is taken to mean the email is already
                // registered, and a 400 to mean a bad email format. Any other status goes on to
                // the sign-up request.
                if ((HttpStatusCode)200 == response.StatusCode)
                {

                    indicator_false();
                    progressBarSync.IsVisible = false;
                    labelDownload.IsVisible = false;
                    await DisplayAlert("Alert", "email already exist", "Ok");
                    entryEmail.Focus();

                    return;
                }

                if ((HttpStatusCode)400 == response.StatusCode)
                {

                    indicator_false();
                    progressBarSync.IsVisible = false;
                    labelDownload.IsVisible = false;
                    await DisplayAlert("Error", "Invalid mail format", "Ok");
                    entryEmail.Focus();

                    return;
                }

                String uri2 = String.Format("/users/do_signup");

                // Reuses the same serialized body. Only a 200 goes on to the login; any other
                // status ends in the generic error branch further down.
                var response2 = await client.PostAsync(uri2, new StringContent(JsonConvert.SerializeObject(json_object).ToString(), Encoding.UTF8, "application/json"));
               
                if ((HttpStatusCode)200 == response2.StatusCode)
                {
                    String device_id = DependencyService.Get<IDevice>().GetIdentifier();
                    var encryption_token = Global.Encrypt(entryEmail.Text + "%" + entryPassword.Text + "%" + device_id + "%" + "xamarin_app");


                    String uri3 = String.Format("/apiv3/login_app?encryption_token={0}", encryption_token);


                    var response3 = await client.GetAsync(uri3);

                    if ((HttpStatusCode)200 == response3.StatusCode)
                    {
                        var jsonResult3 = response3.Content.ReadAsStringAsync().Result;

                        var login = JsonConvert.DeserializeObject<User.RootObject>(jsonResult3);

                        //User temp
                        using (var data = new DataAccess())
                        {
                            // The token arrives encrypted and is decrypted before InsertUser, so
                            // both the local row and currentUser hold the decrypted value.
                            var token = Global.Decrypt(login.user.token);
                            login.user.token = token;
                            data.InsertUser(login.user);
                        }
                        currentUser = login.user;

                        ConnectionValbetraAsync conection = new ConnectionValbetraAsync();
                        Synchronization synchro = new Synchronization();

                        using (var data = new DataAccess())
                        {
                            // If a successful FirstLogin log already exists for this user, the
                            // whole initial download is skipped and control goes straight to the
                            // Activation page.
                            var log_first_login = data.LastApiLog("FirstLogin", "FirstLogin", true, currentUser.id, "");
                            if (log_first_login == null)
                            {

                                //Get Farm info
                                await progressBarSync.ProgressTo(0.3, 250, Easing.Linear);
                                // The farm is stored only when the response contains one; species
                                // are inserted only when the list is not empty.
                                Farm.RootObject farm_root = await conection.GetFarm(currentUser);
                                if (farm_root.farm != null)
                                {
                                    data.InsertFarm(farm_root.farm);
                                }

                                await progressBarSync.ProgressTo(0.4, 250, Easing.Linear);
                                List<Species.RootObject> species_list = await conection.GetSpecies(currentUser);
                                if (species_list.Count > 0)
                                {
                                    data.insertManySpecies(species_list);
                                }

                                await progressBarSync.ProgressTo(0.5, 250, Easing.Linear);
                                // Countries are fetched from the server only when the local table
                                // is empty.
                                if (data.GetCountries().Count == 0)
                                {
                                    List<Country.RootObject> countries = await conection.GetCountries();
                                    if (countries.Count > 0)
                                    {
                                        data.insertCountries(countries);
                                    }
                                }

                                // The global user is set before synchronization, so later code
                                // that reads Global sees this account.
                                Global.setCurrentUser(currentUser);

                                // Only users with a permission_level of 500 or more get a full
                                // farm synchronization and the background service.
                                if (currentUser.permission_level >= 500)
                                {
                                    await progressBarSync.ProgressTo(0.7, 250, Easing.Linear);
                                    await synchro.Farmsynchronization(currentUser, String.Empty, 0, null);



                                    await progressBarSync.ProgressTo(0.5, 250, Easing.Linear);
                                    //iniciar servicio de sincronizacion
                                    if (App.runSynchronization == false)
                                    {
                                        App.runSynchronization = true;
                                        App.statusSynchronization = true;

                                        Device.StartTimer(TimeSpan.FromSeconds(1), TickFunction);

                                        _services.serviceSync(currentUser);
                                    }
                                }

                                progressBarSync.IsVisible = false;
                                // The FirstLogin log is written only after the downloads finish.
                                // If one of them throws, no log exists and the next login tries
                                // the download again.
                                var api_log = new ApiLog();
                                api_log.ProcessName = "FirstLogin";
                                api_log.ProcessType = "FirstLogin";
                                api_log.Result = true;
                                api_log.user_id = currentUser.id;
                                api_log.object_id = "";
                                data.InsertApiLog(api_log);

                            }
                            progressBarSync.IsVisible = false;



                        }
                    }
                    else
                    {
                        indicator_false();
                        progressBarSync.IsVisible = false;
                        labelDownload.IsVisible = false;
                        await DisplayAlert("Error", "Error en SignUp", "Ok");
                        return;
                    }
                }
                else
                {
                    indicator_false();
                    progressBarSync.IsVisible = false;
                    labelDownload.IsVisible = false;
                    await DisplayAlert("Error", "Error en SignUp", "Ok");
                    return;
                }
                #endregion

                    

                    //Verificador de Cuenta
                    indicator_false();
                    // Reached after any successful login, whether or not this was the first one.
                    await Navigation.PushAsync(new Activation(currentUser));
              
            }
            catch (Exception ex)
            {

                // Any failure inside the try block, whether network, parsing or database, unlocks
                // the form and shows the same connection message.
                var error = ex.Message;
         

                indicator_false();
                progressBarSync.IsVisible = false;
                labelDownload.IsVisible = false;
                using (var data = new DataAccess())
                {
                    var msge1 = data.GetTranslationText(language, "app.connection");
                    if (msge1 == string.Empty)
                    {
                        msge1 = "The first time you must have Internet connection.";
                    }

                    await DisplayAlert("Error", msge1, "Ok");
                }
                return;

            }
        }

        public void indicator_true()
        {
            awaitActivityIndicator.IsRunning = true;
            awaitActivityIndicator.IsVisible = true;
            awaitActivityIndicator.Color = Color.FromHex("#84A225");

            entryEmail.IsEnabled = false;
            entryPassword.IsEnabled = false;

            pickerCountry.IsEnabled = false;
            pickerFarmProfile.IsEnabled = false;
            pickerLanguage.IsEnabled = false;
            buttonSave.IsEnabled = false;
            labelDownload.IsVisible = true;

        }
        /// <summary>
        /// Undoes indicator_true and also hides the progress label.
        /// </summary>
        public void indicator_false()
        {
            awaitActivityIndicator.IsRunning = false;
            awaitActivityIndicator.IsVisible = false;

            entryEmail.IsEnabled = true;
            entryPassword.IsEnabled = true;

            pickerCountry.IsEnabled = true;
            pickerFarmProfile.IsEnabled = true;
            pickerLanguage.IsEnabled = true;
            buttonSave.IsEnabled = true;
            labelDownload.IsVisible = false;

        }

        protected override void OnAppearing()
        {
            // Resets the form each time the page shows, so it is usable again after returning from
            // another page.
            indicator_false();
           
        }

        /// <summary>
        /// Device.StartTimer repeats while this returns true. Once statusSynchronization turns
        /// false, the timer stops and runSynchronization is cleared, so a later sign-up can start
        /// the service again.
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
