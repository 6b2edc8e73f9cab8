/*
 * Account tests drive the app through its pages as a user would: each one starts it, clicks or
 * types into named controls, waits for the next page or an alert, and then checks what the local
 * DataAccess database and the server hold. Global.server picks the server for each step.
 * Server.Url is the working one, Unreachable is a loopback port meant to have no listener, and
 * Answering builds a small HttpListener that returns fixed replies to reach the error paths.
 * FirstRun, LoginAs, OpenMenuOffline and OpenUserShow bring a test to its starting page. Answers
 * queues the replies to confirmation prompts, and CloseApplication.Closed is awaited where the app
 * should shut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Plugin.Connectivity;
using SyreLin.Host;
using Xamarin.Forms;
using Xunit;

namespace SyreLin.Tests
{
    public class AccountTests : Driver
    {
        /// <summary>
        /// Loopback port 9, where no test starts a listener, so every request fails as with a lost
        /// connection. The address also shows up in the app's error text, which the erase test
        /// waits for.
        /// </summary>
        const string Unreachable = "http://127.0.0.1:9";

        /// <summary>
        /// Needs a server that answers, since that first button downloads texts and countries
        /// before SignUp opens (see the first test).
        /// </summary>
        SignUp FirstRun()
        {
            Start();
            Click(WaitFor<FirstTime>(), "button1");
            return WaitFor<SignUp>();
        }

        static HttpResponseMessage Get(string url)
        {
            // GetAsync buffers the whole body before it completes, so Text can still read the
            // content after the client is disposed.
            using (var http = new HttpClient()) return http.GetAsync(url).Result;
        }

        static string Text(string url) => Get(url).Content.ReadAsStringAsync().Result;

        // A server on loopback that answers these paths with a status and a body, any other with 404.
        static string Answering(params (string path, int status, string body)[] answers)
        {
            // Binding to port 0 lets the system pick a free port. Stopping the listener again
            // frees that port for the HttpListener prefix.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // The serving loop runs in the background for the rest of the test run and answers
            // each request in turn.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    // With no matching path, FirstOrDefault gives the default tuple, whose path is
                    // null. That case becomes a 404 with an empty body. When two answers share a
                    // path, the first one wins.
                    var answer = answers.FirstOrDefault(a => a.path == context.Request.Url.AbsolutePath);
                    context.Response.StatusCode = answer.path == null ? 404 : answer.status;
                    context.Response.Close(Encoding.UTF8.GetBytes(answer.body ?? string.Empty), false);
                }
            });
            return url;
        }

        /// <summary>
        /// The URL that MenuWeb's webViewFront was loaded with; the cast fails if the source is not
        /// a URL source.
        /// </summary>
        static string FrontPage(MenuWeb web) => ((UrlWebViewSource)Field<WebView>(web, "webViewFront").Source).Url;

        /// <summary>
        /// Logs in, opens MenuOffline from MenuWeb and presses its profile button.
        /// </summary>
        UserShow OpenUserShow(string email)
        {
            var menu = OpenMenuOffline(LoginAs(email));
            Click(menu, "buttonProfile");
            return WaitFor<UserShow>();
        }

        [Fact]
        public void FirstRunDownloadsTextsAndCountriesAndOpensSignUpAfterARetryWhenTheServerWasUnreachable()
        {
            // The first try must fail. The button only comes back enabled after the
            // lost-connection alert, and the retry then goes to the working server.
            Global.server = Unreachable;
            Start();
            var first = WaitFor<FirstTime>();
            Click(first, "button1");
            WaitForAlert("Se perdió la conexión");
            Until(() => Field<Button>(first, "button1").IsEnabled, "the button to try again");

            Global.server = Server.Url;
            Click(first, "button1");
            // The counts of 21 farm profiles and 20 languages are the test server's data, stored
            // locally by the successful retry.
            Assert.Contains("Dairy sheep farm", Field<Picker>(WaitFor<SignUp>(), "pickerFarmProfile").Items);
            using (var data = new DataAccess())
            {
                Assert.Equal("Invalid user or password", data.GetTranslationText("en_US", "hobo.messages.login.error"));
                Assert.NotEmpty(data.GetCountries());
                Assert.Equal(21, data.GetFarmProfiles().Count);
                Assert.Equal(20, data.GetLanguages().Count);
            }
        }

        [Fact]
        public void SignUpCreatesTheAccountBringsItsFarmAndSpeciesAndWalksTheTourToMenuWeb()
        {
            var signUp = FirstRun();
            // The first 8 hex digits of a new GUID give a fresh address on each run, so the save
            // does not hit the taken-email check.
            string email = "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@farm.test";
            Type(signUp, "entryEmail", email);
            Type(signUp, "entryPassword", Password);
            Field<Picker>(signUp, "pickerCountry").SelectedIndex = 0;
            Field<Picker>(signUp, "pickerFarmProfile").SelectedIndex = 0;
            var languages = Field<Picker>(signUp, "pickerLanguage");
            // Choosing Español is what makes the stored language es_AR, checked below.
            languages.SelectedIndex = languages.Items.IndexOf("Español");
            Click(signUp, "buttonSave");

            Click(WaitFor<Activation>(), "buttonNext");
            Click(WaitFor<Activation1>(), "buttonNext");
            Click(WaitFor<Activation2>(), "buttonNext");
            Assert.Equal(email, Field<User>(WaitFor<MenuWeb>(), "currentUser").email_address);
            using (var data = new DataAccess())
            {
                var user = data.FindUserByName(email);
                Assert.Equal("es_AR", user.language);
                Assert.Single(data.GetFarmsUpdatedValbetra(user.id, DateTime.MinValue));
                Assert.NotEmpty(data.GetAllSpecies(user.id));
            }
        }

        [Fact]
        public void SignUpPreselectsTheDeviceLanguageAndRefusesEmptyFieldsAndATakenEmail()
        {
            // A language without a name is left out of the picker: the device's own stays preselected.
            Click(FirstRun(), "buttonLogin");
            using (var data = new DataAccess()) data.updateTranslationLanguage("en_US", "", "activerecord.attributes.user/languages.es_AR");
            Click(WaitFor<Login>(), "buttonSignUp");
            var signUp = WaitFor<SignUp>();
            var language = Field<Picker>(signUp, "pickerLanguage");
            Assert.Equal("English", language.Items[language.SelectedIndex]);

            // The checks run in a fixed order: email, password, country, farm profile, then
            // whether the email is taken. Each alert appears only once the fields before it are
            // filled, so this sequence fills them one at a time.
            Click(signUp, "buttonSave");
            WaitForAlert("Email is empty");
            // NewAccount(false) gives an address that already exists, so the last check fails with
            // "email already exist" and the page stays on top.
            Type(signUp, "entryEmail", NewAccount(false));
            Click(signUp, "buttonSave");
            WaitForAlert("Invalid pass");
            Type(signUp, "entryPassword", Password);
            Click(signUp, "buttonSave");
            WaitForAlert("Country is empty");
            Field<Picker>(signUp, "pickerCountry").SelectedIndex = 0;
            Click(signUp, "buttonSave");
            WaitForAlert("Farm profile is empty");
            Field<Picker>(signUp, "pickerFarmProfile").SelectedIndex = 0;
            Click(signUp, "buttonSave");
            WaitForAlert("email already exist");
            Assert.Same(signUp, Top);

            // The account is made but its login fails: an error, and the page stays.
            Global.server = Answering(("/apiv2/authentication_user", 404, ""), ("/users/do_signup", 200, ""), ("/apiv3/login_app", 503, ""));
            Click(signUp, "buttonSave");
            WaitForAlert("Error en SignUp");
            Assert.Same(signUp, Top);
        }

        [Fact]
        public void LoginWithRememberMeBringsTheAccountsDataAndTheNextStartOpensMenuWeb()
        {
            // LoginAs is expected to tick remember-me, which the next Start relies on to skip
            // Login and open MenuWeb directly.
            string email = NewAccount(false);
            LoginAs(email);
            using (var data = new DataAccess())
            {
                var user = data.FindUserByName(email);
                Assert.True(user.remember_me);
                Assert.Single(data.GetFarmsUpdatedValbetra(user.id, DateTime.MinValue));
                Assert.NotEmpty(data.GetAllSpecies(user.id));
                Assert.True(data.GetUserGrantByFeature(user.id, user.id, "Herd").write_permission);
            }

            Start();
            Assert.Equal(email, Field<User>(WaitFor<MenuWeb>(), "currentUser").email_address);
        }

        [Fact]
        public void LoginRefusesEmptyFieldsAndAWrongPasswordWithItsStoredText()
        {
            Click(FirstRun(), "buttonLogin");
            var login = WaitFor<Login>();
            Click(login, "buttonLogin");
            WaitForAlert("Enter Username");
            Type(login, "entryUserName", NewAccount(false));
            Click(login, "buttonLogin");
            WaitForAlert("Enter Password");

            // Changing the stored en_US text for the login error changes the alert, which shows
            // the alert reads the local translation table rather than the server's message.
            using (var data = new DataAccess()) data.updateTranslationLanguage("en_US", "Wrong e-mail or password", "hobo.messages.login.error");
            Type(login, "entryUserPass", "wrong");
            Click(login, "buttonLogin");
            WaitForAlert("Wrong e-mail or password");
            Assert.Same(login, Top);

            // A reply that is no user (a proxy's page) shows an error and leaves Login usable.
            Global.server = Answering(("/apiv3/login_app", 200, "<html>Maintenance</html>"));
            Type(login, "entryUserPass", Password);
            Click(login, "buttonLogin");
            WaitForAlert("Unexpected character");
            Assert.True(Field<Button>(login, "buttonLogin").IsEnabled);
        }

        [Fact]
        public void WithoutTheServerAStoredPaidUserLogsInOfflineAndAnUnpaidOneIsRefused()
        {
            string unpaid = NewAccount(false), paid = NewAccount(true);
            // Both accounts log in once online first, so each is stored on the device before the
            // server is cut off.
            LoginAs(unpaid);
            Enter(StartAtLogin(), paid);
            WaitFor<MenuWeb>(60000);

            Global.server = Unreachable;
            var login = StartAtLogin();
            Enter(login, unpaid);
            WaitForAlert("No puedes navegar sin conexión.");
            Enter(login, paid);
            // The offline login must reuse the existing navigation: exactly one MenuWeb may sit on
            // the stack.
            Assert.Equal(paid, Field<User>(WaitFor<MenuWeb>(), "currentUser").email_address);
            Assert.Single(Nav.Navigation.NavigationStack.OfType<MenuWeb>());
        }

        [Fact]
        public void MenuWebShowsTheUsersFrontPageAndSendsTheUnpaidTierToTheUpgradePage()
        {
            string email = NewAccount(false);
            var web = LoginAs(email);
            // The page behind the front URL greets the logged-in address, so this checks that the
            // URL belongs to this user.
            Assert.Contains("Welcome, " + email, Text(FrontPage(web)));

            var bar = Field<MyToolBarOnline>(web, "myToolBar");
            // For an unpaid account both the online item and the sync item open VersionsWeb
            // instead of acting. runSynchronization staying false shows that no sync started.
            bar.itemOnline.Activate();
            WaitFor<VersionsWeb>();
            Nav.PopAsync();
            bar.itemSync.Activate();
            WaitFor<VersionsWeb>();
            Assert.False(App.runSynchronization);
        }

        [Fact]
        public void ForThePaidTierMenuWebsToolbarOpensMenuOfflineAndSynchronizes()
        {
            var web = LoginAs(NewAccount(true));
            OpenMenuOffline(web);
            Nav.PopAsync();

            Field<MyToolBarOnline>(web, "myToolBar").itemSync.Activate();
            // The sync runs in the background. Until polls the API log for a finished "sync" entry
            // of the General kind for this user's idApp.
            Until(() => { using (var data = new DataAccess()) return data.LastApiLog("sync", "General", true, CurrentUser.idApp, string.Empty) != null; }, "the sync's end");
        }

        [Fact]
        public void ALostConnectionOpensCheckConnectionWhichReturnsToMenuWebOnceItIsBack()
        {
            var web = LoginAs(NewAccount(false));
            // Report(false) stands for the device losing its connection, which replaces the
            // current page with CheckConnection.
            CrossConnectivity.Current.Report(false);
            var check = WaitFor<CheckConnection>();
            Click(check, "buttonCheck");
            WaitForAlert("No hay conexión");

            CrossConnectivity.Current.Report(true);
            Click(check, "buttonCheck");
            // Assert.Same shows that the earlier MenuWeb instance returns instead of a new one.
            Assert.Same(web, WaitFor<MenuWeb>());
        }

        [Fact]
        public void MenuOfflineShowsTheTilesOfTheUsersOwnGrantsEachOpeningItsPage()
        {
            string email = NewAccount(true);
            // Adds a Heat grant on the user's own account with its three flags false. Below, no
            // "heats" tile appears for it, while the user's own grants each give a tile.
            Server.Store.Share(email, email, "Heat", false, false, false);
            var web = LoginAs(email);
            var menu = OpenMenuOffline(web);

            var tiles = new Dictionary<string, Type>
            {
                { "0 animals", typeof(AnimalIndex) }, { "herds", typeof(HerdIndex) }, { "milkings", typeof(AnimalControlIndex) },
                { "breedings", typeof(BreedingIndex) }, { "genetics", typeof(GeneticResourceIndex) },
                { "precipitations", typeof(PrecipitationIndex) }, { "weighings", typeof(WeightIndex) },
                { "health events", typeof(AnimalEventIndex) }, { "notas", typeof(NoteIndex) }, { "my permissions", typeof(UserGrantIndex) },
            };
            // Each tile must open exactly its page type. Popping after each one returns to the
            // menu before the next tap.
            foreach (var tile in tiles)
            {
                Tap(menu, tile.Key);
                Until(() => Top.GetType() == tile.Value, tile.Key + " opens " + tile.Value.Name);
                Nav.PopAsync();
            }
            Assert.DoesNotContain(Descendants(menu).OfType<Label>(), label => label.Text == "heats");
            // Reads the Grid.Row of the grid child containing the label with that text. It fails
            // if no child has the label, or if more than one does.
            int RowOf(string text) => (int)Field<Grid>(menu, "gridMain").Children.Single(v => Descendants(v).OfType<Label>().Any(l => l.Text == text)).GetValue(Grid.RowProperty);
            Assert.NotEqual(RowOf("precipitations"), RowOf("health events"));

            Field<MyToolBarOffline>(menu, "myToolBar").itemOffline.Activate();
            Assert.Same(web, WaitFor<MenuWeb>());
        }

        [Fact]
        public void UserShowShowsTheProfileAndSavesItsEdits()
        {
            string email = NewAccount(true);
            var show = OpenUserShow(email);
            Assert.Equal(email, Field<Label>(show, "labelEmailValue").Text);
            Assert.Equal("English", Field<Label>(show, "labelLanguageValue").Text);
            Assert.Equal("Dairy cattle farm", Field<Label>(show, "labelFarmProfileValue").Text);
            // Pushing and popping a page makes UserShow appear again. After that its language
            // picker is expected to hold all 20 languages.
            Nav.PushAsync(new ContentPage());
            Nav.PopAsync();
            Assert.Equal(20, Field<Picker>(show, "pickerLanguage").Items.Count);

            Click(show, "buttonEdit");
            Type(show, "entryName", "Ana Farmer");
            // Index 2 of the farm profiles is expected to be "Dairy goat farm", stored as
            // farm_profile_id 3. Index 0 of the languages is Español, stored as es_AR, as the
            // assertions below trace.
            Field<Picker>(show, "pickerFarmProfile").SelectedIndex = 2;
            // Clearing the language first checks the "Language empty" refusal before the valid
            // save.
            Field<Picker>(show, "pickerLanguage").SelectedIndex = -1;
            Click(show, "buttonSave");
            WaitForAlert("Language empty");
            Field<Picker>(show, "pickerLanguage").SelectedIndex = 0;
            Click(show, "buttonSave");
            Until(() => Field<Label>(show, "labelNameValue").Text == "Ana Farmer", "the saved name shown");
            Assert.Equal(("Español", "Dairy goat farm"), (Field<Label>(show, "labelLanguageValue").Text, Field<Label>(show, "labelFarmProfileValue").Text));
            using (var data = new DataAccess())
            {
                var user = data.FindUserByName(email);
                Assert.Equal(("Ana Farmer", "es_AR", 3), (user.full_name, user.language, user.farm_profile_id));
            }
        }

        [Fact]
        public async Task EraseAllMyDataEmptiesTheAccountOnTheServerAndHere()
        {
            string email = NewAccount(true);
            var show = OpenUserShow(email);
            var user = CurrentUser;
            using (var data = new DataAccess())
            {
                data.InsertHerd(new Herd { name = "North", owner_id = user.id, owner_idApp = user.idApp, active_animals = true, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            }
            // Syncing the herds puts the local herd on the server, which the front page then
            // reports as "Herds: 1".
            await new Synchronization().herdsSynchronization(user, string.Empty, 0, null);
            string front = Global.server + "/apiv3/web_view_front?encryption_token=" + Global.Encrypt(user.token);
            Assert.Contains("Herds: 1", Text(front));

            // With the server unreachable the erase fails with an alert naming the address, and
            // nothing is removed. The second attempt, against the working server, empties both
            // sides.
            Global.server = Unreachable;
            Answers.Enqueue("Yes");
            Click(show, "buttonDelete");
            WaitForAlert("127.0.0.1:9");
            Global.server = Server.Url;
            Answers.Enqueue("Yes");
            Click(show, "buttonDelete");
            Until(() => { using (var data = new DataAccess()) return data.GetHerds(user.id).Count == 0; }, "the local herds gone");
            Assert.Contains("Herds: 0", Text(front));
        }

        [Fact]
        public void DeletingTheAppsDataRemovesTheLocalAccountAndClosesTheApp()
        {
            // Resetting first makes sure the wait below only sees this test's close, not one left
            // over from an earlier test.
            CloseApplication.Closed.Reset();
            string email = NewAccount(true);
            var show = OpenUserShow(email);
            Answers.Enqueue("Yes");
            Click(show, "buttonDeleteApp");
            Assert.True(CloseApplication.Closed.Wait(15000), "the app closes");
            // The local user row is gone after the app's data is deleted, unlike logout, which
            // keeps the row.
            using (var data = new DataAccess()) Assert.Null(data.FindUserByName(email));
        }

        [Fact]
        public void LogOutEndsTheSessionForgetsTheUserAndClosesTheApp()
        {
            CloseApplication.Closed.Reset();
            string email = NewAccount(true);
            var web = LoginAs(email);
            string front = FrontPage(web);
            var menu = OpenMenuOffline(web);
            Answers.Enqueue("Yes");
            Tap(menu, "logout");
            Assert.True(CloseApplication.Closed.Wait(15000), "the app closes");

            // The logout alert is checked after the close signal, so the wait does not depend on
            // the alert appearing first.
            WaitForAlert("You have logged out.");
            // The front URL captured while logged in now gives 401, so the server ended the
            // session's token.
            Assert.Equal(HttpStatusCode.Unauthorized, Get(front).StatusCode);
            using (var data = new DataAccess())
            {
                var user = data.FindUserByName(email);
                // The user row stays with an empty token and remember_me off, which is why the
                // next Start opens Login instead of MenuWeb.
                Assert.Equal((string.Empty, false), (user.token, user.remember_me));
            }
            Start();
            WaitFor<Login>();
        }
    }
}
