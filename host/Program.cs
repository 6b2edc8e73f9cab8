// The start on this machine: registers the platform services, points the app at its server and
// data folder, creates App, answers alerts on the console and prints the page shown.
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace SyreLin.Host
{
    public static class Program
    {
        // Settings: --server URL / SYRELIN_SERVER and --data FOLDER / SYRELIN_DATA.
        public static void Register(string server, string dataFolder)
        {
            if (!string.IsNullOrEmpty(server))
            {
                // TrimEnd strips every trailing slash, so "x//" is kept as "x"; a null or empty
                // server leaves Global.server as it was.
                Global.server = server.TrimEnd('/');
            }
            // Only null falls back to a "data" folder under the current directory; an empty value
            // is passed on as it is.
            Config.DataFolder = dataFolder ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
            // These registrations must come before App is created, because DependencyService makes
            // each instance on its first Get and registering again drops the cached one.
            DependencyService.Register<IConfig, Config>();
            DependencyService.Register<IDevice, MachineDevice>();
            DependencyService.Register<IScreenData, ScreenData>();
            DependencyService.Register<IServices, Services>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
        }

        public static string DeviceLanguage()
        {
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // The invariant culture reports "iv", which is not a real language, so it is mapped to
            // English.
            return language == "iv" ? "en" : language;
        }

        static string Setting(string[] args, string name, string variable)
        {
            int at = Array.IndexOf(args, name);
            // A flag given last with no value after it, as in ["--server"], falls back to the
            // environment variable.
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : Environment.GetEnvironmentVariable(variable);
        }

        public static void Main(string[] args)
        {
            Register(Setting(args, "--server", "SYRELIN_SERVER"), Setting(args, "--data", "SYRELIN_DATA"));
            Page.Appeared += page => { if (!(page is NavigationPage)) Console.WriteLine("[page] " + page.GetType().Name); };
            Page.AlertAnswerer = alert =>
            {
                Console.WriteLine("[alert] " + alert.Title + ": " + alert.Message);
                var choices = alert.IsActionSheet ? alert.Buttons : new[] { alert.Accept, alert.Cancel };
                Console.WriteLine("  choose: " + string.Join(" | ", Array.FindAll(choices, c => c != null)));
                string answer = Console.ReadLine();
                // A blank line picks Cancel, or Accept when there is no Cancel; any other text is
                // returned trimmed and is not checked against the choices.
                return string.IsNullOrWhiteSpace(answer) ? alert.Cancel ?? alert.Accept : answer.Trim();
            };
            new App(DeviceLanguage(), new MachineDevice().GetIdentifier());
            // Main blocks on CloseApplication.Closed so the program does not exit while the app is
            // running.
            CloseApplication.Closed.Wait();
        }
    }
}
