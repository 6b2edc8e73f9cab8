using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class GeneticResourceIndex : ContentPage
    {
        private User currentUser;
        private string language;
        private List<GeneticResource> listGenetics;

        /// <summary>
        /// Read once when the page is built, so a later change to the global user is not seen here.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;

        // Constructor
        public GeneticResourceIndex(User user, List<GeneticResource> genetics)
        {
            // Page initialization
            InitializeComponent();

            // Current user
            currentUser = user;
            language = currentUser.language;

            // List of genetics
            listGenetics = genetics;

            // Set language text from database
            using (DataAccess da = new DataAccess())
            {
                // Dynamic font size
                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                // Text
                string textTitle = da.GetTranslationText(language, "genetic_resources.index.heading");
                // An empty translation falls back to the English literal. The same rule applies to
                // the button text.
                if (textTitle == string.Empty)
                {
                    labelTitle.Text = "Genetic Resources";
                }
                else
                {
                    labelTitle.Text = textTitle;
                }
                string textNewGenetic = da.GetTranslationText(language, "genetic_resources.new.heading");
                if (textNewGenetic == string.Empty)
                {
                    buttonGeneticResourceNew.Text = "New genetic resource";
                }
                else
                {
                    buttonGeneticResourceNew.Text = textNewGenetic;
                }

                // Get permissions
                UserGrant grant = da.GetUserGrantByFeature(currentUser.id, globalUser.id, "GeneticResource");

                // Default view state
                if (grant != null)
                {
                    // Only an explicit write grant shows the button. A missing grant or a
                    // read-only grant hides it.
                    if (grant.write_permission == true)
                    {
                        buttonGeneticResourceNew.IsVisible = true;
                    }
                    else
                    {
                        buttonGeneticResourceNew.IsVisible = false;
                    }
                }
                else
                {
                    buttonGeneticResourceNew.IsVisible = false;
                }
            }

            // Button event
            buttonGeneticResourceNew.Clicked += ButtonGeneticResourceNew_Clicked;

            // ListView item selection event
            listGeneticResources.ItemSelected += ListGeneticResources_ItemSelected;
        }

        // Event triggered when new genetic button is clicked
        private async void ButtonGeneticResourceNew_Clicked(object sender, EventArgs e)
        {
            // Go to GeneticResourceNew page
            await Navigation.PushAsync(new GeneticResourceNew(currentUser));
        }

        // Event triggered when genetic has been selected
        private async void ListGeneticResources_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Ignore a cleared selection
            if (e.SelectedItem == null)
            {
                // A null SelectedItem comes from clearing the selection in OnAppearing, so nothing
                // is pushed and the cast below is never reached with null.
                return;
            }

            // Go to GeneticResourceShow page
            await Navigation.PushAsync(new GeneticResourceShow((GeneticResource)e.SelectedItem, currentUser), true);
        }

        // Event triggered when the page appears
        // Update list of genetics and set the SelectedItem to null
        protected override void OnAppearing()
        {
            // Update list of genetics
            using (DataAccess da = new DataAccess())
            {
                // The list is reloaded on every appearance, so records added or changed on pushed
                // pages show on return. The list passed to the constructor is replaced before it
                // is ever shown.
                listGenetics = da.GetGeneticsAppAndValbetra(currentUser.idApp, currentUser.id);
            }
            listGeneticResources.ItemsSource = listGenetics;

            // Set the SelectedItem to null
            if (listGeneticResources != null)
            {
                // Clearing the selection lets the same row be tapped again after returning, since
                // ItemSelected fires only when the selection changes. It also raises ItemSelected
                // with a null item.
                listGeneticResources.ClearValue(ListView.SelectedItemProperty);
            }
        }
    }
}
