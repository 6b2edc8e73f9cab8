/*
 * A page shown without a back button that checks network connectivity on demand. When connected,
 * it sets two flags on the `MenuWeb` page passed in and pops itself; otherwise it shows an alert.
 */
using System;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class CheckConnection : ContentPage
    {
        MenuWeb _menuWeb;
        private User currentUser;
		public CheckConnection(MenuWeb web, User user)
        {
            InitializeComponent();
            _menuWeb = web;
            currentUser = user;
            NavigationPage.SetHasBackButton(this, false);

            buttonCheck.Text = "Chequear";

            // Creating the toolbar object attaches its items to this page. The instance is not
            // kept.
            new MyToolBarOnline(currentUser, this, Navigation);

			buttonCheck.Clicked += new EventHandler(ButtonCheck_Clicked);
        }

        private async void ButtonCheck_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // The flags are set before `PopAsync`, so they are already in place when the
                // `MenuWeb` page comes back into view.
                _menuWeb.connection = true;
                _menuWeb.returnFromCheckConnection = true;
                await this.Navigation.PopAsync(true);
            }
			else
			{
				await this.DisplayAlert("Error", "No hay conexión", "ok");
			}
        }
    }
}
