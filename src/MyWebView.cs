/*
 * Subclasses the Xamarin.Forms WebView, adding only an empty constructor.
 */
using Xamarin.Forms;

namespace SyreLin
{
    public class MyWebView: WebView
    {
        public MyWebView()
        {

        }
    }
}
