/*
 * Page built for a user that shows a fixed Spanish offline notice and a premium prompt.
 */
using Plugin.Connectivity;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using SQLite.Net;

namespace SyreLin
{
    public partial class Premium_required : ContentPage
    {
        User currentUser;
        public Premium_required(User user)
        {
            this.currentUser = user;
            // The labels exist only after InitializeComponent, so their texts are set after this
            // call.
            InitializeComponent();
            using (var da = new DataAccess())
            {
                labelOffline.Text = "SIN CONEXIÓN";
                labelTitle.Text = "Mejore su producción junto a Valbetra.com Premium navegando de manera OFFLINE";
            }
        }
    }
}
