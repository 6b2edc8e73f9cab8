/*
 * Lists the heat records of a chosen user. The viewer can open any record, and can add a new one
 * only with write permission. The constructor sets the translated texts and shows or hides the
 * new-record button based on a user grant between the viewed user and the global current user.
 * OnAppearing reloads the list from local data each time the page shows, so a record added through
 * HeatNew appears on return. Selecting a row pushes HeatShow.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyreLin
{
	public partial class HeatIndex : ContentPage
	{
        User currentUser;
        string language;
        List<Heat> listHeats;
        /// <summary>
        /// Set at field initialisation, before the constructor body runs; compared with the user
        /// whose heats are listed.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        string user_grant_email = String.Empty;
        int user_grant_id;
        /// <summary>
        /// Screen width from the platform dependency service; half of it becomes heightBox in the
        /// constructor.
        /// </summary>
        int screenWidth = DependencyService.Get<IScreenData>().widthScreen();
        int heightBox;
        Image imageAd = new Image();
        public HeatIndex (User user, List<Heat> heats)
		{
			InitializeComponent ();
            currentUser = user;
            language = currentUser.language;
            // The list passed in is replaced by OnAppearing before it is displayed.
            listHeats = heats;
            heightBox = screenWidth / 2;

            // When viewing another user, that user's email and id are stored as grant details;
            // otherwise they stay empty and zero.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            using (var myDataAccess = new DataAccess())
            {
                //Texts
                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                string titleContent = myDataAccess.GetTranslationText(language, "heats.collection.front_title");
                if (titleContent == string.Empty) { labelTitle.Text = "Heat record"; } else { labelTitle.Text = titleContent; }
                string buttonContent = myDataAccess.GetTranslationText(language, "heats.actions.new");
                if (buttonContent == string.Empty) { buttonNewHeat.Text = "Record a new heat"; } else { buttonNewHeat.Text = buttonContent; }
                
                
                
                // Looked up by the viewed user, the global user and the feature name; a missing
                // grant, or one without write permission, hides the button.
                UserGrant myUserGrant = myDataAccess.GetUserGrantByFeature(currentUser.id, globalUser.id, "Heat");
                if (myUserGrant != null && myUserGrant.write_permission) { buttonNewHeat.IsVisible = true; } else { buttonNewHeat.IsVisible = false; }
                
            }
            ListHeats.ItemSelected += ListHeats_ItemSelected;
            buttonNewHeat.Clicked += ButtonNewHeat_Clicked;

           
        }

        private async void ButtonNewHeat_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HeatNew(currentUser, null, null));
        }
        private async void ListHeats_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The event also fires with null when the selection is cleared, as OnAppearing does,
            // so that case does nothing.
            if (e.SelectedItem == null)
                return;
            Heat myHeat = (Heat)e.SelectedItem;
           
            await Navigation.PushAsync(new HeatShow(myHeat, currentUser));
        }

        protected override void OnAppearing()
        {
            using (var myDataAccess = new DataAccess())
            {
            //Show heats of the user selected only
            listHeats = myDataAccess.GetHeatsApp(currentUser.idApp);

            // With no records, the empty message is shown using the same translation fallback.
            if (listHeats.Count == 0)
            {
                string newContent = myDataAccess.GetTranslationText(language, "hobo.collection.empty_message");
                if (newContent == string.Empty) { labelEmpty.Text = "No records to display"; } else { labelEmpty.Text = newContent; }
                    labelEmpty.IsVisible = true;
            }
            else { labelEmpty.IsVisible = false; }
            ListHeats.ItemsSource = listHeats;
            }

            if (ListHeats != null)
            {
                // Clearing the selection lets the same row be tapped again after returning from
                // HeatShow.
                ListHeats.ClearValue(ListView.SelectedItemProperty);
            }
        }
	}
}
