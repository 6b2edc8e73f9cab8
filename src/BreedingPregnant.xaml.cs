/*
 * Lists the breedings passed in as pregnancies due to calve and lets the user record a calving or
 * an abortion for a row. Both handlers read the record twice, then edit the second read's status,
 * lactation flag and calving date. They pass both reads to BreedingValidates and reload the
 * pregnancy list for the current user. OnAppearing switches between the full and empty views by
 * list size.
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
    public partial class BreedingPregnant : ContentPage
    {
        User currentUser;
        String language;
        int user_grant_id;
        List<Breeding> listPregnants = new List<Breeding>();
        User globalUser = Global.globalCurrentUser;
        string user_grant_email = "";
        public BreedingPregnant(User user, List<Breeding> listBreedings)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;
            listPregnants = listBreedings;

            // When the viewed user differs from the signed-in one, their email and id are kept;
            // otherwise these fields stay empty and 0.
            if(currentUser.id != globalUser.id){
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            using (DataAccess conn = new DataAccess())
            {
                String tituloApp = conn.GetTranslationText(language, "breedings.index.to_calve_next_months");
                if (tituloApp == "")
                {
                    labelTitle.Text = "Pregnants to calve in next months";
                }
                else
                {
                    labelTitle.Text = tituloApp;
                }
            }
                
            // This label text is fixed and is not looked up in the translation table.
            labelDate.Text = "Fecha de parto";
            labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));
            listViewBreedings.ItemsSource = listPregnants;
        }

        async void buttonSet_calving_Clicked (object sender, EventArgs e)
        {
            try
            {
                // The clicked button's CommandParameter holds the breeding id; a parse failure
                // lands in the catch and is shown as an alert.
                int breeding_id = int.Parse (((Button)sender).CommandParameter.ToString ());
                using (DataAccess conn = new DataAccess ()) {
                    Breeding breeding = conn.GetBreedingApp (breeding_id);
                    Breeding breedingTemp = conn.GetBreedingApp (breeding_id);
                    breedingTemp.end_of_lactancy = false;
                    breedingTemp.status = "calving";
                    // The date comes from the page's single pickerDate, so whatever date is set
                    // there applies to the row clicked.
                    breedingTemp.calving_at = pickerDate.Date;
                    new BreedingValidates (breeding, breedingTemp);

                    // Clear also empties the list the caller passed in, because the field holds
                    // that instance until the new query result replaces it.
                    listPregnants.Clear();
                    listPregnants = conn.getBreedingPregnants(currentUser.id);
                    listViewBreedings.ItemsSource = listPregnants;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        async void buttonSet_abortion_Clicked (object sender, EventArgs e)
        {
            try
            {
                int breeding_id = int.Parse (((Button)sender).CommandParameter.ToString ());
                using (DataAccess conn = new DataAccess ()) {
                    Breeding breeding = conn.GetBreedingApp (breeding_id);
                    Breeding breedingTemp = conn.GetBreedingApp (breeding_id);
                    breedingTemp.end_of_lactancy = false;
                    // These are the same steps as a calving except for the status; pickerDate is
                    // still written to calving_at.
                    breedingTemp.status = "abortion";
                    breedingTemp.calving_at = pickerDate.Date;
                    new BreedingValidates (breeding, breedingTemp);

                    listPregnants.Clear();
                    listPregnants = conn.getBreedingPregnants(currentUser.id);
                    listViewBreedings.ItemsSource = listPregnants;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }  

        protected override void OnAppearing()
        {
            // Only one of stackFull and stackEmpty is visible at a time.
            if (listPregnants.Count > 0)
            {
                stackFull.IsVisible = true;
                stackEmpty.IsVisible = false;

            }
            else
            {
                stackFull.IsVisible = false;
                stackEmpty.IsVisible = true;
            }
        }

    }
}
