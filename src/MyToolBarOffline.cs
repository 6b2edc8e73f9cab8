/*
 * Attaches sync, sync-label, multiuser and offline items to the toolbar of a given page and
 * animates a sync indicator. A 60-second timer refreshes the last-sync label for as long as it
 * runs. While `App.statusSynchronization` is true, a 1-second timer cycles the sync icons and
 * status dots. Pressing Sync sets both `App` flags, starts that animation and asks the `IServices`
 * dependency to sync. The animation stops on the first tick that finds `App.statusSynchronization`
 * false; that tick clears `App.runSynchronization` and restores the idle icon and label.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
    public class MyToolBarOffline : ContentPage
    {
        private User currentUser;
		/// <summary>
		/// Hides the inherited page navigation. It holds the navigation passed in, which the
		/// handlers use to push and pop pages.
		/// </summary>
		public INavigation Navigation { get; set; }

		IServices _services = DependencyService.Get<IServices>(DependencyFetchTarget.GlobalInstance);
		public ToolbarItem itemSync = new ToolbarItem();
		public ToolbarItem itemSyncLabel = new ToolbarItem();
		public ToolbarItem itemMultiuser = new ToolbarItem();
		public ToolbarItem itemOffline = new ToolbarItem();

		/// <summary>
		/// Cycles 1 to 4 to pick icons "sync1" to "sync4". `nro_dots` cycles 1 to 7 for
		/// `Global.statusSync`.
		/// </summary>
		int nro_imge;
		int nro_dots;

		public MyToolBarOffline(User user, ContentPage currentPage, INavigation navigation)
		{
			currentUser = user;
			Navigation = navigation;

			itemSync.Icon = "sync1.png";
			itemSyncLabel.Text = textLabelSync();
			itemMultiuser.Icon = "multiuser.png";
			itemOffline.Icon = "offline.png";

			currentPage.ToolbarItems.Add(itemSync);
			currentPage.ToolbarItems.Add(itemSyncLabel);
			currentPage.ToolbarItems.Add(itemMultiuser);
			currentPage.ToolbarItems.Add(itemOffline);

			Func<bool> callback = TickFunctionLabelSync;
			// `Device.StartTimer` repeats while the callback returns true. `TickFunctionLabelSync`
			// always does, so this timer never stops by itself.
			Device.StartTimer(TimeSpan.FromSeconds(60), callback);

			// Resumes the animation when a sync is already running as the toolbar is created.
			if (App.statusSynchronization)
			{
				Func<bool> callbackSync = TickFunction;
				Device.StartTimer(TimeSpan.FromSeconds(1), callbackSync);
			}
			itemSync.Clicked += ItemSync_Clicked;
			itemOffline.Clicked += ItemOffline_Clicked;
			itemMultiuser.Clicked += ItemMultiuser_Clicked;
		}

		public async void ItemMultiuser_Clicked(object sender, EventArgs e)
		{
			using (DataAccess data = new DataAccess())
			{
				var users = data.GetUsersWithPermissions(currentUser);
				await Navigation.PushAsync(new UserGrantIndex(currentUser, users));
			}
		}

		public async void ItemOffline_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync(true);
		}

		public  void ItemSync_Clicked(object sender, EventArgs e)
		{
			// `App.runSynchronization` stops a second press from starting another sync and another
			// animation timer.
			if (!App.runSynchronization)
			{
				App.runSynchronization = true;
				App.statusSynchronization = true;
				Func<bool> callback = TickFunction;
				Device.StartTimer(TimeSpan.FromSeconds(1), callback);
				_services.serviceSync(currentUser);
			}
		}

		public bool TickFunctionLabelSync()
		{
			itemSyncLabel.Text = textLabelSync();
			return true;
		}

		public bool TickFunction()
		{
			if (App.statusSynchronization)
			{
				// Example: `nro_imge` 3 becomes 4, the icon becomes "sync4" and the counter resets
				// to 0, so the next tick shows "sync1".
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
				itemSync.Icon  = "sync1.png";
				itemSyncLabel.Text = textLabelSync();
			}
			// Returning false ends this 1-second timer once synchronization is reported finished.
			return App.statusSynchronization;
		}

		public string textLabelSync()
		{
			// The label stays empty while a sync is running; the last-sync text appears only when
			// idle.
			string label = string.Empty ;
			if (!App.runSynchronization)
			{
				label = Global.lastSync(currentUser);
			}
			return label;
		}
	}
}
