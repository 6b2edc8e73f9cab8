/*
 * Shows one animal control record. Captions are translated in the constructor, while the record's
 * values are copied from the AnimalControl object into labels in OnAppearing each time the page
 * becomes visible. Action tiles are built in code with Classes.Styles and wired through tap
 * recognizers. Which tiles appear depends on the user grant for the AnimalControl feature between
 * the shown user and the logged-in user: write permission adds Edit and the new-detail tile, and
 * read permission adds the tile that lists the control's animals. Home pops this page.
 */
using SQLite;
using System.Collections.Generic;
using System;
using Xamarin.Forms;
namespace SyreLin
{
	public partial class AnimalControlShow : ContentPage
    {
        User currentUser;
        AnimalControl currentAnimalControl;
        string language;
        /// <summary>
        /// Captured when the page is created; used with currentUser.id to look up the grant that
        /// decides which actions are offered.
        /// </summary>
        User globalUser = Global.globalCurrentUser;

        public AnimalControlShow(AnimalControl animalControl, User user)
		{
			InitializeComponent ();

            currentAnimalControl = animalControl;
            currentUser = user;
            language = currentUser.language;

            using (var dataAccess = new DataAccess())
            {

                /*INICIO TITLE */
                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                // This heading is overwritten by the control's name at the end of the constructor
                // and again in OnAppearing, so the translated text does not remain on screen.
                string strtitle = dataAccess.GetTranslationText(language, "animal_controls.new.heading");
                if (strtitle == string.Empty) { labelTitle.Text = "New milking"; }
                else { labelTitle.Text = strtitle; }
                /*FIN TITLE */

                /*INICIO LABELS */
                string comments = dataAccess.GetTranslationText(language, "animal_controls.comments");
                // Each caption below uses its translation when one exists for the language, and an
                // English default when GetTranslationText returns an empty string.
                if (comments == string.Empty) { labelComments.Text = "Comments"; }
                else { labelComments.Text = comments; }

                string date = dataAccess.GetTranslationText(language, "animal_controls.date");
                if (date == string.Empty) { labelDate.Text = "Date"; }
                else { labelDate.Text = date; }

                string inCharge = dataAccess.GetTranslationText(language, "animal_controls.in_charge");
                if (inCharge == string.Empty) { labelInCharge.Text = "In charge"; }
                else { labelInCharge.Text = inCharge; }

                string unit = dataAccess.GetTranslationText(language, "animal_controls.unit");
                if (unit == string.Empty) { labelUnit.Text = "Unit"; }
                else { labelUnit.Text = unit; }

                string animalLabel = dataAccess.GetTranslationText(language, "animal_controls.collection.heading.animals");
                if (animalLabel == string.Empty) { labelAnimals.Text = "animals"; }
                else { labelAnimals.Text = animalLabel; }

                string averageLabel = dataAccess.GetTranslationText(language, "animal_controls.collection.heading.average");

                if (averageLabel == string.Empty) { labelAverage.Text = "average"; }
                else { labelAverage.Text = averageLabel; }
                /*FIN LABELS */

                /*INICIO BUTTONS*/
                Classes.Styles styles = new Classes.Styles();

                //boton 1 home
                string strhome = "Home";

                // stackLayoutSmall builds a tile from an image file, a caption and two colors; the
                // Home caption is a fixed English string, not a translation.
                var stackHome = styles.stackLayoutSmall("home2.png", strhome, "#380F00", "#FFFFFF");
                stackButtons.Children.Add(stackHome);

                var tapGestureRecognizerHome = new TapGestureRecognizer();
                tapGestureRecognizerHome.Tapped += (s, e) => OnStackHome();
                stackHome.GestureRecognizers.Add(tapGestureRecognizerHome);


                //boton 2 edit
                StackLayout stackModify = new StackLayout();

                // The grant is fetched once and serves both the write-dependent and the
                // read-dependent tiles; a null grant leaves only Home and the blank tile.
                var userGrant = dataAccess.GetUserGrantByFeature(currentUser.id, globalUser.id, "AnimalControl");
                if (userGrant != null && userGrant.write_permission == true)
                {
                    string strEdit = dataAccess.GetTranslationText(language, "hobo.show.edit_link");
                    if (strEdit == string.Empty) { strEdit = "Edit"; }

                    stackModify = styles.stackLayoutSmall("modify.png", strEdit, "#EC6608", "#FFFFFF");
                    stackButtons.Children.Add(stackModify);

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) => OnStackEdit();
                    stackModify.GestureRecognizers.Add(tapGestureRecognizer);


                    //boton 3 esei
                    string strNewControl = dataAccess.GetTranslationText(language, "control_details.actions.create");
                    if (strNewControl == string.Empty) { strNewControl = "Create milking detail record"; }

                    var stackAdd = styles.stackLayoutSmall("control.png", strNewControl, "#A0B036", "#FFFFFF");
                    stackButtons1.Children.Add(stackAdd);

                    var tapGestureRecognizerEsei = new TapGestureRecognizer();
                    tapGestureRecognizerEsei.Tapped += (s, e) => OnStackNewDetail();
                    stackAdd.GestureRecognizers.Add(tapGestureRecognizerEsei);
                }
                else {
                    // Without write permission, an empty tile in the Edit color takes the Edit
                    // slot, so stackButtons still gets a second child.
                    stackModify = styles.stackLayoutSmall("", "", "#EC6608", "#FFFFFF");
                    stackButtons.Children.Add(stackModify);
                }


                //boton 4 inventario
                if (userGrant != null && userGrant.read_permission == true)
                {
                    string strInventory = dataAccess.GetTranslationText(language, "animal_controls.collection.heading.other");

                    if (strInventory == string.Empty) { strInventory = "Milking details"; }

                    var stackInventory = styles.stackLayoutBig(strInventory, "", "#84A225");
                    // The big tile gets a fixed height of 150 and, when tapped, opens the animals
                    // of this control.
                    stackInventory.HeightRequest = 150;
                    stackButtons2.Children.Add(stackInventory);

                    var tapGestureRecognizerInventory = new TapGestureRecognizer();
                    tapGestureRecognizerInventory.Tapped += (s, e) => OnStackViewAnimals();
                    stackInventory.GestureRecognizers.Add(tapGestureRecognizerInventory);
                }
            }
            // The record's name replaces the translated heading set above.
            labelTitle.Text = animalControl.name;
            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

        }

