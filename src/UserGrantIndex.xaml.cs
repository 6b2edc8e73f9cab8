/*
 * Lists the grants passed in for a user and opens a MenuUserGrant page for the tapped grant. The
 * constructor binds the list to ListUserGrant and subscribes the selection handler. OnAppearing
 * clears the previous selection and shows or hides an empty-list message, in Spanish or English
 * according to the user's language.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;

namespace SyreLin {
    public partial class UserGrantIndex : ContentPage {
        User currentUser;
        List<UserGrant> listUserGrants;
        public UserGrantIndex(User user, List<UserGrant> userGrants) {
            InitializeComponent();
            currentUser = user;
            listUserGrants = userGrants;
            ListUserGrant.ItemsSource = listUserGrants;
            ListUserGrant.ItemSelected += ListUserGrant_ItemSelected;
        }
        protected override void OnAppearing() {
            try {
                if (ListUserGrant != null){
                    // Clearing the selection each time the page appears lets the same row be
                    // tapped again, since ItemSelected fires only when the selection changes.
                    ListUserGrant.ClearValue (ListView.SelectedItemProperty);
                }                
                if (listUserGrants.Count > 0) {
                    labelEmpty.Text = "";
                    labelEmpty.FontSize = 0;
                } else {                
                    if (currentUser.language == "es_AR") {
                        labelEmpty.Text = "No existen registros";
                    } else {
                        labelEmpty.Text = "No records to display";
                    }
                    labelEmpty.FontSize = 20;
                }
            } catch {
            }
        }                       
        async void ListUserGrant_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            try {
                // Clearing the selection in OnAppearing raises ItemSelected with a null item, so
                // that case returns without navigating.
                if (e.SelectedItem == null) {
                    return;
                }
                UserGrant userGrant = (UserGrant)e.SelectedItem;
                await Navigation.PushAsync(new SyreLin.MenuUserGrant(userGrant.owner_id, userGrant.owner_email, currentUser, null));
            } catch (Exception ex) {
                String error = ex.Message ;
            }  
        }  
    }        
}
