// Test helpers: start the server stand-in in-process, start the app through the host's own
// registration on a fresh data folder, and act on its pages as a user would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SyreLin.Host;
using ValbetraServer;
using Xamarin.Forms;

namespace SyreLin.Tests
{
    public abstract class Driver : IDisposable
    {
        static ValbetraHost server;
        protected static ValbetraHost Server => server ??= ValbetraHost.Start("http://127.0.0.1:0");

        protected readonly string Data = Path.Combine(Path.GetTempPath(), "syrelin-" + Guid.NewGuid().ToString("N"));
        protected readonly List<AlertRequest> Alerts = new List<AlertRequest>();
        protected readonly Queue<string> Answers = new Queue<string>();
        protected App App;

        protected Driver()
        {
            SyreLin.Host.Program.Register(Server.Url, Data);
            App.statusSynchonization = false;
            App.runSynchronization = false;
            Plugin.Connectivity.CrossConnectivity.Current.Report(null);
            Page.AlertAnswerer = alert =>
            {
                lock (Alerts) Alerts.Add(alert);
                return Answers.Count > 0 ? Answers.Dequeue() : alert.Cancel ?? alert.Accept;
            };
        }

        public void Dispose()
        {
            Page.AlertAnswerer = null;
            Services.Running.Wait(30000);
        }

        protected App Start()
        {
            App = new App("en", "test-device");
            return App;
        }

        protected NavigationPage Nav => (NavigationPage)App.MainPage;

        protected Page Top => Nav.Navigation.ModalStack.LastOrDefault() ?? Nav.CurrentPage;

        protected static T Field<T>(object page, string name)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return (T)field.GetValue(page);
            }
            throw new MissingFieldException(page.GetType().Name, name);
        }

        protected static void Until(Func<bool> condition, string what, int ms = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("waited for " + what);
                Thread.Sleep(20);
            }
        }

        protected T WaitFor<T>() where T : Page
        {
            Until(() => Top is T, typeof(T).Name + " (top is " + Top?.GetType().Name + ", alerts: " + string.Join("; ", Alerts.Select(a => a.Message)) + ")");
            return (T)Top;
        }

        protected AlertRequest WaitForAlert(string message)
        {
            Until(() => { lock (Alerts) return Alerts.Any(a => a.Message != null && a.Message.Contains(message)); }, "alert " + message);
            lock (Alerts) return Alerts.Last(a => a.Message != null && a.Message.Contains(message));
        }

        protected static void Click(object page, string button) => Field<Button>(page, button).SendClicked();

        protected static void Type(object page, string entry, string text) => Field<Entry>(page, entry).Text = text;
    }
}
