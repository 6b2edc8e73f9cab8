/*
 * Lists the breedings passed in as active lactations and lets the user mark one as ended. The
 * constructor binds that list to the list view and titles the page, falling back to English when
 * no translation is found. A row button's id drives the click handler, which edits a second read
 * of the stored record, passes both reads to BreedingValidates, then reloads the list from the
 * database.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLiteNetExtensions.Attributes;
using Plugin.Connectivity;
using System.Net.Http;
namespace SyreLin
{
    public partial class BreedingLactation : ContentPage
    {
        User currentUser;
        String language;
        int user_grant_id;
        List<Breeding> listLactations = new List<Breeding>();
        User globalUser = Global.globalCurrentUser;
        string user_grant_email = "";
        public BreedingLactation(User user, List<Breeding> listBreedings)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;
            listLactations = listBreedings;

            // Both fields stay at their defaults, 0 and empty, when the page shows the signed-in
            // user's own data.
            if(currentUser.id != globalUser.id){
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            using (DataAccess conn = new DataAccess())
            {
                String tituloApp = conn.GetTranslationText(language, "breedings.index.active_lactation");
                if (tituloApp == "")
                {
                    labelTitle.Text = "Active lactations";
                }
                else
                {
                    labelTitle.Text = tituloApp;
                }
            }
                
            labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));
            listViewBreedings.ItemsSource = listLactations;
        }

        protected override void OnAppearing()
        {
            if (listLactations.Count > 0)
            {
                labelEmpty.IsVisible = false;
            }
            else
            {
                labelEmpty.IsVisible = true;
            }
        }

        async void buttonSet_end_of_lactation_Clicked (object sender, EventArgs e)
        {
            try
            {                
                // The clicked button's CommandParameter carries the breeding id; a non-numeric
                // value throws and ends in the alert below.
                int breeding_id = int.Parse (((Button)sender).CommandParameter.ToString ());
                using (DataAccess conn = new DataAccess ()) {
                    Breeding breeding = conn.GetBreedingApp (breeding_id);
                    // The record is read a second time so that only this instance gets the end
                    // flag; the unedited read goes first to BreedingValidates.
                    Breeding breedingTemp = conn.GetBreedingApp (breeding_id);
                    breedingTemp.end_of_lactancy = true;
                    new BreedingValidates (breeding, breedingTemp);

                    // Clear also empties the list the caller passed in, because the field holds
                    // that same instance.
                    listLactations.Clear();
                    listLactations =  conn.getBreedingLactations(currentUser.id);
                    listViewBreedings.ItemsSource = listLactations;
                }
            }
            catch(Exception ex)
            {
                var x = ex.Message;
                await DisplayAlert("Error", x, "Ok");
            }
        }
    }
}
