/*
 * Adds a sync button and a status label to another page's toolbar and drives both from App's
 * static flags. Clicking starts a sync through IServices when none is running. A one-second timer
 * then cycles the icon and dots while App.statusSynchronization is true. Once it turns false, the
 * timer restores the idle icon, shows the last-sync text and clears App.runSynchronization. A
 * separate 60-second timer refreshes the last-sync text.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
	public class MyToolBarUserGrantsIndex: ContentPage
    {
		public INavigation Navigation { get; set; }
		User currentUser = null;

		IServices _services = DependencyService.Get<IServices>(DependencyFetchTarget.GlobalInstance);
		public ToolbarItem itemSync = new ToolbarItem();
		public ToolbarItem itemSyncLabel = new ToolbarItem();
		int nro_imge = 0;
		int nro_dots = 0;

		public MyToolBarUserGrantsIndex(User user, ContentPage currentPage, INavigation navigation)
		{
			currentUser = user;
			Navigation = navigation;

			itemSync.Icon = "sync1.png";

			itemSyncLabel.Text = textLabelSync();

			currentPage.ToolbarItems.Add(itemSync);

			currentPage.ToolbarItems.Add(itemSyncLabel);

			// Always returns true, so this refresh never stops.
			Device.StartTimer(TimeSpan.FromSeconds(60), () => { return TickFunctionLabelSync(); });

			if (App.statusSynchronization)
            {
				Device.StartTimer(TimeSpan.FromSeconds(1), () => { return TickFunction(); });
            }

			itemSync.Clicked += ItemSync_Clicked;
		}

		public void ItemSync_Clicked(object sender, EventArgs e)
        {
			// runSynchronization keeps a second click from starting another sync and another
			// animation timer.
			if (!App.runSynchronization)
			{
				App.runSynchronization = true;

				App.statusSynchronization = true;

				Device.StartTimer(TimeSpan.FromSeconds(1), () => { return TickFunction(); });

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
				// Icon counter runs 1, 2, 3, 4, then resets to 0 so the next tick shows 1 again;
				// the dot counter cycles 1 to 7 the same way.
				nro_imge++;
				itemSync.Icon = "sync" + nro_imge.ToString();
				if (nro_imge == 4)
				{
					nro_imge = 0;
				}

				nro_dots++;
				itemSyncLabel.Text = Global.statusSync(nro_dots);
				if (nro_dots == 7)
				{
					nro_dots = 0;
				}

			}
			else
			{
				itemSync.Icon = "sync1.png";
				itemSyncLabel.Text = textLabelSync();
				App.runSynchronization = false;

			}
			// Returning the flag keeps the timer going during a sync and stops it on the first
			// tick after the sync ends.
			return App.statusSynchronization;
		}

		public string textLabelSync()
        {
			string textLabel = string.Empty;
			// While a sync is running the label is left empty; otherwise it shows Global.lastSync
			// for the user.
			if (!App.runSynchronization)
			{
				if (!App.runSynchronization)
				{
					textLabel = Global.lastSync(currentUser);
				}

				return textLabel;
			}
			else
			{
				return textLabel;
			}
		}

	}


}
