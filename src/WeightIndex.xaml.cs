/*
 * Lists a user's latest weighings, which may belong to another account that the logged-in user is
 * viewing. A "Weighing" grant decides whether that user can create new records. The constructor
 * sets labels and the new-record button. OnAppearing reloads the list, shows an empty message when
 * it has no rows, and clears the selection. Picking a row opens its detail page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;


namespace SyreLin
{
    public partial class WeightIndex : ContentPage
    {
        User currentUser;
        /// <summary>
        /// Read when the page is built: globalUser is the account held in Global, while currentUser
        /// is the account whose weighings are shown.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        string language;
        List<Weighing> listWeighings;
        int user_grant_id;
        string user_grant_email = String.Empty;
        int screenWidth = DependencyService.Get<IScreenData>().widthScreen();

        public WeightIndex(User user, List<Weighing> weighings)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;
            listWeighings = weighings;
            // When the shown account differs from the global one, its id and email are kept as the
            // grant owner.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;

            }

            labelEmpty.IsVisible = false;
            using (var data = new DataAccess())
            {
                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                var row_text2 = data.GetTranslationText(language, "animals.index.card.last_weight");
                if (row_text2 == string.Empty)
                {
                    labelTitle.Text = " Last Weight";
                }
                else
                {
                    labelTitle.Text = row_text2;
                }

                var row_text3 = data.GetTranslationText(language, "weighings.actions.new");
                if (row_text3 == string.Empty)
                {
                    buttonWeightNew.Text = "New Weighing";
                }
                else
                {
                    buttonWeightNew.Text = row_text3;
                }

                // The button is shown only when a grant row exists and write_permission is true;
                // with no grant it stays hidden, even when the two users are the same.
                UserGrant permission = data.GetUserGrantByFeature(currentUser.id, globalUser.id,"Weighing");
                if (permission != null)
                {
                    if (permission.write_permission == true)
                    {
                       
                        buttonWeightNew.IsVisible = true;
                    }
                    else
                    {
                        buttonWeightNew.IsVisible = false;
                    }
                }
                else
                {
                    buttonWeightNew.IsVisible = false;
                }
            }

            buttonWeightNew.Clicked += ButtonWeightNew_Clicked;


            ListWeighings.ItemSelected += ListWeighings_ItemSelected;
        }

        async void ListWeighings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing the selection in OnAppearing raises this event again with a null item,
            // which is ignored here.
            if (e.SelectedItem == null)
            {
                return;
            }

            await Navigation.PushAsync(new WeightShow((Weighing)e.SelectedItem, currentUser), true);
            
        }

        protected override void OnAppearing()
        {
           
            using (var data = new DataAccess())
            {
                // For a permission_level of 500 or more, the list is reloaded from the local
                // database by idApp; otherwise the list given to the constructor is kept.
                if (currentUser.permission_level >= 500)
                {

                    listWeighings = data.GetWeighingLastForAnimal(currentUser.idApp);

                }

                if (listWeighings.Count == 0)
                {
                    var row_text1 = data.GetTranslationText(language, "hobo.collection.empty_message");
                    if (row_text1 == string.Empty)
                    {
                        labelEmpty.Text = "No records to display";
                    }
                    else
                    {
                        labelEmpty.Text = row_text1;
                    }

                    labelEmpty.IsVisible = true;
                }
                else
                {
                    labelEmpty.IsVisible = false;
                }
            }

            ListWeighings.ItemsSource = listWeighings;
            if (ListWeighings != null)
            {
                // Clearing the selection lets the same row be tapped again after returning from
                // its detail page.
                ListWeighings.ClearValue(ListView.SelectedItemProperty);
            }

            
        }

        async void ButtonWeightNew_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WeightNew(currentUser, null, null));
        }



    }
}
