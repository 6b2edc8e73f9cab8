/*
 * Online home page that shows a web front end in a WebView, identifying the user by an encrypted
 * token in the query string. The constructor makes the user the global current user and attaches
 * the toolbar. It loads the page when online, or sets connection to false otherwise, then listens
 * for connectivity changes and sends user tags to OneSignal. Losing the connection pushes
 * CheckConnection, which receives this page. OnAppearing pushes it as well when the page started
 * offline, and reloads the web view once after returnFromCheckConnection has been set to true.
 */
using System;
using Com.OneSignal;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class MenuWeb : ContentPage
	{

		User currentUser = null;
		public bool connection = true;
		MyToolBarOnline myToolBar;
		public bool returnFromCheckConnection = false;

		public MenuWeb(User user)
		{

			InitializeComponent();

			currentUser = user;

			Global.setCurrentUser(currentUser);

			NavigationPage.SetHasBackButton(this, false);

			myToolBar = new MyToolBarOnline(currentUser, this, Navigation);

			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
				string encrypted = Global.Encrypt(currentUser.token);

				string url_web_view_front = Global.server + "/apiv3/web_view_front?encryption_token=" + encrypted;

				webViewFront.Source = url_web_view_front;

				webViewFront.WidthRequest = 230;

				webViewFront.Navigated += WebViewFront_Navigated;

			}
			else
			{
				connection = false;
			}

			Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

			OneSignal.Current.SendTag("ValbetraId", currentUser.id.ToString());
			OneSignal.Current.SendTag("Permission", currentUser.permission_level.ToString());
			OneSignal.Current.SendTag("FarmProfile", currentUser.farm_profile);

		}

		/// <summary>
		/// Re-applies the 230 width after every navigation.
		/// </summary>
		void WebViewFront_Navigated(object sender, WebNavigatedEventArgs e)
		{
			(sender as WebView).WidthRequest = 230;
		}

		async void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
		{
			// Only a lost connection is handled; reconnecting does nothing here.
			if (!e.IsConnected)
			{
				await this.Navigation.PushAsync(new CheckConnection(this,currentUser));
			}
		}


		protected override async void OnAppearing()
		{


			if (App.statusSynchronization)
			{
				// Device.StartTimer repeats every second until the callback returns false.
				Device.StartTimer(TimeSpan.FromSeconds(1), () => { return myToolBar.TickFunction(); });

			}

			if (!connection)
			{
				await this.Navigation.PushAsync(new CheckConnection(this, currentUser));
			}

            if (returnFromCheckConnection)
            {
				// Cleared first so the reload happens once per return.
				returnFromCheckConnection = false;

				string encrypted = Global.Encrypt(currentUser.token);

				string url_web_view_front = Global.server + "/apiv3/web_view_front?encryption_token=" + encrypted;

				webViewFront.Source = url_web_view_front;
			}




		}


	}
}
