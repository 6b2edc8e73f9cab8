/*
 * Lets the user move one animal to another herd by tapping a tile. The constructor lays out one
 * tile per herd in the given list, skipping the animal's current herd, two tiles to a row of
 * gridMain. Tapping a tile calls OnStackHerd, which writes the new herd ids and a UTC update time
 * onto the same Animal object, saves it through UpdateAnimal and pops back. NewButton_Clicked
 * makes the same move from a button whose CommandParameter holds the herd id.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyreLin
{
    public partial class AnimalMoveHerd : ContentPage
    {
        User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// These two are set only when the page's user differs from the global signed-in user, that
        /// is, under a user grant.
        /// </summary>
        string user_grant_email = String.Empty;
        int user_grant_id = 0;

        User currentUser;
        Animal currentAnimal;
        List <Herd> listHerds;
        String language;
        

        public AnimalMoveHerd(User user, Animal animal, List<Herd> herds)
        {
            InitializeComponent();
            currentAnimal = animal;
            currentUser = user;
            language = currentUser.language;

            // Overwrite user info in case of a user grant
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            using (DataAccess data = new DataAccess()) {
                String transTitle = data.GetTranslationText(language, "animals.show.destination_herd_title");
                if (transTitle == String.Empty)
                {
                    labelTitle.Text = "Choose the destination herd";
                }
                else
                {
                    labelTitle.Text = transTitle;
                }
            }
            
            // The grid is built from this list once, here in the constructor.
            listHerds = herds;

            int column = 0;
            int row = 0;

            foreach (var herd in listHerds)
            {
                // The animal's own herd is matched by idApp and left out, so it cannot be picked
                // as the destination and takes no grid cell.
                if (herd.idApp != currentAnimal.herd_idApp)
                {
                    // Each tile stacks the herd name above an 80 by 80 icon, loaded from the file
                    // named in herd.icon, on a light background.
                    Image img = new Image
                    {
                        Aspect = Aspect.AspectFit,
                    };

                    img.Source = ImageSource.FromFile(herd.icon);
                    img.VerticalOptions = LayoutOptions.Center;
                    img.HorizontalOptions = LayoutOptions.Center;
                    img.WidthRequest = 80;
                    img.HeightRequest = 80;

                    var stackImg = new StackLayout();
                    stackImg.HorizontalOptions = LayoutOptions.Center;
                    stackImg.VerticalOptions = LayoutOptions.Center;
                    stackImg.Padding = new Thickness(5, 10, 5, 5);
                    stackImg.Children.Add(img);

                    var labelNamePerson = new Label();
                    labelNamePerson.HorizontalOptions = LayoutOptions.Center;
                    labelNamePerson.TextColor = Color.Black;
                    labelNamePerson.FontSize = 13;
                    labelNamePerson.Text = herd.name;

                    var stackLabelNamePerson = new StackLayout();
                    stackLabelNamePerson.Padding = new Thickness(0, 10, 0, 0);
                    stackLabelNamePerson.HorizontalOptions = LayoutOptions.Center;
                    stackLabelNamePerson.HeightRequest = 30;
                    stackLabelNamePerson.Children.Add(labelNamePerson);



                    var stackBtn = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical
                };

                        stackBtn.HorizontalOptions = LayoutOptions.FillAndExpand;
                        stackBtn.BackgroundColor = Color.FromHex("#EEF0DB");
                     
                        stackBtn.Children.Add(stackLabelNamePerson);
                        stackBtn.Children.Add(stackImg);

                        // Tiles fill column 0 and then column 1, then move to the next row; three
                        // eligible herds land at row 0 column 0, row 0 column 1 and row 1 column
                        // 0.
                        Grid.SetRow(stackBtn, row);
                        Grid.SetColumn(stackBtn, column);
                        gridMain.Children.Add(stackBtn);

                        var tapGestureRecognizer = new TapGestureRecognizer();
                        // Each foreach iteration has its own herd variable, so each tile's handler
                        // moves the animal to that tile's herd.
                        tapGestureRecognizer.Tapped += (s, e) => {
                        OnStackHerd(herd);
                    };
                        stackBtn.GestureRecognizers.Add(tapGestureRecognizer);

                        if (column == 0)
                        {
                            column = column + 1;
                        }
                        else
                        {
                            column = 0;
                            row = row + 1;
                        }
                    

                }

                
            }
        }

        async void OnStackHerd(Herd herd)
        {
            try {
                // The Animal object passed in by the caller is changed in place before saving, so
                // any page holding the same object sees the new herd.
                currentAnimal.herd_id = herd.id;
                currentAnimal.herd_idApp = herd.idApp;
                currentAnimal.updatedAtApp = DateTime.UtcNow;
                using (DataAccess data = new DataAccess())
                {
                    data.UpdateAnimal(currentAnimal);
                    await Navigation.PopAsync(true);
                }
            }
            catch (Exception e)
            {
                // Any failure while saving or navigating is shown as an alert, and the page stays
                // open.
                String message = e.Message;
                await DisplayAlert("Error", message, "Ok");
            }
        }

        async void NewButton_Clicked(System.Object sender)
        {
            try {
                // The CommandParameter is read as text and parsed as the destination herd id; a
                // value that is not a number throws and ends in the alert below.
                var data_animal_move = ((Button)sender).CommandParameter;

                currentAnimal.herd_id = Int32.Parse(data_animal_move.ToString());
                currentAnimal.updatedAtApp = DateTime.UtcNow;

                Herd herdDestination;
                using (DataAccess data = new DataAccess()) {
                    // herd_idApp is copied from the herd found by that id; if none is found,
                    // herd_idApp keeps its old value while herd_id changes.
                    herdDestination = data.GetHerd(currentAnimal.herd_id);
                    if (herdDestination != null) {
                        currentAnimal.herd_idApp = herdDestination.idApp;
                    }
                    data.UpdateAnimal(currentAnimal);
                }
                await Navigation.PopAsync(true);
            }
            catch (Exception e)
            {
                String message = e.Message;
                await DisplayAlert("Error", message, "Ok");
            }
        }

    }
}
