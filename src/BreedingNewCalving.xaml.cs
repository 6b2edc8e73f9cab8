/*
 * Sets only the page's fixed title, "New Calving", in the large named font size and keeps the
 * given user.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace SyreLin
{
    public partial class BreedingNewCalving : ContentPage
    {
        User currentUser;
        
        public BreedingNewCalving(User user)
        {
            InitializeComponent();
            currentUser = user;
            labelTitle.Text = "New Calving";
            labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));
        }
    }
}
