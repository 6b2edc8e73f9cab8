/*
 * Does the same toolbar and sync animation work as the offline toolbar, but adds checks on the
 * user's permission level. Users below level 500 get a blank sync label, and both the online item
 * and Sync send them to `VersionsWeb` with "86". Users at 500 or above open `MenuOffline` from the
 * online item or run a sync. Pressing Sync first refreshes the user's permission code
 * asynchronously and only then chooses between the two outcomes.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
    public class MyToolBarOnline : ContentPage
    {
        private User currentUser;
		public INavigation Navigation { get; set; }

		IServices _services = DependencyService.Get<IServices>(DependencyFetchTarget.GlobalInstance);
		public ToolbarItem itemSync = new ToolbarItem();
		public ToolbarItem itemSyncLabel = new ToolbarItem();
		public ToolbarItem itemMultiuser = new ToolbarItem();
		public ToolbarItem itemOnline = new ToolbarItem();

		int nro_imge;
		int nro_dots;

		/// <summary>
		/// Uses the same timers as the offline toolbar, except that the 60-second label timer stops
		/// itself for users below level 500.
		/// </summary>
		public MyToolBarOnline(User user, ContentPage currentPage, INavigation navigation)
		{
			currentUser = user;
			Navigation = navigation;

			itemSync.Icon = "sync1.png";
			itemSyncLabel.Text = textLabelSync();
			itemMultiuser.Icon = "multiuser.png";
			itemOnline.Icon = "online.png";

			currentPage.ToolbarItems.Add(itemSync);
			currentPage.ToolbarItems.Add(itemSyncLabel);
			currentPage.ToolbarItems.Add(itemMultiuser);
			currentPage.ToolbarItems.Add(itemOnline);

			Func<bool> callback = TickFunctionLabelSync;
			Device.StartTimer(TimeSpan.FromSeconds(60), callback);

			if (App.statusSynchronization)
			{
				Func<bool> callbackSync = TickFunction;
				Device.StartTimer(TimeSpan.FromSeconds(1), callbackSync);
			}
			itemSync.Clicked += ItemSync_Clicked;
			itemMultiuser.Clicked += ItemMultiuser_Clicked;
			itemOnline.Clicked += ItemOnline_Clicked;
		}

        public async void ItemOnline_Clicked(object sender, EventArgs e)
        {
            if (currentUser.permission_level < 500)
            {
                await Navigation.PushAsync(new VersionsWeb(currentUser, "86"));
            }
            else
            {
                await Navigation.PushAsync(new MenuOffline(currentUser));
            }
        }

		public async void ItemMultiuser_Clicked(object sender, EventArgs e)
		{
			using (DataAccess data = new DataAccess())
			{
				var users = data.GetUsersWithPermissions(currentUser);
				await Navigation.PushAsync(new UserGrantIndex(currentUser, users));
			}
		}

		public async void ItemSync_Clicked(object sender, EventArgs e)
		{
			if (!App.runSynchronization)
			{
				// The flags are set and the animation started before the awaited permission
				// refresh, so a second press during the await is ignored.
				App.runSynchronization = true;
				App.statusSynchronization = true;
				Func<bool> callback = TickFunction;
				Device.StartTimer(TimeSpan.FromSeconds(1), callback);
				ConnectionValbetraAsync userPermission = new ConnectionValbetraAsync();
				await userPermission.updateUserPermissionCode(currentUser);
				// `permission_level` is read after the await, so any change the refresh made to
				// `currentUser` decides the branch.
				if(currentUser.permission_level<500)
				{
					// Clearing both flags makes the next animation tick restore the idle icon and
					// stop its timer.
					App.runSynchronization = false;
					App.statusSynchronization = false;
					await Navigation.PushAsync(new VersionsWeb(currentUser, "86"));
				}
				else
				{
					_services.serviceSync(currentUser);
				}
			}
		}

		public bool TickFunction()
		{
			if (App.statusSynchronization)
			{
				nro_imge = nro_imge + 1;
				string dir = "sync" + nro_imge;
				itemSync.Icon = dir;
				if (nro_imge == 4)
				{
					nro_imge = 0;
				}

				nro_dots = nro_dots + 1;

				itemSyncLabel.Text = Global.statusSync(nro_dots);
				

				if (nro_dots == 7)
				{
					nro_dots = 0;
				}
			}
			else
			{
				App.runSynchronization = false;
				itemSync.Icon = "sync1.png";
				itemSyncLabel.Text = textLabelSync();
			}

			return App.statusSynchronization;
		}

		public bool TickFunctionLabelSync()
		{
			// Below level 500 the label is blanked and returning false stops the 60-second timer.
			// Nothing in this instance restarts it if the level later rises.
			if (currentUser.permission_level < 500)
			{
				itemSyncLabel.Text ="        ";
				return false;
			}
			else
			{
				itemSyncLabel.Text = textLabelSync();
				return true;
			}
		}

		public string textLabelSync()
		{
			// Eight spaces keep the toolbar label blank while still holding space in the toolbar.
			// Below level 500 this blank is always returned, whatever the sync state.
			string label = "        ";
			if(currentUser.permission_level >= 500)
			{
				if(!App.runSynchronization)
				{
					label = Global.lastSync(currentUser);
				}
				return label;
			}
			else
			{
				return  label;
			}
		}

    }
}
