/*
 * Builds the application object. It resets the static sync flags, starts OneSignal push
 * notifications, rebuilds the local database once if a marker log entry is missing, then installs
 * shared resources and a navigation bar style. Finally it picks the first page from the stored
 * logs: whether a successful FirstTime log exists, and whether a user is remembered.
 */
using Xamarin.Forms;
using Plugin.Connectivity;
using Com.OneSignal.Abstractions;
using Com.OneSignal;

namespace SyreLin
{
    public class App : Application
    {
        /// <summary>
        /// Static, so every part of the app reads the same two flags; the constructor sets both
        /// back to false each time an App is created.
        /// </summary>
        public static bool statusSynchronization = false;
        public static bool runSynchronization = false;
        private string DeviceLanguage;
        private string currentDeviceId;
        public App(string deviceLanguage, string deviceId)
        {
            statusSynchronization = false;
            runSynchronization = false;

            //// Configurar push notification de OneSignal
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                     .EndInit();
            using (DataAccess _data = new DataAccess())
            {
                //recreate database in case apiLog does not exist
                if (_data.LastApiLog("sync", "deleteDB6", true,0,string.Empty) == null)
                {
                    _data.deleteDB();
                    _data.createDB();
                    Synchronization _syn = new Synchronization();
                    _syn.SaveApiLog("sync", "deleteDB6", true, string.Empty, 0, 0, string.Empty);
                }

            }

            DeviceLanguage = deviceLanguage;
            currentDeviceId = deviceId;



            //App Resources
            Application.Current.Resources = new ResourceDictionary();
            Application.Current.Resources.Add("UlycesColor", Color.FromRgb(121,248,81));

            //NavigationPage Style:
            Style navigationStyle = new Style(typeof(NavigationPage));
            Setter setter_1 = new Setter {
                                            Property = NavigationPage.BarTextColorProperty,
                                            Value = Color.FromHex("#000000")
                                         };
            Setter setter_2 = new Setter {
                                            Property = NavigationPage.BarBackgroundColorProperty,
                                            Value = Color.FromHex("#F2F2F2")
                                         };

            navigationStyle.Setters.Add(setter_1);
            navigationStyle.Setters.Add(setter_2);
            // Added without a key, so it acts as an implicit style for every NavigationPage,
            // including the ones created below.
            Application.Current.Resources.Add(navigationStyle);


            //By default, it does not have a previous login, so it should start with the fallback to login
            using (DataAccess data = new DataAccess())
            {
                // With no FirstTime log, the first-run page is shown; otherwise a remembered user
                // goes straight to MenuWeb, and no remembered user leads to Login.
                if (data.LastApiLog("FirstTime", "FirstTime", true, 0, "") == null)
                {
                    MainPage = new NavigationPage(new FirstTime(deviceLanguage,currentDeviceId) { Icon = "valbetralogo.png" });
                }
                else 
                {
                    User user = data.RememberUser();
                    if (user == null)
                    {
                        MainPage = new NavigationPage(new Login(deviceLanguage, currentDeviceId));
                    }
                    else 
                    {
                        MainPage = new NavigationPage(new MenuWeb(user));
                    }
                }

               
            }
            return;

        }
        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
