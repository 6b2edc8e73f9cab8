/*
 * Lists the current user's herds and offers two actions per herd: adding a health event or showing
 * the herd's current events. Each herd button carries the herd id in its CommandParameter, which
 * the handlers parse to load the herd from local data. Adding is allowed only when a user grant
 * for the "AnimalEvent" feature gives write permission; otherwise a translated denial message is
 * shown. Showing opens the herd view only if the herd has current events. The herd list is
 * reloaded from local data each time the page appears.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SQLite.Net;
using Newtonsoft.Json;
using System.Net.Http;

namespace SyreLin
{
    public partial class AnimalEventIndex : ContentPage
    {

        /// <summary>
        /// The user whose data this page shows, which may differ from the signed-in global user.
        /// </summary>
        User currentUser;
        /// <summary>
        /// Read once, when the page is constructed.
        /// </summary>
        User globalUser = Global.globalCurrentUser;

        string user_grant_email = string.Empty;
        Herd herd;
        List<AnimalEvent> listAnimalEvents;
        List<Herd> listHerds;

        string language;
        string msgPermission;

        int screenWidth = DependencyService.Get<IScreenData>().widthScreen();
        int user_grant_id;

        public AnimalEventIndex(User user, List<AnimalEvent> animalEvents, List<Herd> herds)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;
            listAnimalEvents = animalEvents;
            listHerds = herds;

            // The grant fields are filled only when the page shows another user's data; they stay
            // empty and 0 for the signed-in user.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            using (var data = new DataAccess())
            {
                // GetTranslationText returns an empty string when no translation exists, so each
                // text falls back to an English default.
                msgPermission = data.GetTranslationText(language, "hobo.messages.permission_denied");
                if (msgPermission == string.Empty) msgPermission = " Permission Denied";
                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                var translateTitle = data.GetTranslationText(language, "animal_events.index.heading");
                if (translateTitle == string.Empty) labelTitle.Text = "Health events"; else labelTitle.Text = translateTitle;
            }
        }


        public async void buttonAnimalEventNew_Clicked(object sender, EventArgs e)
        {
            using (var data = new DataAccess())
            {

                // The grant is looked up for the shown user and the signed-in user; a missing
                // grant or one without write permission leads to the denial alert.
                UserGrant userGrant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "AnimalEvent");

                if (userGrant != null && userGrant.write_permission)
                {
                    Button button = (Button)sender;
                    // The herd id arrives as an object; it is converted with ToString and
                    // int.Parse, so a non-numeric parameter throws a FormatException.
                    var herdId = button.CommandParameter;
                    herd = data.getHerdApp(int.Parse(herdId.ToString()));
                    List<Animal> animals = new List<Animal>();
                    await Navigation.PushAsync(new AnimalEventNewForm(herd, currentUser));
                } else
                {
                    await DisplayAlert("Error", msgPermission, "Ok");
                }
            }
        }

        public async void buttonAnimalEventShow_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var herdId = button.CommandParameter;

            using (var data = new DataAccess())
            {
                herd = data.getHerdApp(int.Parse(herdId.ToString()));
                List<Animal> animals = new List<Animal>();
                Synchronization synchronization = new Synchronization();
                data.HerdShow_GetAnimals(herd.idApp);
                // This replaces the list passed to the constructor; its count decides whether the
                // herd view opens or an empty-records alert is shown.
                listAnimalEvents = data.GetAnimalEventCurrentByHerd(herd);
            }

            if (listAnimalEvents.Count > 0)
            {
                await Navigation.PushAsync(new AnimalEventHerdShow(herd, currentUser));
            }
            else
            {
                using (var data = new DataAccess())
                {
                    var translateMsg = data.GetTranslationText(language, "hobo.collection.empty_message");
                    if (translateMsg == string.Empty) translateMsg = "No records to display";
                    await DisplayAlert("Accept", translateMsg, "ok");
                }
            }
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from a child page, so the
        /// list shows herds added or changed there.
        /// </summary>
        protected override void OnAppearing()
        {
            using (var data = new DataAccess())
            {
                listHerds = data.GetHerdsApp(currentUser.idApp);
            }

            // The herds are loaded by the shown user's idApp, not by the id used in grant checks.
            ListHerds.ItemsSource = listHerds;

            //Remove selection
            if (ListHerds != null)
                ListHerds.ClearValue(ListView.SelectedItemProperty);
        }
    }
}
