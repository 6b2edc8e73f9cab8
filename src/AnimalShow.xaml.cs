/*
 * Shows one animal's detail page and the actions that can be started from it. The constructor
 * builds seven tappable action tiles and sets the label captions, using
 * DataAccess.GetTranslationText for the user's language and falling back to English when a lookup
 * returns an empty string. OnAppearing then reloads the herd and the AnimalDetail. It fills the
 * value labels and the alert rows, and rebuilds the heat, weighing and health-event histories. Six
 * of the seven tile handlers ask DataAccess for a UserGrant on a named feature between currentUser
 * and the global user, and push the next page only when write_permission is true; the milk handler
 * has no such check. The handlers and OnAppearing read fields the constructor sets, such as
 * language, msgPermission and the two row captions, so those values exist only if the constructor
 * reached the lines that set them.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;

namespace SyreLin
{
    public partial class AnimalShow : ContentPage
    {
        /// <summary>
        /// The animal passed to the constructor. OnAppearing reads every displayed value and
        /// history list from it, and each tile handler except the milk one passes it on to the page
        /// it opens.
        /// </summary>
        private Animal currentAnimal;
        /// <summary>
        /// Starts as an empty Herd and is replaced by getHerdApp in the constructor and again in
        /// each OnAppearing, so it can become null. Its exist_animal_control and weight_management
        /// flags decide whether the days-in-milk and last-weight rows appear.
        /// </summary>
        private Herd currentHerd = new Herd();
        /// <summary>
        /// Reloaded on every OnAppearing from GetAnimalDetail. When it comes back null, the whole
        /// alert section is skipped, including the clearing of stackAlerts, so the rows from the
        /// previous appearance stay on screen.
        /// </summary>
        private AnimalDetail currentAnimalDetail;
        /// <summary>
        /// The user whose data the page shows. Its id is the first argument of every grant lookup,
        /// its language picks the translations and its dateFormat formats every date on the page.
        /// </summary>
        private User currentUser;
        /// <summary>
        /// Read from Global.globalCurrentUser once, when the page object is created. Its id is
        /// compared with currentUser.id and is passed as the second argument of each grant lookup.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// Set, together with user_grant_id, only when currentUser and globalUser have different
        /// ids. Otherwise the email stays empty and the id keeps its default of 0.
        /// </summary>
        private string user_grant_email = string.Empty;
        /// <summary>
        /// This is a field initializer, so the IScreenData service is queried before the
        /// constructor body runs. The constructor halves this width to size three layout rows.
        /// </summary>
        private int screenWidth = DependencyService.Get<IScreenData>().widthScreen();
        /// <summary>
        /// Copied from currentUser.language in the constructor before any lookup. Every translation
        /// lookup in the constructor and in OnAppearing uses it.
        /// </summary>
        private string language;
        private string yesText;
        private string noText;
        /// <summary>
        /// Written by OnAppearing just before the last-weight row is built. It holds the detail's
        /// last weight text, or "0" when that text is null or empty.
        /// </summary>
        private string weight;
        private string days;
        /// <summary>
        /// The text of every denied-permission alert. It is set only if the constructor reaches its
        /// lookup, so an exception earlier in the constructor leaves it null when a handler shows
        /// it.
        /// </summary>
        private string msgPermission;
        private int user_grant_id;
        /// <summary>
        /// This and last_weight_text are the captions of the two information rows that OnAppearing
        /// builds. They are loaded once in the constructor and only read afterwards.
        /// </summary>
        private string days_in_milk_text;
        private string last_weight_text;

        /// <summary>
        /// Stores the user and animal, loads the herd, sizes the layout rows, then builds the
        /// action tiles and captions. Order matters here: currentUser and language must be assigned
        /// before the first translation lookup, and currentAnimal before the herd lookup, which
        /// reads its herd_idApp.
        /// </summary>
        public AnimalShow(Animal animal, AnimalDetail animal_detail, User user)
        {
            // Any exception stops the rest of the setup at the point where it is thrown. Tiles and
            // labels that were already created remain, and the constructor still returns normally.
            try
            {
                InitializeComponent();
                currentUser = user;
                language = currentUser.language;
                currentAnimal = animal;
                // DataAccess is disposable, and each using block opens its own instance. This one
                // is closed after the herd lookup, before the second instance below is opened for
                // the translations.
                using (DataAccess data = new DataAccess())
                {
                    currentHerd = data.getHerdApp(currentAnimal.herd_idApp);
                }
                // When getHerdApp returns null, the icon and both herd labels keep their XAML
                // values. OnAppearing later fills the herd labels from the animal's herd_name
                // either way.
                if(currentHerd != null)
                {
                    imageAnimal.Source = currentAnimal.animal_icon;
                    labelAnimalHerdValue.Text = currentHerd.name;
                    labelHerd.Text = currentHerd.name;
                }
                // Records which user the page was opened for whenever that user is not the global
                // one.
                if (currentUser.id != globalUser.id)
                {
                    user_grant_email = currentUser.email_address;
                    user_grant_id = currentUser.id;
                }
                // Three rows named in the XAML, each half the screen width. The division is
                // integer division, so a width of 721 gives 360 for each row.
                row1.Height = screenWidth / 2;
                row2.Height = screenWidth / 2;
                row3.Height = screenWidth / 2;
                using (DataAccess dataAccess = new DataAccess())
                {
                    // Every tile is built the same way. The caption is translated, with an English
                    // fallback when the result is empty. stackLayoutSmall then builds the tile
                    // from the image name, caption, background colour and text colour. The tile is
                    // placed in gridButtons by row and column, and a tap recognizer that calls its
                    // handler is attached. Rows 0 to 2 hold two tiles each; row 3 holds only the
                    // breeding tile.
                    Classes.Styles styles = new Classes.Styles();
                    var labeltext = dataAccess.GetTranslationText(language, "animals.show.move_herd_menu");
                    if (labeltext == string.Empty) { labeltext = "Move this animal to another herd"; }
                    // Despite its variable name, this is the move-herd tile at row 0, column 0.
                    // Its tap calls OnStackMoveHerd, not OnStackAddBreeding.
                    StackLayout stackLayoutBreeding = styles.stackLayoutSmall("move.png", labeltext, "#EC6608", "#FFFFFF");
                    Grid.SetRow(stackLayoutBreeding, 0);
                    Grid.SetColumn(stackLayoutBreeding, 0);
                    gridButtons.Children.Add(stackLayoutBreeding);
                    var tapGestureRecognizerBreeding = new TapGestureRecognizer();
                    // The lambdas ignore the sender and arguments. The handlers are async void, so
                    // a tap returns at once while the grant check and navigation continue in the
                    // background.
                    tapGestureRecognizerBreeding.Tapped += (s, e) =>
                    {
                        OnStackMoveHerd();
                    };
                    stackLayoutBreeding.GestureRecognizers.Add(tapGestureRecognizerBreeding);
                    var labeltextMilk = dataAccess.GetTranslationText(language, "animals.show.add_milk");
                    if (labeltextMilk == string.Empty) { labeltextMilk = "Add Milk"; }
                    // The milk tile sits at row 0, column 1. Its handler is the only one that
                    // opens a page without a grant check.
                    StackLayout stackLayoutMilk = styles.stackLayoutSmall("control.png", labeltextMilk, "#EC6608", "#FFFFFF");
                    Grid.SetRow(stackLayoutMilk, 0);
                    Grid.SetColumn(stackLayoutMilk, 1);
                    gridButtons.Children.Add(stackLayoutMilk);
                    var tapGestureRecognizerMilk = new TapGestureRecognizer();
                    tapGestureRecognizerMilk.Tapped += (s, e) =>
                    {
                        OnStackAddMilk();
                    };
                    stackLayoutMilk.GestureRecognizers.Add(tapGestureRecognizerMilk);
                    var labeltextWeight = dataAccess.GetTranslationText(language, "animals.show.add_weight");
                    if (labeltextWeight == string.Empty) { labeltextWeight = "Add Weight"; }
                    // The weight tile sits at row 1, column 0 and leads to OnStackAddWeight, which
                    // checks the "Weighing" feature.
                    StackLayout stackLayoutWeight = styles.stackLayoutSmall("weighing1.png", labeltextWeight, "#380F00", "#FFFFFF");
                    Grid.SetRow(stackLayoutWeight, 1);
                    Grid.SetColumn(stackLayoutWeight, 0);
                    gridButtons.Children.Add(stackLayoutWeight);
                    var tapGestureRecognizerWeight = new TapGestureRecognizer();
                    tapGestureRecognizerWeight.Tapped += (s, e) =>
                    {
                        OnStackAddWeight();
                    };
                    stackLayoutWeight.GestureRecognizers.Add(tapGestureRecognizerWeight);

                    var labeltextHealth = dataAccess.GetTranslationText(language, "animals.show.add_health");
                    if (labeltextHealth == string.Empty) { labeltextHealth = "Add Health"; }
                    // Captioned as health, this tile at row 1, column 1 calls OnStackAddMedicine,
                    // which checks the "AnimalEvent" feature.
                    StackLayout stackLayoutHealth = styles.stackLayoutSmall("health.png", labeltextHealth, "#E1C659", "#FFFFFF");
                    Grid.SetRow(stackLayoutHealth, 1);
                    Grid.SetColumn(stackLayoutHealth, 1);
                    gridButtons.Children.Add(stackLayoutHealth);
                    var tapGestureRecognizerHealth = new TapGestureRecognizer();
                    tapGestureRecognizerHealth.Tapped += (s, e) =>
                    {
                        OnStackAddMedicine();
                    };
                    stackLayoutHealth.GestureRecognizers.Add(tapGestureRecognizerHealth);

                    var labeltextHeat = dataAccess.GetTranslationText(language, "animals.show.add_heat");
                    if (labeltextHeat == string.Empty) { labeltextHeat = "Add Heat"; }
                    // The heat tile sits at row 2, column 0 and checks the "Heat" feature before
                    // opening HeatNew.
                    StackLayout stackLayoutHeat = styles.stackLayoutSmall("heat.png", labeltextHeat, "#6FB896", "#FFFFFF");
                    Grid.SetRow(stackLayoutHeat, 2);
                    Grid.SetColumn(stackLayoutHeat, 0);
                    gridButtons.Children.Add(stackLayoutHeat);
                    var tapGestureRecognizerHeat = new TapGestureRecognizer();
                    tapGestureRecognizerHeat.Tapped += (s, e) =>
                    {
                        OnStackAddHeat();
                    };
                    stackLayoutHeat.GestureRecognizers.Add(tapGestureRecognizerHeat);

                    var labeltextEdit = dataAccess.GetTranslationText(language, "users.edit");
                    if (labeltextEdit == string.Empty) { labeltextEdit = "Edit"; }
                    // The edit tile sits at row 2, column 1. It shares the "Animal" feature check
                    // with the move-herd tile.
                    StackLayout stackLayoutEdit = styles.stackLayoutSmall("modify.png", labeltextEdit, "#380F00", "#FFFFFF");
                    Grid.SetRow(stackLayoutEdit, 2);
                    Grid.SetColumn(stackLayoutEdit, 1);
                    gridButtons.Children.Add(stackLayoutEdit);
                    var tapGestureRecognizerEdit = new TapGestureRecognizer();
                    tapGestureRecognizerEdit.Tapped += (s, e) =>
                    {
                        OnStackEdit();
                    };
                    stackLayoutEdit.GestureRecognizers.Add(tapGestureRecognizerEdit);

                    var labeltextAddBreeding = dataAccess.GetTranslationText(language, "breedings.new");
                    if (labeltextAddBreeding == string.Empty) { labeltextAddBreeding = "Add Breeding"; }
                    // The only tile in row 3, placed in column 0, so column 1 of that row stays
                    // empty.
                    StackLayout stackLayoutAddBreeding = styles.stackLayoutSmall("breeding.png", labeltextAddBreeding, "#6FB896", "#FFFFFF");
                    Grid.SetRow(stackLayoutAddBreeding, 3);
                    Grid.SetColumn(stackLayoutAddBreeding, 0);
                    gridButtons.Children.Add(stackLayoutAddBreeding);
                    var tapGestureRecognizerAddBreeding = new TapGestureRecognizer();
                    tapGestureRecognizerAddBreeding.Tapped += (s, e) =>
                    {
                        OnStackAddBreeding();
                    };
                    stackLayoutAddBreeding.GestureRecognizers.Add(tapGestureRecognizerAddBreeding);

                    // Unlike the captions further down, these texts go into fields. msgPermission
                    // is read by the grant checks, and the last two are read by OnAppearing when
                    // it builds the information rows.
                    yesText = dataAccess.GetTranslationText(language, "hobo.boolean_yes");
                    if (yesText == string.Empty) { yesText = "Yes"; }

                    msgPermission = dataAccess.GetTranslationText(language, "hobo.messages.permission_denied");
                    if (msgPermission == string.Empty) { msgPermission = " Permission Denied"; }


                    noText = dataAccess.GetTranslationText(language, "hobo.boolean_no");
                    if (noText == string.Empty) { noText = "No"; }

                    last_weight_text = dataAccess.GetTranslationText(language, "animals.index.card.last_weight");
                    if (last_weight_text == string.Empty) { last_weight_text = "Last Weight"; }

                    days_in_milk_text = dataAccess.GetTranslationText(language, "animals.lactancy");
                    if (days_in_milk_text == string.Empty) { days_in_milk_text = "Days in Milk."; }

                    // From here on, each translated text is written straight to a label defined in
                    // the XAML, and the English text is used when the lookup returns an empty
                    // string.
                    var labelTextActions = dataAccess.GetTranslationText(language, "breedings.show.possible_actions");
                    if (labelTextActions == string.Empty) { labelPossibleActions.Text = "Possible actions"; }
                    else { labelPossibleActions.Text = labelTextActions; }

                    var labelTextRpNumber = dataAccess.GetTranslationText(language, "animals.rp_number");
                    if (labelTextRpNumber == string.Empty) { labelAnimalRpNumber.Text = "Rp number"; }
                    else { labelAnimalRpNumber.Text = labelTextRpNumber; }

                    var labelTextName = dataAccess.GetTranslationText(language, "animals.long_name");
                    if (labelTextName == string.Empty) { labelAnimalName.Text = "Name"; }
                    else { labelAnimalName.Text = labelTextName; }

                    var labelTextSpeciesType = dataAccess.GetTranslationText(language, "animals.species_type");
                    if (labelTextSpeciesType == string.Empty) { labelSpeciesType.Text = "Species Type"; }
                    else { labelSpeciesType.Text = labelTextSpeciesType; }

                    var labelTextBreed = dataAccess.GetTranslationText(language, "animals.breed");
                    if (labelTextBreed == string.Empty) { labelBreed.Text = "Breed"; }
                    else { labelBreed.Text = labelTextBreed; }

                    var labelTextBirthDate = dataAccess.GetTranslationText(language, "animals.birth_date");
                    if (labelTextBirthDate == string.Empty) { labelBirthDate.Text = "BirthDate"; }
                    else { labelBirthDate.Text = labelTextBirthDate; }

                    var labelTextBirthWeight = dataAccess.GetTranslationText(language, "animals.birth_weight");
                    if (labelTextBirthWeight == string.Empty) { labelBirthWeight.Text = "Birth weight"; }
                    else { labelBirthWeight.Text = labelTextBirthWeight; }

                    var labelTextCategory = dataAccess.GetTranslationText(language, "animals.category");
                    if (labelTextCategory == string.Empty) { labelCategory.Text = "Category"; }
                    else { labelCategory.Text = labelTextCategory; }

                    var labelTextAge = dataAccess.GetTranslationText(language, "animals.age");
                    if (labelTextAge == string.Empty) { labelAge.Text = "Age"; }
                    else { labelAge.Text = labelTextAge; }

                    var labelTextRpDam = dataAccess.GetTranslationText(language, "animals.rp_dam");
                    if (labelTextRpDam == string.Empty) { labelRpDam.Text = "RP Dam"; }
                    else { labelRpDam.Text = labelTextRpDam; }

                    var labelTextDamName = dataAccess.GetTranslationText(language, "animals.dam_name");
                    if (labelTextDamName == string.Empty) { labelDamName.Text = "Dam name"; }
                    else { labelDamName.Text = labelTextDamName; }

                    var labelTextRpSire = dataAccess.GetTranslationText(language, "animals.rp_sire");
                    if (labelTextRpSire == string.Empty) { labelRpSire.Text = "RP Sire"; }
                    else { labelRpSire.Text = labelTextRpSire; }

                    var labelTextSireName = dataAccess.GetTranslationText(language, "animals.sire_name");
                    if (labelTextSireName == string.Empty) { labelSireName.Text = "Sire name"; }
                    else { labelSireName.Text = labelTextSireName; }

                    var labelTextConditions = dataAccess.GetTranslationText(language, "animals.bcs_index");
                    if (labelTextConditions == string.Empty) { labelConditions.Text = "Body condition score"; }
                    else { labelConditions.Text = labelTextConditions; }

                    var labelTextRfidTag = dataAccess.GetTranslationText(language, "animals.rfid_tag");
                    if (labelTextRfidTag == string.Empty) { labelRfidTag.Text = "RFID tag"; }
                    else { labelRfidTag.Text = labelTextRfidTag; }

                    var labelTextAnimalHerd = dataAccess.GetTranslationText(language, "charts.animal_control.total_average.herd");
                    if (labelTextAnimalHerd == string.Empty) { labelAnimalHerd.Text = "Herd"; }
                    else { labelAnimalHerd.Text = labelTextAnimalHerd; }

                    var labelTextComments = dataAccess.GetTranslationText(language, "animals.comments");
                    if (labelTextComments == string.Empty) { labelComments.Text = "Comments"; }
                    else { labelComments.Text = labelTextComments; }

                    var labelTextHeat = dataAccess.GetTranslationText(language, "animals.collection.heading.heats");
                    if (labelTextHeat == string.Empty) { labelSeparatorHeat.Text = "Detected Heat History"; }
                    else { labelSeparatorHeat.Text = labelTextHeat; }

                    // Passes currentUser.language, which equals the language field because the
                    // constructor copied it from there.
                    string labelTextWeights = dataAccess.GetTranslationText(currentUser.language, "weighings.index.heading").ToString();
                    if (labelTextWeights == string.Empty) { labelSeparatorWeight.Text = "Weighings"; }
                    else { labelSeparatorWeight.Text = labelTextWeights; }

                    string labelTextAnimalEvents = dataAccess.GetTranslationText(currentUser.language, "animal_events.index.heading").ToString();
                    if (labelTextAnimalEvents == string.Empty) { labelSeparatorAnimalEvents.Text = "Health events"; }
                    else { labelSeparatorAnimalEvents.Text = labelTextAnimalEvents; }


                }
            }
            catch (Exception ex)
            {
                var exMessage = ex.Message;
            }
        }

        /// <summary>
        /// Builds one information row: the value in large green text, centred in a 100-wide,
        /// 40-high box, followed by its black caption. OnAppearing uses it for days in milk and
        /// last weight. For example, a detail with no days recorded produces "0" next to the
        /// days-in-milk caption.
        /// </summary>
        private StackLayout createStackInformation(string value, string labelText)
        {
            StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, Padding = new Thickness(5, 5, 5, 5) };

            Label labelValue = new Label { Text = value, TextColor = Color.FromHex("#84A225"), FontSize = 30, HorizontalOptions = LayoutOptions.Center };
            // The 100-wide box matches the image box width in createStackAlert. Both are the first
            // child of an equally padded horizontal row, so values and alert icons occupy the same
            // column.
            StackLayout frameValue = new StackLayout { WidthRequest = 100, HeightRequest = 40, Padding = new Thickness(0, 0, 5, 0), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

            frameValue.Children.Add(labelValue);


            Label textValue = new Label { Text = labelText, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };

            stackLayout.Children.Add(frameValue);
            stackLayout.Children.Add(textValue);

            return stackLayout;

        }

        /// <summary>
        /// Builds one alert row: an image in a 100-wide box aligned to the top, followed by the
        /// caption. An empty textLabel, as the discard alert passes, leaves only the icon visible.
        /// </summary>
        private StackLayout createStackAlert(string imageSource, string textLabel)
        {
            StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, Padding = new Thickness(5, 5, 5, 5) };

            // The string converts implicitly to an ImageSource, so a plain name such as
            // "maxproduction.png" is loaded as an image file rather than a URI.
            Image imageAlert = new Image { Source = (string)imageSource, WidthRequest = 50, HeightRequest = 40 };
            StackLayout frameImage = new StackLayout { WidthRequest = 100, HeightRequest = 40, Padding = new Thickness(0, 0, 5, 0), VerticalOptions = LayoutOptions.Start };

            frameImage.Children.Add(imageAlert);


            Label title = new Label { Text = textLabel, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };

            stackLayout.Children.Add(frameImage);
            stackLayout.Children.Add(title);

            return stackLayout;

        }

        /// <summary>
        /// The move-herd tile handler. With write permission on the "Animal" feature, it loads the
        /// herds for currentUser.idApp and hands them, together with the user and animal, to
        /// AnimalMoveHerd; otherwise it shows msgPermission.
        /// </summary>
        private async void OnStackMoveHerd()
        {
            try
            {
                List<Herd> herds = new List<Herd>();
                using (DataAccess data = new DataAccess())
                {
                    // The grant lookup takes the shown user's id, then the global user's id, then
                    // the feature name. A null grant is treated the same as a grant without write
                    // permission.
                    UserGrant user_grant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Animal");
                    if (user_grant != null && user_grant.write_permission == true)
                    {
                        herds = data.GetHerdsApp(currentUser.idApp);
                        // buttonsTrue stops and hides the activity indicator. It is called here
                        // and in the milk handler before their pages are pushed, and not in the
                        // other handlers.
                        buttonsTrue();
                        await Navigation.PushAsync(new AnimalMoveHerd(currentUser, currentAnimal, herds));
                    }
                    else
                    {
                        await DisplayAlert("Error", msgPermission, "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                var exMessage = ex.Message;
            }


        }

        /// <summary>
        /// The milk tile handler opens AnimalControlIndex with currentUser only, so that page does
        /// not receive the animal. No grant is checked.
        /// </summary>
        private async void OnStackAddMilk()
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    buttonsTrue();
                    await Navigation.PushAsync(new AnimalControlIndex(currentUser));
                }
            }
            catch (Exception ex)
            {
                var exMessage = ex.Message;
            }

        }

        /// <summary>
        /// The weight tile handler. With write permission on "Weighing", it opens WeightNew for
        /// this user and animal with null as the third argument; otherwise it shows the permission
        /// alert.
        /// </summary>
        private async void OnStackAddWeight()
        {
            using (DataAccess data = new DataAccess())
            {
                UserGrant user_grant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Weighing");
                if (user_grant != null && user_grant.write_permission == true)
                {
                    await Navigation.PushAsync(new WeightNew(currentUser, currentAnimal, null));
                }
                else
                {
                    await DisplayAlert("Error", msgPermission, "Ok");
                }
            }
        }

        /// <summary>
        /// The health tile handler. It follows the same grant-then-navigate pattern as the weight
        /// handler, using the "AnimalEvent" feature and AnimalEventNew.
        /// </summary>
        private async void OnStackAddMedicine()
        {
            using (DataAccess data = new DataAccess())
            {
                UserGrant user_grant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "AnimalEvent");
                if (user_grant != null && user_grant.write_permission == true)
                {
                    await Navigation.PushAsync(new AnimalEventNew(currentUser, currentAnimal, null));
                }
                else
                {
                    await DisplayAlert("Error", msgPermission, "Ok");
                }
            }
        }

        /// <summary>
        /// The heat tile handler. It requires write permission on "Heat" and opens HeatNew for this
        /// animal with a null third argument.
        /// </summary>
        private async void OnStackAddHeat()
        {
            using (DataAccess data = new DataAccess())
            {
                UserGrant user_grant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Heat");
                if (user_grant != null && user_grant.write_permission == true)
                {
                    await Navigation.PushAsync(new HeatNew(currentUser, currentAnimal, null));
                }
                else
                {
                    await DisplayAlert("Error", msgPermission, "Ok");
                }
            }
        }
        /// <summary>
        /// The breeding tile handler. It requires write permission on "Breeding" and opens
        /// BreedingNew with only the user and the animal.
        /// </summary>
        private async void OnStackAddBreeding()
        {
            using (DataAccess data = new DataAccess())
            {
                UserGrant user_grant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Breeding");
                if (user_grant != null && user_grant.write_permission == true)
                {
                    await Navigation.PushAsync(new BreedingNew(currentUser, currentAnimal));
                }
                else
                {
                    await DisplayAlert("Error", msgPermission, "Ok");
                }
            }
        }

        /// <summary>
        /// The edit tile handler. It needs the same "Animal" write permission as moving herds, and
        /// in addition refuses to open AnimalEdit when no herds can be loaded for
        /// currentUser.idApp.
        /// </summary>
        private async void OnStackEdit()
        {
            using (DataAccess data = new DataAccess())
            {
                UserGrant user_grant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Animal");
                if (user_grant != null && user_grant.write_permission == true)
                {
                    var herds = data.GetHerdsApp(currentUser.idApp);
                    
                    // The herd lookup is tried a second time when the first returns an empty list.
                    // Only when both attempts are empty is the fixed alert shown, and the handler
                    // then returns without navigating.
                    if (herds.Count == 0)
                    {
                        herds = data.GetHerdsApp(currentUser.idApp);
                    }
                    if (herds.Count == 0)
                    {
                        await this.DisplayAlert("Error", "You Need Conexion", "Ok");
                        return;
                    }
                    // AnimalEdit receives the animal and the user, with null for its last two
                    // arguments.
                    await Navigation.PushAsync(new AnimalEdit(currentAnimal, currentUser, null, null));
                }
                else
                {
                    await DisplayAlert("Error", msgPermission, "Ok");
                }
            }

        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from the pages the tiles
        /// push. It sets the header, reloads the herd and detail, rebuilds the alert rows, fills
        /// the value labels and age, then rebuilds the three history lists. Any exception stops the
        /// refresh at that point, and whatever was already updated stays on screen.
        /// </summary>
        protected override void OnAppearing()
        {
            try{
            // When long_name is null, labelName keeps its previous text.
            if (currentAnimal.long_name != null)
            {
                labelName.Text = currentAnimal.long_name.ToString();
            }
            labelRpNumber.Text = currentAnimal.rp_number.ToString();
            imageAnimal.Source = (string)currentAnimal.animal_icon;
            // These overwrite the herd name that the constructor took from the Herd record with
            // the animal's own herd_name.
            labelAnimalHerdValue.Text = currentAnimal.herd_name;
            labelHerd.Text = currentAnimal.herd_name;
                using (DataAccess data = new DataAccess())
                {
                    currentHerd = data.getHerdApp(currentAnimal.herd_idApp);
                    // The detail is fetched again on each appearance, so the alerts below reflect
                    // the stored data at that moment rather than at construction.
                    currentAnimalDetail = data.GetAnimalDetail(currentAnimal.idApp);
                    var last_weight = data.GetLastWeight(currentAnimal.rp_number, currentUser.idApp);
                    if (currentAnimalDetail != null)
                    {
                        // The value from GetLastWeight, found by rp_number and currentUser.idApp,
                        // replaces whatever detail_last_weight GetAnimalDetail returned. The
                        // last-weight row shows this string.
                        currentAnimalDetail.detail_last_weight = last_weight.ToString();
                        // detail_biotics_icon is decided here, not by the stored detail. It
                        // becomes "medicine.png" when GetCurrentAnimalEvent finds an event for the
                        // animal's rp_number and owner_idApp; otherwise it becomes an empty
                        // string, so the medication alert below is skipped.
                        if (data.GetCurrentAnimalEvent(currentAnimal.rp_number, currentAnimal.owner_idApp) != null)
                        {
                            currentAnimalDetail.detail_biotics_icon = "medicine.png";
                        }
                        else
                        {
                            currentAnimalDetail.detail_biotics_icon = "";
                        }
                    }
                }


                if (currentAnimalDetail != null)
                {

                    // Cleared only inside this branch, so the alert rows are rebuilt from scratch
                    // only when a detail was loaded.
                    stackAlerts.Children.Clear();
                    // The two information rows come first and depend on herd flags: days in milk
                    // when exist_animal_control is set, last weight when weight_management is set.
                    // A null or empty value is shown as "0".
                    if (currentHerd != null && currentHerd.exist_animal_control)
                    {
                        string days;
                        if (currentAnimalDetail.detail_days_in_milk == null || currentAnimalDetail.detail_days_in_milk == "")
                        {
                            days = "0";
                        }
                        else
                        {
                            days = currentAnimalDetail.detail_days_in_milk;
                        }
                        stackAlerts.Children.Add(createStackInformation(days, days_in_milk_text));
                    }
                    if (currentHerd != null && currentHerd.weight_management)
                    {
                        if (currentAnimalDetail.detail_last_weight == null || currentAnimalDetail.detail_last_weight == "")
                        {
                            weight = "0";
                        }
                        else
                        {
                            weight = (string)currentAnimalDetail.detail_last_weight;
                        }
                        stackAlerts.Children.Add(createStackInformation(weight, last_weight_text));
                    }
                    // Most of the remaining alerts follow one rule. An icon field that is neither
                    // null nor empty adds a row that uses the field's text as the image name, with
                    // a translated caption and an English fallback. The discard, probable-heat and
                    // medal rows use fixed or built image names instead. Rows appear in the order
                    // of these checks.
                    if (currentAnimalDetail.detail_nocontrol_icon != "" && currentAnimalDetail.detail_nocontrol_icon != null)
                    {
                        using(DataAccess data = new DataAccess())
                        {
                            var labelTextNoControl = data.GetTranslationText(language, "animals.index.help.nocontrol");
                            if(labelTextNoControl == string.Empty) { labelTextNoControl = "Without last milk control"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_nocontrol_icon, labelTextNoControl));
                        }
                        
                    }

                    // The discard alert comes from the animal's to_discard flag rather than from
                    // the detail, and has no caption.
                    if (currentAnimal.to_discard == true)
                    {
                        stackAlerts.Children.Add(createStackAlert("to_discard.png", ""));
                    }

                    // A probable heat needs a non-null, non-empty date string. The caption is the
                    // translated prefix, a space, then that string; with the fallback prefix and a
                    // value d it reads "Probable heat: d".
                    if (currentAnimalDetail != null && currentAnimalDetail.probable_next_heat_at != string.Empty && currentAnimalDetail.probable_next_heat_at != null)
                    {
                        string labeltext = string.Empty;
                        using(DataAccess data = new DataAccess())
                        {
                            labeltext = data.GetTranslationText(language, "herds.tooltips.heat_probable");
                            if(labeltext == string.Empty) { labeltext = "Probable heat:";}
                        }
                        labeltext = labeltext+" " + currentAnimalDetail.probable_next_heat_at;
                        string imageSource = "00";
                        // The row is added only when probable_heat_status is non-null. Its image
                        // name is "heat_imprecise_" followed by the status text, so a status s
                        // loads the image heat_imprecise_s.
                        if (currentAnimalDetail.probable_heat_status != null)
                        {
                            imageSource = (string)currentAnimalDetail.probable_heat_status;
                        }

                        if (currentAnimalDetail.probable_heat_status != null)
                        {
                            stackAlerts.Children.Add(createStackAlert("heat_imprecise_" + imageSource, labeltext));
                        }
                    }

                    using (DataAccess data = new DataAccess())
                    {
                        // The medal alert tests detail_medal_icon but always shows
                        // maxproduction.png, whatever text the field holds.
                        if (currentAnimalDetail.detail_medal_icon != "" && currentAnimalDetail.detail_medal_icon != null)
                        {
                            var labelTextMedal = data.GetTranslationText(language, "animals.index.help.medal");
                            if (labelTextMedal == string.Empty) { labelTextMedal = "Best producer in herd."; }
                            stackAlerts.Children.Add(createStackAlert("maxproduction.png", labelTextMedal));
                        }
                    }

                    if (currentAnimalDetail.detail_heat_detected_icon != "" && currentAnimalDetail.detail_heat_detected_icon != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextHeatDetected = data.GetTranslationText(language, "animals.index.help.heat_detected");
                            if (labelTextHeatDetected == string.Empty) { labelTextHeatDetected = "Heat detected"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_heat_detected_icon, labelTextHeatDetected));
                        }

                    }
                    if (currentAnimalDetail.detail_todry_icon != "" && currentAnimalDetail.detail_todry_icon != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextDry = data.GetTranslationText(language, "animals.index.help.todry");
                            if (labelTextDry == string.Empty) { labelTextDry = "To dry"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_todry_icon, labelTextDry));
                        }
                    }

                    if (currentAnimalDetail.detail_biotics_icon != "" && currentAnimalDetail.detail_biotics_icon != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextMedication = data.GetTranslationText(language, "animals.index.help.medication");
                            if (labelTextMedication == string.Empty) { labelTextMedication = "With medication"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_biotics_icon, labelTextMedication));
                        }
                    }

                    if (currentAnimalDetail.detail_warning_icon != "" && currentAnimalDetail.detail_warning_icon != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextWarning = data.GetTranslationText(language, "animals.index.help.warning");
                            if (labelTextWarning == string.Empty) { labelTextWarning = "Low production warning"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_warning_icon, labelTextWarning));
                        }
                    }

                    if (currentAnimalDetail.detail_move_icon != "" && currentAnimalDetail.detail_move_icon != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextMove = data.GetTranslationText(language, "animals.index.help.move");
                            if (labelTextMove == string.Empty) { labelTextMove = "Move herd"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_move_icon, labelTextMove));
                        }

                    }

                    // The two weighing alerts follow the same rule: one row for a weight below the
                    // required value, and one for a weight above it, when their icon fields are
                    // set.
                    if (currentAnimalDetail.detail_weighing_icon_before != "" && currentAnimalDetail.detail_weighing_icon_before != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextWeightBefore = data.GetTranslationText(language, "animals.index.help.weight_before");
                            if (labelTextWeightBefore == string.Empty) { labelTextWeightBefore = "Weight below the required"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_weighing_icon_before, labelTextWeightBefore));
                        }
                    }

                    if (currentAnimalDetail.detail_weighing_icon_after != "" && currentAnimalDetail.detail_weighing_icon_after != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextWeightAfter = data.GetTranslationText(language, "animals.index.help.weight_after");
                            if (labelTextWeightAfter == string.Empty) { labelTextWeightAfter = "Weight above the required"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_weighing_icon_after, labelTextWeightAfter));
                        }
                    }

                    if (currentAnimalDetail.detail_body_weight_gain_icon != "" && currentAnimalDetail.detail_body_weight_gain_icon != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextWeightGain = data.GetTranslationText(language, "animals.index.help.weight_gain");
                            if (labelTextWeightGain == string.Empty) { labelTextWeightGain = "Low daily weight gain"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_body_weight_gain_icon, labelTextWeightGain));
                        }
                    }

                    if (currentAnimalDetail.detail_weaning_icon != "" && currentAnimalDetail.detail_weaning_icon != null)
                    {
                        using (DataAccess data = new DataAccess())
                        {
                            var labelTextWeaning = data.GetTranslationText(language, "animals.index.help.weaning");
                            if (labelTextWeaning == string.Empty) { labelTextWeaning = "Weaning alert"; }
                            stackAlerts.Children.Add(createStackAlert(currentAnimalDetail.detail_weaning_icon, labelTextWeaning));
                        }
                    }

                }


                

                // The value labels come straight from the animal. A null field leaves its label
                // empty.
                labelAnimalRpNumberValue.Text = currentAnimal.rp_number;
                labelAnimalNameValue.Text = currentAnimal.long_name;
                labelSpeciesTypeValue.Text = currentAnimal.species_type;
                labelBreedValue.Text = currentAnimal.breed;
                // birth_date is nullable. The null-conditional call gives null text when it is
                // missing; otherwise the date is formatted with the user's dateFormat.
                labelBirthDateValue.Text = currentAnimal.birth_date?.ToString(currentUser.dateFormat);
                labelBirthWeightValue.Text = currentAnimal.birth_weight.ToString();
                labelCategoryValue.Text = currentAnimal.category;
                labelRpDamValue.Text = currentAnimal.rp_dam;
                labelDamNameValue.Text = currentAnimal.dam_name;
                labelRpSireValue.Text = currentAnimal.rp_sire;
                labelSireNameValue.Text = currentAnimal.sire_name;
                labelConditionsValue.Text = currentAnimal.bcs_index.ToString();
                labelRfidTagValue.Text = currentAnimal.rfid_tag;
                labelCommentsValue.Text = currentAnimal.comments;

                DateTime fechaInicial = (currentAnimal.birth_date ?? new DateTime());
                DateTime fechaFinal = DateTime.Today;

                // When birth_date is null, age is set to 0 without calling
                // CalcularMesesDeDiferencia.
                int age = currentAnimal.birth_date != null ? CalcularMesesDeDiferencia(fechaInicial, fechaFinal) : 0;
                var labelTextMonth = "months;";

                // The unit word is "meses" for es_AR and the English text for any other language.
                // It is not looked up through GetTranslationText.
                if (currentUser.language == "es_AR" ) { labelTextMonth = "meses";  }

                // Example: an animal born in month 11 of one year and viewed in month 2 of the
                // next has an age of 3, so the label reads "3 meses" for es_AR.
                labelAgeValue.Text = age + " "+ labelTextMonth;

                // One DataAccess instance serves all three histories. Each is built the same way:
                // clear its container, get the list from the animal, then show either a centred
                // empty-list message or one row per record in list order.
                using (DataAccess data = new DataAccess())
                {
                    //HEAT HISTORY
                    stackHeats.Children.Clear();
                    List<Heat> heats = currentAnimal.Heat_history();
                    if (heats.Count == 0)
                    {
                        var heats_labeltext = data.GetTranslationText(language, "hobo.collection.empty_message");
                        if (heats_labeltext == string.Empty) { heats_labeltext = "No records to display"; }
                        Label message = new Label
                        {
                            Text = heats_labeltext,
                            TextColor = Color.Black,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        stackHeats.HorizontalOptions = LayoutOptions.Center;
                        stackHeats.Children.Add(message);
                    }
                    else
                    {
                        foreach (var heat in heats)
                        {


                            Image imageHeat = new Image { Source = "heatdetected.png", WidthRequest = 40, HeightRequest = 40 };
                            StackLayout imageContainerHeat = new StackLayout { WidthRequest = 40, HeightRequest = 40 };
                            imageContainerHeat.Children.Add(imageHeat);
                            imageContainerHeat.HorizontalOptions = LayoutOptions.Start;

                            // The caption is looked up inside the loop, once per heat record, with
                            // "Date of detection" as the fallback.
                            var heats_labeltext = data.GetTranslationText(language, "heats.detected_at");
                            if (heats_labeltext == string.Empty) { heats_labeltext = "Date of detection"; }
                            Label labelHeatDateType = new Label
                            {
                                Text = heats_labeltext,
                                FontSize = 18,
                                TextColor = Color.Black

                            };
                            Label labelHeatDateValue = new Label
                            {
                                Text = heat.detected_at.ToString(currentUser.dateFormat),
                                FontSize = 18,
                                TextColor = Color.Black

                            };
                            StackLayout stackLabelsHeat = new StackLayout { Orientation = StackOrientation.Vertical };
                            stackLabelsHeat.Children.Add(labelHeatDateType);
                            stackLabelsHeat.Children.Add(labelHeatDateValue);

                            StackLayout stackContainerHeat = new StackLayout { Orientation = StackOrientation.Horizontal };
                            stackContainerHeat.Children.Add(imageContainerHeat);
                            stackContainerHeat.Children.Add(stackLabelsHeat);

                            // Each heat row is a 40×40 icon box beside two stacked labels, the
                            // caption and the formatted detected_at date, wrapped in a padded
                            // vertical stack.
                            StackLayout stackHeat = new StackLayout
                            {
                                Padding = new Thickness(5, 5, 5, 5),
                                Orientation = StackOrientation.Vertical
                            };
                            stackHeat.Children.Add(stackContainerHeat);
                            stackHeats.Children.Add(stackHeat);

                        }
                    }

                    //WEIGHINGS HISTORY 
                    stackWeighings.Children.Clear();
                    // Weighings come from the animal's Weighing_history. Each becomes a padded
                    // horizontal row with a weighing icon and two labels.
                    List<Weighing> weighings = currentAnimal.Weighing_history();
                    if (weighings.Count == 0)
                    {
                        var weighings_label_text = data.GetTranslationText(language, "hobo.collection.empty_message");
                        if (weighings_label_text == string.Empty) { weighings_label_text = "No records to display"; }
                        Label message = new Label
                        {
                            Text = weighings_label_text,
                            TextColor = Color.Black,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        stackWeighings.HorizontalOptions = LayoutOptions.Center;
                        stackWeighings.Children.Add(message);
                    }
                    else
                    {
                        foreach (var weighing in weighings)
                        {
                            var weighings_label_text = data.GetTranslationText(language, "weighings.dated_at");
                            if (weighings_label_text == string.Empty) { weighings_label_text = "Date"; }
                            // With the fallback caption, this produces "Date: " followed by
                            // dated_at formatted with the user's dateFormat.
                            var labelWeighingDated_at = weighings_label_text + ": " + weighing.dated_at.ToString(currentUser.dateFormat);
                            Label labelWeighingDate = new Label
                            {
                                Text = labelWeighingDated_at,
                                FontSize = 18,
                                TextColor = Color.Black

                            };
                            var weighings_label_text_weight = data.GetTranslationText(language, "weighings.weight");
                            if (weighings_label_text_weight == string.Empty) { weighings_label_text_weight = "weight"; }
                            // The weight line has two spaces after the colon; with the fallback
                            // caption, a weight of 350 reads "weight:  350".
                            var labelWeighingValue = weighings_label_text_weight + ":  " + weighing.weight.ToString();
                            Label labelWeightWeighing = new Label
                            {
                                FontSize = 18,
                                TextColor = Color.Black,
                                Text = labelWeighingValue

                            };

                            StackLayout stackLabelsWeighing = new StackLayout { Orientation = StackOrientation.Vertical };
                            stackLabelsWeighing.Children.Add(labelWeighingDate);
                            stackLabelsWeighing.Children.Add(labelWeightWeighing);
                           

                            Image imageWeighing = new Image { Source = "weighing.png", WidthRequest = 40, HeightRequest = 40 };
                          

                            StackLayout stackWeighing = new StackLayout
                            {
                                Padding = new Thickness(5, 5, 5, 5),
                                Orientation = StackOrientation.Horizontal
                            };
                            stackWeighing.Children.Add(imageWeighing);
                            stackWeighing.Children.Add(stackLabelsWeighing);
                            stackWeighings.Children.Add(stackWeighing);
                            

                        }
                    }




                    //ANIMAL EVENTS HISTORY

                    stackAnimalEvents.Children.Clear();
                    // Health events come from the animal's Events_history. Each becomes a padded
                    // horizontal row with a medicine icon and two labels.
                    List<AnimalEvent> animal_events = currentAnimal.Events_history();
                    if (animal_events.Count == 0)
                    {
                        var events_label_text = data.GetTranslationText(language, "hobo.collection.empty_message");
                        if (events_label_text == string.Empty) { events_label_text = "No records to display"; }
                        Label message = new Label
                        {
                            Text = events_label_text,
                            TextColor = Color.Black,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        stackAnimalEvents.HorizontalOptions = LayoutOptions.Center;
                        stackAnimalEvents.Children.Add(message);
                    }
                    else
                    {
                        foreach (var animalEvent in animal_events)
                        {



                            Image imageMedicine = new Image { Source = "medicine.png", WidthRequest = 40, HeightRequest = 40 };

                            // The date line joins the start and end dates with " - ", both
                            // formatted with the user's dateFormat.
                            Label labelEventDate = new Label
                            {
                                Text = animalEvent.date.ToString(currentUser.dateFormat) + " - " + animalEvent.end_date.ToString(currentUser.dateFormat),
                                TextColor = Color.Black
                            };
                            // The type line is eventType, then " - ", then event_name.
                            Label labelEventType = new Label
                            {
                                Text = ((string)animalEvent.eventType + " - " + (string)animalEvent.event_name),
                                TextColor = Color.Black
                            };

                            
                            StackLayout stackLabelsEvent = new StackLayout { Orientation = StackOrientation.Vertical };
                            stackLabelsEvent.Children.Add(labelEventDate);
                            stackLabelsEvent.Children.Add(labelEventType);

                            StackLayout stackAnimalEvent = new StackLayout
                            {
                                Padding = new Thickness(5, 5, 5, 5),
                                Orientation = StackOrientation.Horizontal
                            };
                            stackAnimalEvent.Children.Add(imageMedicine);
                            stackAnimalEvent.Children.Add(stackLabelsEvent);
                            stackAnimalEvents.Children.Add(stackAnimalEvent);

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                var saveException = ex.Message;
            }
        }

        /// <summary>
        /// Counts calendar-month steps from the months and years only, ignoring days, so the last
        /// day of one month and the first day of the next differ by 1. Example: from month 11 of
        /// year Y to month 2 of year Y+1 gives (11 − 2) + 12 × (Y − (Y+1)) = 9 − 12 = −3, which is
        /// returned as 3. The absolute value makes the argument order irrelevant.
        /// </summary>
        public int CalcularMesesDeDiferencia(DateTime fechaDesde, DateTime fechaHasta)
        {
            // Math.Abs para que las restas siempre sean positivas
            return Math.Abs((fechaDesde.Month - fechaHasta.Month) + 12 * (fechaDesde.Year - fechaHasta.Year));
        }

        /// <summary>
        /// Stops and hides awaitActivityIndicator. buttonsFalse makes it visible and running again.
        /// </summary>
        public void buttonsTrue()
        {
            awaitActivityIndicator.IsRunning = false;
            awaitActivityIndicator.IsVisible = false;
        }

        /// <summary>
        /// The reverse of buttonsTrue: it shows the activity indicator and starts it.
        /// </summary>
        public void buttonsFalse()
        {
            awaitActivityIndicator.IsRunning = true;
            awaitActivityIndicator.IsVisible = true;
        }
    }
}
