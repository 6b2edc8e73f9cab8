/*
 * Opens a WebView on the server's link page for the given ad_id, with screen=front_app in the
 * query.
 */
using Xamarin.Forms;

namespace SyreLin
{
	public partial class VersionsWeb: ContentPage
	{

		User currentUser = null;

		public VersionsWeb(User user, string ad_id)
		{
			InitializeComponent();

			currentUser = user;

			string url_web_view_front = Global.server + "/link/"+ad_id+"?screen=front_app";

			webViewVersions.Source = url_web_view_front;

		}

	}
}