        async void OnStackViewAnimals()
        {
            //pasa el control seleccionado para mostrar sus animales asociados
            using (var dataAccess = new DataAccess())
            {
                await Navigation.PushAsync(new AnimalControlAnimals(currentUser, currentAnimalControl));
            }
        }

        async void OnStackHome()
        {
            // Pops this page off the navigation stack, returning to whichever page pushed it.
            await Navigation.PopAsync();
        }

        async void OnStackEdit()
        {
            await Navigation.PushAsync(new AnimalControlEdit(currentAnimalControl, currentUser));
        }

        async void OnStackNewDetail()
        {
            try
            {
                List<Animal> animals = new List<Animal>();
                List<Herd> herds = new List<Herd>();

                using (var dataAccess = new DataAccess())
                {
                    // The new-detail page receives every animal and herd of the user's app as
                    // lists loaded here before navigation.
                    animals = dataAccess.GetAnimalsApp(currentUser.idApp);
                    herds = dataAccess.GetHerdsApp(currentUser.idApp);
                }

                await Navigation.PushAsync(new ControlDetailNew(currentAnimalControl, currentUser, animals, herds));

            }
            catch(Exception ex)
            {
                // Any failure while loading or navigating is shown as an alert with the exception
                // message, instead of escaping this async void method, where no caller could await
                // it.
                string errorex = ex.Message;
                await DisplayAlert("Error", errorex, "Ok");
            }


        }

        /// <summary>
        /// Performs the same loading and navigation as OnStackNewDetail, but without the try/catch,
        /// so an exception here is not turned into an alert.
        /// </summary>
        async void ButtonNewControlDetail_Clicked(object sender, System.EventArgs e)
        {
            List<Animal> animals = new List<Animal>();
            List<Herd> herds = new List<Herd>();

            using (var dataAccess = new DataAccess())
            {
                animals = dataAccess.GetAnimalsApp(currentUser.idApp);
                herds = dataAccess.GetHerdsApp(currentUser.idApp);
            }

            await Navigation.PushAsync(new ControlDetailNew(currentAnimalControl, currentUser, animals, herds));
        }

        /// <summary>
        /// Values are read here rather than in the constructor, so they are refreshed each time the
        /// page becomes visible, for example after returning from edit.
        /// </summary>
        protected override void OnAppearing()
        {
            labelTitle.Text = currentAnimalControl.name;
            // Count, average and total use default ToString formatting, with no rounding applied
            // here.
            labelAnimalsValue.Text = currentAnimalControl.cantAnimals.ToString();
            labelAverageValue.Text = currentAnimalControl.avgLts.ToString();
            labelTotalValue.Text = currentAnimalControl.sumLts.ToString();

            // Gives the full month name, a two-digit day and a four-digit year; the month name
            // follows the current culture.
            labelDateValue.Text = currentAnimalControl.date.ToString("MMMM dd, yyyy");

            labelCommentsValue.Text = currentAnimalControl.comments;
            labelInChargeValue.Text = currentAnimalControl.in_charge;

            labelUnitValue.Text = currentAnimalControl.unit;
            // A null or empty unit falls back to the caption Lts. for the total; otherwise the
            // unit itself labels the total.
            if (currentAnimalControl.unit == string.Empty || currentAnimalControl.unit == null)
            {
                labelTotal.Text = "Lts.";
            }
            else
            {
                labelTotal.Text = currentAnimalControl.unit;
            }
            


        }
	}
}
