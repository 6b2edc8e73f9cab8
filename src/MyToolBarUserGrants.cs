/*
 * Puts the user's email address into another page's toolbar as a single item, keeping the user and
 * navigation that were passed in.
 */
using Xamarin.Forms;

namespace SyreLin
{
	class MyToolBarUserGrants : ContentPage
	{
		public INavigation Navigation { get; set; }
		User currentUser = null;

		IServices _services = DependencyService.Get<IServices>(DependencyFetchTarget.GlobalInstance);

		public ToolbarItem itemSync = new ToolbarItem();
		public ToolbarItem itemSyncLabel = new ToolbarItem();
		public ToolbarItem itemMultiuser = new ToolbarItem();
		public ToolbarItem itemOnline = new ToolbarItem();

		public MyToolBarUserGrants(User user,ContentPage currentPage, INavigation navigation)
        {
			currentUser = user;
			Navigation = navigation;
			itemSyncLabel.Text = user.email_address;

			// Acts on the page passed in, not on this ContentPage's own toolbar.
			currentPage.ToolbarItems.Add(itemSyncLabel);

		}

	}
}
