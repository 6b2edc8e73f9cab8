/*
 * Shows one user's herds as a Xamarin.Forms page and lets the viewer open a herd, open its
 * synchronized detail or create a new herd. The constructor stores the user, records grant values
 * when that user differs from the global user, and shows the new-herd button only when a "Herd"
 * grant has write permission. OnAppearing reloads the herd list from DataAccess each time the page
 * appears. The selection handler and the detail button read that list's items and push further
 * pages, passing currentUser and the grant values along.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Net.Http;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace SyreLin
{
    public partial class HerdIndex : ContentPage
    {
        User currentUser;
        /// <summary>
        /// Captured when the page object is constructed, so a later reassignment of
        /// Global.globalCurrentUser is not seen by this page.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        string language;
        List<Herd> ListHerds;
        /// <summary>
        /// Stay empty and zero unless the constructor finds that currentUser is not globalUser;
        /// both are passed to every herdDetailSynchronization call.
        /// </summary>
        string user_grant_email = String.Empty;
        int user_grant_id;

        public HerdIndex(User user, List<HerdDetail> listHerdDetails)
        {
            try
            {
                InitializeComponent();
                currentUser = user;
                language = currentUser.language;


                // Attaches to each herd the detail with the same id; a herd with no matching entry
                // gets null from Find.
                if (listHerdDetails != null && listHerdDetails.Count > 0 && ListHerds != null)
                {
                    foreach (Herd h in ListHerds)
                    {
                        HerdDetail hD = listHerdDetails.Find(item => item.Id == h.id);
                        h.herdDetail = hD;
                    }


                }

                if (currentUser.id != globalUser.id)
                {
                    user_grant_email = currentUser.email_address;
                    user_grant_id = currentUser.id;
                }

                using (DataAccess data = new DataAccess())
                {
                    // The grant is looked up between currentUser and globalUser for the "Herd"
                    // feature; a missing grant or one without write permission hides the button.
                    UserGrant userGrant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Herd");
                    if (userGrant != null && userGrant.write_permission == true)
                    {
                        buttonNewHerd.IsVisible = true;
                    }

                    else
                    {
                        buttonNewHerd.IsVisible = false;
                    }
                }

                listViewHerds.ItemSelected += ListViewHerdes_ItemSelected;
                buttonNewHerd.Clicked += ButtonNewHerd_Clicked;

            }

            catch (Exception ex)
            {
                var message = ex.Message;
            }

        }

        async void ListViewHerdes_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection, as OnAppearing does, raises this event with a null item,
                // so returning here avoids navigating.
                if (e.SelectedItem == null)
                    return;
                Herd herd = e.SelectedItem as Herd;
                HerdDetail herddetail = new HerdDetail();


                using (DataAccess data = new DataAccess())
                {
                    // Detail is fetched by herd.idApp, not herd.id.
                    herddetail = data.GetHerdDetail(herd.idApp);
                   
                    await Navigation.PushAsync(new HerdShow(herd, herddetail, currentUser));
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
        }

        async void ButtonNewHerd_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HerdNew(currentUser));
        }

        async void buttonHerdDetailShow_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                // The button's CommandParameter carries the herd id; it is parsed from its string
                // form, so a non-numeric value throws and is caught below.
                Object herdIdValbetra = btn.CommandParameter;
                Synchronization synchronization = new Synchronization();


                // At level 500 or above (for example 500) the stored herd is synchronized and
                // HerdDetailShow gets only its id; at 499 or below the else branch passes the
                // synchronized detail and currentUser instead.
                if (currentUser.permission_level >= 500)
                {
                    using (DataAccess data = new DataAccess())
                    {
                        Herd hValbetra = data.getHerdValbetra(Int32.Parse(herdIdValbetra.ToString()));

                        await synchronization.herdDetailSynchronization(currentUser, user_grant_email,user_grant_id, hValbetra);

                        await Navigation.PushAsync(new HerdDetailShow(hValbetra.id, null, null));
                    }
                }

                else
                {
                    // This herd carries only its id, which is all the synchronization call
                    // receives here.
                    Herd herd = new Herd();
                    herd.id = Int32.Parse(herdIdValbetra.ToString());
                    HerdDetail.RootObject rootHerdDetail = new HerdDetail.RootObject();
                    rootHerdDetail = await synchronization.herdDetailSynchronization(currentUser, user_grant_email, user_grant_id, herd);

                    await Navigation.PushAsync(new HerdDetailShow(herd.id, rootHerdDetail.herd, currentUser));
                }

            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    string sTranslation = data.GetTranslationText(currentUser.language, "herds.new.heading");

                    // An empty translation falls back to the English text.
                    if (sTranslation == String.Empty)
                    {
                        buttonNewHerd.Text = "New herd";
                    }
                    else
                    {
                        buttonNewHerd.Text = sTranslation;
                    }

                    // Reloading here means a herd added on HerdNew appears when navigation returns
                    // to this page.
                    ListHerds = data.GetHerdsApp(currentUser.idApp);

                    if (ListHerds.Count > 0)
                    {
                        // Selection and ItemsSource are reset before the new collection is bound,
                        // so a herd tapped earlier can be selected again.
                        listViewHerds.ClearValue(ListView.SelectedItemProperty);

                        listViewHerds.ItemsSource = null;

                        ObservableCollection<Herd> herdes = new ObservableCollection<Herd>(ListHerds);
                        listViewHerds.ItemsSource = herdes;

                        labelEmpty.Text = "";
                        // Zero font size collapses the empty-state label while records are shown.
                        labelEmpty.FontSize = 0;
                    }

                    else
                    {
                        listViewHerds.ItemsSource = null;
                        labelEmpty.Text = "No records to display";
                        labelEmpty.FontSize = 20;
                    }
                }
            }

            catch (Exception ex)
            {
                var message = ex.Message;
            }

        }
    }
}
