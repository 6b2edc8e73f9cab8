// Test helpers: start the server stand-in in-process, start the app through the host's own
// registration on a fresh data folder, and act on its pages as a user would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Reflection;
using System.Threading;
using SyreLin.Host;
using ValbetraServer;
using Xamarin.Forms;

namespace SyreLin.Tests
{
    /// <summary>
    /// Base of the page tests. Each test instance gets its own data folder and alert log, while the
    /// server and the app's static flags are shared by every test in the process.
    /// </summary>
    public abstract class Driver : IDisposable
    {
        static ValbetraHost server;
        /// <summary>
        /// Started on first use and then reused by every test. Port 0 lets the OS pick a free port,
        /// so Url is the only way to reach it.
        /// </summary>
        protected static ValbetraHost Server => server ??= ValbetraHost.Start("http://127.0.0.1:0");

        /// <summary>
        /// A fresh folder per test instance, so no test reads rows stored by another. The "N"
        /// format gives 32 hex digits with no hyphens.
        /// </summary>
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "syrelin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every alert the app shows, in order. It is read and written under its own lock, because
        /// the answerer adds to it while the test thread polls it.
        /// </summary>
        protected readonly List<AlertRequest> Alerts = new List<AlertRequest>();
        /// <summary>
        /// Answers for the next alerts, used first in, first out. Once it is empty, alerts get
        /// their default answer.
        /// </summary>
        protected readonly Queue<string> Answers = new Queue<string>();
        protected App App;

        protected Driver()
        {
            // Must run before any App is made, so the host points at this test's server and
            // folder.
            SyreLin.Host.Program.Register(Server.Url, Data);
            // These flags are static, so a value left by an earlier test would carry over. Sync
            // waits for runSynchronization to be false.
            App.statusSynchronization = false;
            App.runSynchronization = false;
            // The connectivity state is static as well. It is reset before each test, because some
            // tests report a lost connection.
            Plugin.Connectivity.CrossConnectivity.Current.Report(null);
            Page.AlertAnswerer = alert =>
            {
                lock (Alerts) Alerts.Add(alert);
                // A queued answer wins. Otherwise a two-button alert is cancelled and a one-button
                // alert is accepted.
                return Answers.Count > 0 ? Answers.Dequeue() : alert.Cancel ?? alert.Accept;
            };
        }

        public void Dispose()
        {
            // Later alerts are not recorded into a finished test. The wait lets background
            // services end before the next test; a timeout is ignored.
            Page.AlertAnswerer = null;
            Services.Running.Wait(30000);
        }

        protected App Start()
        {
            Global.globalCurrentUser = null; // a new start is a new process on the phone
            App = new App("en", "test-device");
            return App;
        }

        /// <summary>
        /// Throws if MainPage is not a NavigationPage.
        /// </summary>
        protected NavigationPage Nav => (NavigationPage)App.MainPage;

        /// <summary>
        /// A modal page covers the navigation stack, so the last modal counts as the page on top.
        /// </summary>
        protected Page Top => Nav.Navigation.ModalStack.LastOrDefault() ?? Nav.CurrentPage;

        /// <summary>
        /// Reads a page's field by name. Base classes are searched one by one, because GetField
        /// does not return private fields declared in a base type.
        /// </summary>
        protected static T Field<T>(object page, string name)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return (T)field.GetValue(page);
            }
            throw new MissingFieldException(page.GetType().Name, name);
        }

        protected static void Until(Func<bool> condition, string what, int ms = 15000) => Until(condition, () => what, ms);

        /// <summary>
        /// Polls every 20 ms. The message is built only on timeout, so it can describe the state at
        /// that moment. The condition is tried once before the deadline is checked.
        /// </summary>
        protected static void Until(Func<bool> condition, Func<string> what, int ms)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("waited for " + what());
                Thread.Sleep(20);
            }
        }

        protected T WaitFor<T>(int ms = 15000) where T : Page
        {
            // The top page and the alerts seen so far go into the message, since an unexpected
            // alert often explains why a page never came.
            Until(() => Top is T, () => typeof(T).Name + " (top is " + Top?.GetType().Name + ", alerts: " + string.Join("; ", Alerts.Select(a => a.Message)) + ")", ms);
            return (T)Top;
        }

        protected AlertRequest WaitForAlert(string message)
        {
            // The matching is a substring test: "'two'" matches any message that quotes that
            // value.
            Until(() => { lock (Alerts) return Alerts.Any(a => a.Message != null && a.Message.Contains(message)); }, "alert " + message);
            // When several alerts match, the latest is returned.
            lock (Alerts) return Alerts.Last(a => a.Message != null && a.Message.Contains(message));
        }

        /// <summary>
        /// Buttons are found by field name, not by their text.
        /// </summary>
        protected static void Click(object page, string button) => Field<Button>(page, button).SendClicked();

        protected static void Type(object page, string entry, string text) => Field<Entry>(page, entry).Text = text;

        protected const string Password = "secret1";

        // An account made as the server's sign-up makes it; paid raises it to the paid tier in-process.
        protected static string NewAccount(bool paid)
        {
            // Unique on the shared server: "u", 10 hex digits, then "@farm.test".
            string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@farm.test";
            // Built by concatenation with no escaping, so email and password must hold no quote or
            // backslash.
            string body = "{\"user\":{\"email_address\":\"" + email + "\",\"password\":\"" + Password + "\",\"country_id\":1,\"farm_profile\":\"dairy_cattle_farm\"}}";
            using (var http = new HttpClient())
            {
                // Blocks until the reply arrives. A non-success status throws here, so a failed
                // sign-up fails the test at its cause.
                http.PostAsync(Server.Url + "/users/do_signup", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            }
            if (paid) Server.Store.SetPermissionLevel(email, 500);
            return email;
        }

        // First run, then Login with remember-me, as a user does: ends on MenuWeb.
        protected MenuWeb LoginAs(string email)
        {
            Start();
            Click(WaitFor<FirstTime>(), "button1");
            Click(WaitFor<SignUp>(), "buttonLogin");
            Enter(WaitFor<Login>(), email);
            // Logging in goes to the server, so it gets a longer wait than the 15 s default.
            return WaitFor<MenuWeb>(60000);
        }

        // A new start at Login, the remembered user forgotten as logging out does.
        protected Login StartAtLogin()
        {
            // Cleared before Start, so the app opens at Login instead of signing the remembered
            // user in.
            using (var data = new DataAccess()) data.ClearRemember();
            Start();
            return WaitFor<Login>();
        }

        protected static void Enter(Login login, string email)
        {
            Type(login, "entryUserName", email);
            Type(login, "entryUserPass", Password);
            Click(login, "buttonLogin");
        }

        protected User CurrentUser => Global.globalCurrentUser;

        protected MenuOffline OpenMenuOffline(MenuWeb web)
        {
            // Activate runs the toolbar item as a tap would.
            Field<MyToolBarOnline>(web, "myToolBar").itemOnline.Activate();
            return WaitFor<MenuOffline>();
        }

        // A paid user's farm, not yet synchronized: herd South (S1) first, then herd North (N1, N2),
        // stored through the DataAccess calls of HerdNew and AnimalNew; ends on MenuOffline.
        protected MenuOffline Farm()
        {
            var web = LoginAs(NewAccount(paid: true));
            var me = CurrentUser;
            using (var data = new DataAccess())
            {
                // The order matters: lists that keep insertion order show South before North.
                foreach (var (name, rps) in new[] { ("South", new[] { "S1" }), ("North", new[] { "N1", "N2" }) })
                {
                    var herd = new Herd { name = name, active_animals = true, owner_id = me.id, owner_idApp = me.idApp, User = me, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow };
                    // InsertHerd must fill in herd.idApp, which the animals below take as
                    // herd_idApp. herd_id stays 0 until a sync.
                    data.InsertHerd(herd);
                    foreach (var rp in rps)
                        data.InsertAnimal(new Animal { rp_number = rp, owner_id = me.id, owner_idApp = me.idApp, herd_idApp = herd.idApp, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
                }
            }
            return OpenMenuOffline(web);
        }

        // The sync item of MenuOffline's toolbar, waited for (the toolbar's timer clears runSynchronization when it ends).
        protected void Sync(MenuOffline menu)
        {
            // Waiting first means the wait after activating belongs to this sync.
            Until(() => !App.runSynchronization, "the last sync to end");
            Field<MyToolBarOffline>(menu, "myToolBar").itemSync.Activate();
            // Both the flag and the background services must be done before the store is read.
            Until(() => !App.runSynchronization && Services.Running.IsCompleted, "the sync", 60000);
            Thread.Sleep(2000); // the app stamps its sync logs 2 s ahead: a user's next edit comes after that
        }

        /// <summary>
        /// The labels' texts in tree order, joined by spaces. For example, a heat row reads "N2
        /// &lt;date&gt; restless".
        /// </summary>
        protected static string Row(Cell cell) => string.Join(" ", Descendants(cell).OfType<Label>().Select(l => l.Text));

        // Elements below a page or view, through Content, Children and the cells of lists.
        protected static IEnumerable<object> Descendants(object root)
        {
            var children = new List<object>();
            if (root is ContentPage page) children.Add(page.Content);
            if (root is ScrollView scroll) children.Add(scroll.Content);
            if (root is ContentView view) children.Add(view.Content);
            if (root is ViewCell cell) children.Add(cell.View);
            if (root is Layout<View> layout) children.AddRange(layout.Children);
            if (root is ListView list) children.AddRange(list.RealizedCells);
            foreach (var child in children.Where(c => c != null))
            {
                yield return child;
                foreach (var below in Descendants(child)) yield return below;
            }
        }

        // Taps the tile (a view with a tap gesture) that shows this text.
        protected static void Tap(object page, string text)
        {
            // Parents come before their children, so Last picks the innermost tappable view
            // holding the label. Prepend lets the tile itself be the label. Throws if no tile
            // matches.
            var tile = Descendants(page).OfType<View>().Last(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && Descendants(v).Prepend(v).OfType<Label>().Any(l => l.Text == text));
            tile.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tile);
        }

        // Clicks the button with this text in the row of a list whose item satisfies the condition.
        protected static void ClickInRow(ListView list, Func<object, bool> item, string text)
        {
            // Only realized cells are searched. Throws if no row or no button matches.
            var row = list.RealizedCells.First(c => item(c.BindingContext));
            Descendants(row).OfType<Button>().First(b => b.Text == text).SendClicked();
        }
    }
}
