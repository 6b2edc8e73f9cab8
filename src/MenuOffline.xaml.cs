/*
 * Builds the offline main menu as a two-column grid. Rows are added one at a time, based on the
 * signed-in user's feature grants, stored translations and language. The constructor reads grants
 * and texts through one DataAccess instance and places each tile at a running row index. Each tile
 * gets a tap handler that pushes the matching page. OnAppearing later refreshes the animal count
 * shown on the first tile and may start the toolbar's one-second tick. Tiles are either full-width
 * rows or half-width cells, and a lone half-width cell is padded with a filler box beside it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyreLin
{
    public partial class MenuOffline : ContentPage
    {

        //Lista de permisos de usuario.
        List<UserGrant> listUserGrants;
        //Se trae el current user de memoria.
        User currentUser;
        //Variable para manejar el alto generico de las cajas.
        int heightBox;

        /// <summary>
        /// Toolbar built in the constructor from the user, this page and its Navigation stack;
        /// OnAppearing hands its TickFunction to the device timer, so it must exist before the page
        /// first appears.
        /// </summary>
        MyToolBarOffline myToolBar;

        /// <summary>
        /// Farm animal count read once in the constructor and passed on to AnimalIndex; it is not
        /// refreshed when the page reappears, unlike the caption text rebuilt in OnAppearing.
        /// </summary>
        int cantAnimals;
       
        /// <summary>
        /// Kept as a field so OnAppearing can rewrite the animal tile's caption after the
        /// constructor has already placed the tile in the grid.
        /// </summary>
        Label labelStackAnimal = new Label();

        StackLayout stackSync = new StackLayout();

        //Obtener el tamaño de pantalla.
        int screenWidth = DependencyService.Get<IScreenData>().widthScreen();

        //Creacion de los diferentes botones con su estilo
        Button buttonProfile = new MyButton();
        /// <summary>
        /// Its Clicked handler is attached at the end of the constructor, but the button itself is
        /// not added to the grid here.
        /// </summary>
        Button buttonRodeg = new MyButton();
        /// <summary>
        /// Shared by the ad tile; its height and layout options are set from heightBox only when
        /// that tile is built.
        /// </summary>
        Image imageAd = new Image();

        /// <summary>
        /// Style helper used to build every small tile (half-width cells and fillers) and every big
        /// tile (full-width program and logout rows) below.
        /// </summary>
        SyreLin.Classes.Styles styleValbetra = new Classes.Styles();
        /// <summary>
        /// Caption for the animal tile: still empty while the constructor runs, then filled in
        /// OnAppearing, which copies it to labelStackAnimal.
        /// </summary>
        string labelAnimalText = string.Empty;

        /// <summary>
        /// Builds the whole menu in one pass. The local grilla holds the current row index and
        /// columna the next free column. lastColumn and addColumn record whether the left and right
        /// half-cells of a pair were filled, and they are reset between pairs. An exception skips
        /// the rest of the build and is caught at the end, so the rows added so far stay on screen.
        /// </summary>
        public MenuOffline(User user)
        {
           
            try
            {
                // Must run first so gridMain, the spinner and the progress bar declared in XAML
                // exist before rows are added or toggled.
                InitializeComponent();
                
                // The user is stored before anything below reads it; heightBox is then integer
                // half the screen width, so a width of 721 gives 360.
                currentUser = user;
                //La altura generica será la mitad de lo que ancho de pantalla de imagenes.
                heightBox = screenWidth / 2;

                // Counted once here for AnimalIndex; the visible caption is computed separately in
                // OnAppearing.
                Animal animal = new Animal();
                cantAnimals = animal.Cant_animals_farm(currentUser.idApp);

                //Guardo la variable global del currentUser
                Global.setCurrentUser(currentUser);

                // The toolbar receives the user, this page and the page's Navigation; it is not a
                // child of gridMain.
                myToolBar = new MyToolBarOffline(currentUser,this, Navigation);
               
                // One DataAccess instance serves every grant and translation lookup of the build
                // and is disposed when the layout is complete.
                using (var data = new DataAccess())
                {

                    //Refrecar los permisos del usuario
                    data.GetUsersGrantsAll();

                    //Busco los permisos que tiene el usuario de la aplicacion
                    listUserGrants = data.GetUsersWithPermissions(currentUser);

               

                    //Creación de dos columnas.
                    this.createColumn();
                    // Two 1-star columns split the grid width equally, so each half-width tile
                    // takes half the grid and each full-width tile spans both.
                    this.createColumn();

                    //Mail logueado
                    Label labelWeb_user = new Label
                    {
                        Text = currentUser.email_address.ToString(),
                        FontSize = 20,
                        TextColor = Color.Black
                    };
                    // Row 0 holds only the signed-in email address; it is 30 units tall and spans
                    // both columns.
                    StackLayout stackLog = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                                       
                                        labelWeb_user

                                    }
                    };

                    //Creo fila
                    this.createRow(30);
                    //Agrego item a la fila anterior.
                    Grid.SetRow(stackLog, 0);
                    Grid.SetColumnSpan(stackLog, 2);
                    gridMain.Children.Add(stackLog);


                    //Contador de filas en 0.
                    int grilla = 0;

                    
                    //Variables para controlar las columnas.
                    bool lastColumn = false;
                    // lastColumn marks that the left cell of the current pair was filled and
                    // addColumn that a second tile was placed; columna is the column the next
                    // half-width tile goes into.
                    bool addColumn = false;
                    int columna = 0;

                    /*     A N I M A L    */
                    //Primera fila siempre existe.
                    grilla++;
                    // A tile is shown only when a grant row exists for the feature and allows
                    // reading; a missing grant (null) hides it just as read_permission false does.
                    UserGrant userAnimalPerm = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "Animal");

                    if (userAnimalPerm != null && userAnimalPerm.read_permission == true)
                    {

                        // lastColumn is still false at this point, so a shown animal tile always
                        // gets its own new row of height heightBox.
                        if (lastColumn == false)
                        {
                            this.createRow(heightBox);
                        }

                        //Caja con subboton de animales.
                        Image imageAnimal = new Image
                        {
                            Aspect = Aspect.AspectFit,
                            Source = ImageSource.FromFile("animalcowwhite.png"),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 80,
                            HeightRequest = 80
                        };
                        StackLayout contenidoStackAnimal = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Padding = new Thickness(5, 10, 5, 5),
                            Children =
                            {
                                imageAnimal,

                            }
                        };

                        //Label stack animal:
                        labelStackAnimal.HorizontalOptions = LayoutOptions.Center;
                        // White caption on the green tile; the text assigned is labelAnimalText,
                        // which is still empty during construction.
                        labelStackAnimal.TextColor = Color.FromHex("#FFFFFF");
                        labelStackAnimal.FontSize = 13;
                        labelStackAnimal.Text = labelAnimalText;

                        StackLayout contenidoTextoStackAnimal = new StackLayout
                        {
                            Padding = new Thickness(0, 10, 0, 0),
                            HorizontalOptions = LayoutOptions.Center,
                            HeightRequest = 30,
                            Children =
                            {
                                labelStackAnimal
                            }

                        };
                        // Horizontal tile: the caption stack sits to the left of the cow image on
                        // a green background.
                        StackLayout stackAnimal = new Xamarin.Forms.StackLayout
                        {

                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.FromHex("#84A225"),
                            Children = {
                                            contenidoTextoStackAnimal,
                                        contenidoStackAnimal

                                       }
                        };

                        //Agrego item a la fila anterior.
                        Grid.SetRow(stackAnimal, grilla);
                        Grid.SetColumn(stackAnimal, columna);
                        gridMain.Children.Add(stackAnimal);
                        // A tap on the tile opens AnimalIndex through OnStackAnimalFront, passing
                        // the count taken earlier.
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackAnimalFront();
                        };
                        stackAnimal.GestureRecognizers.Add(gesture);
                        // Records that one tile filled column 0 of this row, which makes the check
                        // below add a filler in column 1.
                        addColumn = true;

                        columna++;
                    }

                    // True when exactly one of lastColumn and addColumn is set, meaning a pair has
                    // a single filled cell. With the animal tile shown (false, true), a filler
                    // goes to row 1, column 1. With the tile hidden (false, false), nothing is
                    // added.
                    if ((lastColumn == false & addColumn == true) || (lastColumn == true & addColumn == false))
                    {
                        //Control de una columna
                        StackLayout emptyBox = this.styleValbetra.stackLayoutSmall(string.Empty, string.Empty, "#6FB896", "#FFFFFF");

                        //Agrego item a la fila anterior.
                        Grid.SetRow(emptyBox, grilla);
                        Grid.SetColumn(emptyBox, columna);
                        gridMain.Children.Add(emptyBox);
                        // columna goes back to 0 so the next half-width tile starts in the left
                        // column.
                        columna = 0;
                    }

                    /*     H E R D    */

                    //Ver los animales  de la herd.
                    UserGrant userHerdPerm = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "Herd");

                    if (userHerdPerm != null && userHerdPerm.read_permission == true)
                    {
                        // Full-width rows advance grilla only when their tile is shown, so a
                        // hidden feature does not use a row index.
                        grilla++;
                        Label labelHerd = new Label
                        {
                            TextColor = Color.White
                        };

                        //Traduccion
                        string herds = data.GetTranslationText(currentUser.language, "herds.menu_item");
                        // An empty translation falls back to the English text; a found translation
                        // is lowercased through toLower.
                        if (herds == string.Empty)
                        {
                            labelHerd.Text = "herds";
                        }
                        else
                        {
                            labelHerd.Text = toLower(herds);
                        }
                        // Font size depends on the final text length: "herds" (5 characters) gets
                        // 50, while any text longer than 9 characters gets 35.
                        labelHerd.FontSize = setFontSize(labelHerd.Text);


                        // Title part of the herd tile; together with the description stack it
                        // forms the horizontal band under the image.
                        StackLayout contenidoTextoStackHerd = new StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Padding = new Thickness(10, 10, 10, 0),
                            HeightRequest = 20,
                            Children =
                                {
                                    labelHerd,

                                }
                        };


                        Label labelInfoHerd = new Label
                        {
                            FontSize = 12,
                            TextColor = Color.White
                        };

                        //Traduccion
                        string herdsInfo = data.GetTranslationText(currentUser.language, "herds.menu_desc");
                        if (herdsInfo == string.Empty)
                        {
                            labelInfoHerd.Text = "view or configure herds and alerts.";
                        }
                        else
                        {
                            labelInfoHerd.Text = toLower(herdsInfo);
                        }

                        StackLayout stackTextHerd = new StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Padding = new Thickness(10, 0, 0, 0),
                            Children =
                            {
                                labelInfoHerd

                            }
                        };

                        // Horizontal band holding the herd title and description, on the same dark
                        // background as the tile.
                        StackLayout contenidoStackHerd = new StackLayout
                        {
                            BackgroundColor = Color.FromHex("#380F00"),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {

                                contenidoTextoStackHerd,
                                stackTextHerd
                            }
                        };


                        Image imageHerd = new Image
                        {
                            Aspect = Aspect.AspectFit,
                            Source = ImageSource.FromFile("herd.png"),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center

                        };

                        // A fixed 80x80 box keeps the herd image from growing with the tile.
                        StackLayout contenidoStackHerdImg = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 80,
                            HeightRequest = 80,
                            Padding = new Thickness(10, 10, 10, 10),
                            Children =
                            {
                                imageHerd,
                            }
                        };

                        // Vertical tile: the image box on top, then the title and description
                        // band, all on one dark background.
                        StackLayout stackHerd = new Xamarin.Forms.StackLayout
                        {
                            BackgroundColor = Color.FromHex("#380F00"),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Vertical,

                            Children = {

                                contenidoStackHerdImg,
                                contenidoStackHerd
                            }
                        };

                        // Full-width rows are screenWidth / 2 tall, the same value as heightBox.
                        this.createRow(screenWidth / 2);
                        //Agrego item a la fila anterior.
                        Grid.SetRow(stackHerd, grilla);
                        Grid.SetColumnSpan(stackHerd, 2);
                        gridMain.Children.Add(stackHerd);
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackHerdFront();
                        };
                        // The same recognizer instance is added to the outer tile and to each
                        // inner stack, so a tap on any of them calls OnStackHerdFront.
                        stackHerd.GestureRecognizers.Add(gesture);
                        contenidoStackHerdImg.GestureRecognizers.Add(gesture);
                        contenidoStackHerd.GestureRecognizers.Add(gesture);
                        contenidoTextoStackHerd.GestureRecognizers.Add(gesture);
                        stackTextHerd.GestureRecognizers.Add(gesture);
                    }


                    /*     A D    */
                    if (currentUser.permission_level < 500 && currentUser.language == "es_AR")
                    {
                        // The ad row appears only when permission_level is below 500 and the
                        // language is es_AR. For example, level 100 with es_AR shows it, while
                        // level 500, or language en_US, does not.
                        grilla++;
                        StackLayout stackLayoutAd = new Xamarin.Forms.StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                imageAd,
                            }

                        };

                        // Five less than heightBox, so the image fits inside its row of
                        // screenWidth / 2; for example, 355 in a 360 row.
                        imageAd.HeightRequest = heightBox - 5;
                        imageAd.HorizontalOptions = LayoutOptions.FillAndExpand;
                        imageAd.VerticalOptions = LayoutOptions.FillAndExpand;


                        this.createRow(screenWidth / 2);
                        Grid.SetRow(stackLayoutAd, grilla);
                        Grid.SetColumnSpan(stackLayoutAd, 2);
                        gridMain.Children.Add(stackLayoutAd);
                        var gesture = new TapGestureRecognizer();

                        // A tap opens the ad link through OnStackAd, which reads the token of the
                        // user stored with Global.setCurrentUser above.
                        gesture.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackAd();
                        };

                        stackLayoutAd.GestureRecognizers.Add(gesture);


                    }


                    /*     P R O G R A M A S   */

                    //Animales Control.
                    UserGrant userAnimalControl = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "AnimalControl");

                    // Program tiles are full-width big layouts, each on its own row, built from a
                    // title, an optional description and a background colour.
                    if (userAnimalControl != null && userAnimalControl.read_permission == true)
                    {

                        //Controlar filas
                        grilla++;

                        //Nombre del programa
                        string programa = data.GetTranslationText(currentUser.language, "animal_controls.menu_item");
                        // Fallbacks keep the tile readable when no translation exists for the
                        // user's language; unlike the event captions, these texts are not
                        // lowercased.
                        if (programa == string.Empty) { programa = "milkings"; }

                        //Breve descripcion del programa
                        string descProg = data.GetTranslationText(currentUser.language, "animal_controls.menu_desc");
                        if (descProg == string.Empty) { descProg = "view or upload new milk control data."; }

                        // stackLayoutBig gets the title, the description and the background
                        // colour, in that order.
                        StackLayout stackProg = this.styleValbetra.stackLayoutBig(programa, descProg, "#EC6608");

                        this.createRow(screenWidth / 2);

                        Grid.SetRow(stackProg, grilla);
                        Grid.SetColumnSpan(stackProg, 2);
                        gridMain.Children.Add(stackProg);

                        // A fresh recognizer per tile; OnStackControlFront pushes
                        // AnimalControlIndex for the current user.
                        var tapProg = new TapGestureRecognizer();

                        tapProg.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackControlFront();
                        };

                        stackProg.GestureRecognizers.Add(tapProg);
                    }

                    /*     B R E E D I N G    */
                    UserGrant userBreeding = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "Breeding");
                    // Breeding follows the same pattern but passes an empty string as its
                    // description.
                    if (userBreeding != null && userBreeding.read_permission == true)
                    {
                        //Controlar filas
                        grilla++;

                        //Nombre del programa
                        string programa = data.GetTranslationText(currentUser.language, "breedings.menu_item");
                        if (programa == string.Empty) { programa = "breedings"; }

                        StackLayout stackProg = this.styleValbetra.stackLayoutBig(programa, "", "#6FB896");

                        this.createRow(screenWidth / 2);

                        Grid.SetRow(stackProg, grilla);
                        Grid.SetColumnSpan(stackProg, 2);
                        gridMain.Children.Add(stackProg);

                        var tapProg = new TapGestureRecognizer();

                        tapProg.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackBreedingFront();
                        };

                        stackProg.GestureRecognizers.Add(tapProg);

                    }

                    /*     G E N E T I C   */
                    UserGrant userGeneRes = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "GeneticResource");
                    // Genetic resources use the same orange as milk controls and open
                    // GeneticResourceIndex.
                    if (userGeneRes != null && userGeneRes.read_permission == true)
                    {
                        //Controlar filas
                        grilla++;

                        //Nombre del programa
                        string programa = data.GetTranslationText(currentUser.language, "genetic_resources.menu_item");
                        if (programa == string.Empty) { programa = "genetics"; }

                        //Breve descripcion del programa
                        string descProg = data.GetTranslationText(currentUser.language, "genetic_resources.menu_desc");
                        if (descProg == string.Empty) { descProg = "manage genetic resources and sires."; }

                        StackLayout stackProg = this.styleValbetra.stackLayoutBig(programa, descProg, "#EC6608");

                        this.createRow(screenWidth / 2);

                        Grid.SetRow(stackProg, grilla);
                        Grid.SetColumnSpan(stackProg, 2);
                        gridMain.Children.Add(stackProg);

                        var tapProg = new TapGestureRecognizer();

                        tapProg.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackGeneticFront();
                        };

                        stackProg.GestureRecognizers.Add(tapProg);
                    }

                    // Clears the pair state before the first half-width pair of event tiles
                    // (precipitation and weighing).
                    lastColumn = false;
                    addColumn = false;
                    columna = 0;

                    /*     E V E N T S  (primera columna)   */

                    grilla++;

                    //Precipitaciones:
                    UserGrant userPrecipitation = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "Precipitation");
                    // Precipitation takes the left cell of the row grilla was advanced to just
                    // above, whether or not this tile is shown; no row definition is created in
                    // this block.
                    if (userPrecipitation != null && userPrecipitation.read_permission == true)
                    {
                        // The translation is lowercased before the empty check, which still works
                        // because lowercasing an empty string leaves it empty.
                        string programa = data.GetTranslationText(currentUser.language, "precipitations.menu_item").ToString().ToLower();
                        if (programa == string.Empty) { programa = "precipitations"; }

                        // stackLayoutSmall receives an image file, the caption and two hex
                        // colours, as in every small tile here.
                        StackLayout stackE = this.styleValbetra.stackLayoutSmall("rain.png", programa, "#6FB896", "#FFFFFF");

                        //Agrego item a la fila anterior.
                        Grid.SetRow(stackE, grilla);
                        Grid.SetColumn(stackE, columna);
                        gridMain.Children.Add(stackE);
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackPrecipitationFront();
                        };
                        stackE.GestureRecognizers.Add(gesture);

                        // Tells the weighing block that the left cell is taken, so weighing must
                        // not add another row definition.
                        lastColumn = true;

                        columna++;
                    }

                    /*     E V E N T S       */

                    //Pesajes:
                    UserGrant userWeighing = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "Weighing");
                    if (userWeighing != null && userWeighing.read_permission == true)
                    {
                        // Weighing adds a row definition only when precipitation did not take the
                        // left cell; with both shown, they share one row, with weighing in column
                        // 1.
                        if (lastColumn == false)
                        {
                            this.createRow(screenWidth / 2);
                        }

                        // This caption uses an index heading key rather than a menu item key, with
                        // its own English fallback.
                        string programa = data.GetTranslationText(currentUser.language, "weighings.index.heading").ToString().ToLower();
                        if (programa == string.Empty) { programa = "weighings"; }

                        StackLayout stackE = this.styleValbetra.stackLayoutSmall("weighing1.png", programa, "#380F00", "#FFFFFF");

                        //Agrego item a la fila anterior.
                        Grid.SetRow(stackE, grilla);
                        Grid.SetColumn(stackE, columna);
                        gridMain.Children.Add(stackE);
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackWeightFront();
                        };
                        stackE.GestureRecognizers.Add(gesture);
                        // If precipitation was hidden, weighing sits in column 0 and this flag
                        // alone triggers the filler.
                        addColumn = true;

                        columna++;
                    }
                    // Worked cases: precipitation only (true, false) puts a filler in column 1,
                    // and weighing only (false, true) does the same. With both shown there is no
                    // filler, and with neither shown nothing is placed in the row.
                    if ((lastColumn == false & addColumn == true) || (lastColumn == true & addColumn == false))
                    {
                        //Control de una columna
                        StackLayout emptyBox = this.styleValbetra.stackLayoutSmall(string.Empty, string.Empty, "#84A225", "#FFFFFF");

                        //Agrego item a la fila anterior.
                        Grid.SetRow(emptyBox, grilla);
                        Grid.SetColumn(emptyBox, columna);
                        gridMain.Children.Add(emptyBox);
                        columna = 0;
                    }
                    // Cleared again so the heat and health-events pair starts from column 0 with
                    // both flags unset.
                    lastColumn = false;
                    addColumn = false;
                    columna = 0;

                    /*     E V E N T S  (primera columna)   */

                    //Celos:
                    UserGrant userHeat = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "Heat");
                    // Unlike precipitation, the heat tile advances grilla itself, so if neither
                    // heat nor health events is granted, no row index is used.
                    if (userHeat != null && userHeat.read_permission == true)
                    {
                        //Controlar filas
                        grilla++;
                        
                        string programa = data.GetTranslationText(currentUser.language, "heats.menu_item").ToString().ToLower();
                        if (programa == string.Empty) { programa = "heats"; }

                        StackLayout stackE = this.styleValbetra.stackLayoutSmall("heat.png", programa, "#EC6608", "#FFFFFF");

                        //Agrego item a la fila anterior.
                        Grid.SetRow(stackE, grilla);
                        Grid.SetColumn(stackE, columna);
                        gridMain.Children.Add(stackE);
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackHeatsFront();
                        };
                        stackE.GestureRecognizers.Add(gesture);

                        // Marks the left cell as used so the health events block below reuses this
                        // row instead of opening a new one.
                        lastColumn = true;

                        columna++;
                    }

                    /*     E V E N T S       */
                    //Eventos sanitarios:
                    UserGrant userAnimalEvent = data.GetUserGrantByFeature(currentUser.id, currentUser.id, "AnimalEvent");
                    if (userAnimalEvent != null && userAnimalEvent.read_permission == true)
                    {
                        // Health events open a new row, and advance grilla, only when heat was not
                        // shown; otherwise they fill column 1 of the heat row.
                        if (lastColumn == false)
                        {
                            grilla++;
                            this.createRow(screenWidth / 2);
                        }

                        string programa = data.GetTranslationText(currentUser.language, "animal_events.index.heading").ToString().ToLower();
                        if (programa == string.Empty) { programa = "health events"; }

                        StackLayout stackE = this.styleValbetra.stackLayoutSmall("health.png", programa, "#84A225", "#FFFFFF");

                        //Agrego item a la fila anterior.
                        Grid.SetRow(stackE, grilla);
                        Grid.SetColumn(stackE, columna);
                        gridMain.Children.Add(stackE);
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += (s, e) =>
                        {
                            //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                            OnStackMedicineFront();
                        };
                        stackE.GestureRecognizers.Add(gesture);
                        // Records the second tile of the pair for the filler check below.
                        addColumn = true;

                        columna++;
                    }

                    // Same exactly-one check as above: a lone heat tile or a lone health-events
                    // tile gets a filler in the remaining column.
                    if ((lastColumn == false & addColumn == true) || (lastColumn == true & addColumn == false))
                    {
                        //Control de una colimna
                        StackLayout emptyBox = this.styleValbetra.stackLayoutSmall(string.Empty, string.Empty, "#84A225", "FFFFFF");

                        //Agrego item a la fila anterior.
                        Grid.SetRow(emptyBox, grilla);
                        Grid.SetColumn(emptyBox, columna);
                        gridMain.Children.Add(emptyBox);
                        columna = 0;
                    }

                    /* N O T E S */
                    grilla++;
                    // The notes row is always added, whatever the grants: the notes tile goes on
                    // the left and a filler on the right.
                    this.createRow(screenWidth / 2);
                    columna = 0;

                    //Notes:
                    string programaNote = "notas";

                    // The caption is the fixed text "notas" and is not looked up in the
                    // translations.
                    StackLayout stackENote = this.styleValbetra.stackLayoutSmall("message.png", programaNote, "##380F00", "#FFFFFF");

                    //Agrego item a la fila anterior.
                    Grid.SetRow(stackENote, grilla);
                    Grid.SetColumn(stackENote, columna);
                    gridMain.Children.Add(stackENote);
                    var gestureNote = new TapGestureRecognizer();
                    gestureNote.Tapped += (s, e) =>
                    {
                        //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                        OnStackNoteFront();
                    };
                    stackENote.GestureRecognizers.Add(gestureNote);

                    columna++;
                    // The right cell always gets a filler, so the notes row never has an empty
                    // half.
                    StackLayout emptyNoBox = this.styleValbetra.stackLayoutSmall(string.Empty, string.Empty, "#84A225", "FFFFFF");

                    //Agrego item a la fila anterior.
                    Grid.SetRow(emptyNoBox, grilla);
                    Grid.SetColumn(emptyNoBox, columna);
                    gridMain.Children.Add(emptyNoBox);
                    // Reset so any later half-width tile would start in the left column.
                    columna = 0;


                    //Nueva fila:
                    grilla++;


                    /*     P E R F I L   */

                    buttonProfile.BackgroundColor = Color.FromHex("#C3C3C3");

                    // The profile button fills its stack; this same button field is disabled by
                    // buttonsFalse and re-enabled by buttonsTrue.
                    buttonProfile.VerticalOptions = LayoutOptions.FillAndExpand;
                    buttonProfile.HorizontalOptions = LayoutOptions.FillAndExpand;
                    buttonProfile.TextColor = Color.Black;
                    buttonProfile.Image = new FileImageSource { File = "profile100.png" };
                    buttonProfile.FontSize = 28;
                    //Traduccion
                    if (currentUser.language == "es_AR")
                    {
                        // Only es_AR gets the Spanish label; every other language shows the
                        // English one.
                        buttonProfile.Text = "Perfil";
                    }
                    else
                    {
                        buttonProfile.Text = "Profile";
                    }

                    // Grey horizontal stack that holds the profile button and spans both columns
                    // at the current grilla row.
                    StackLayout contenidoStackProfile = new Xamarin.Forms.StackLayout
                    {

                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("#C3C3C3"),

                    };

                    this.createRow(screenWidth / 2);
                    contenidoStackProfile.Children.Add(this.buttonProfile);
                    this.createRow(screenWidth / 2);

                    // Placed at the row index advanced just before the profile block.
                    Grid.SetRow(contenidoStackProfile, grilla);
                    Grid.SetColumnSpan(contenidoStackProfile, 2);
                    gridMain.Children.Add(contenidoStackProfile);

                    //Nueva fila:
                    grilla++;


                    /*      M I      P E R M I S O S      */

                    Label labelMyGrants = new Label
                    {
                        TextColor = Color.White
                    };

                    //Traduccion
                    string menuItemWorker = data.GetTranslationText(currentUser.language, "user_grants.my_grants").ToString().ToLower();
                    // The key is read, lowercased, then checked. A missing translation yields "my
                    // permissions" (14 characters), so setFontSize returns 35.
                    if (menuItemWorker == string.Empty)
                    {
                        menuItemWorker = "my permissions";
                    }
                    labelMyGrants.FontSize = setFontSize(menuItemWorker);
                    labelMyGrants.Text = menuItemWorker;

                    StackLayout contenidoTextoStackMyGrants = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10, 10, 10, 0),
                        HeightRequest = 20,
                        Children =
                        {
                            labelMyGrants,

                        }
                    };


                    // The description label of this tile is left empty.
                    Label labelInfoMyGrants = new Label
                    {
                        FontSize = 12,
                        TextColor = Color.White,
                        Text = toLower("")
                    };

                    StackLayout stackTextMyGrants = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10, 0, 0, 0),
                        Children =
                        {
                            labelInfoMyGrants

                        }
                    };

                    StackLayout contenidoStackMyGrants = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#380F00"),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                            {

                                contenidoTextoStackMyGrants,
                                stackTextMyGrants
                            }
                    };


                    Image imageMyGrants = new Image
                    {
                        Aspect = Aspect.AspectFit,
                        Source = ImageSource.FromFile("enable_user.png"),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center

                    };

                    StackLayout contenidoStackMyGrantsImg = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 80,
                        HeightRequest = 80,
                        Padding = new Thickness(10, 10, 10, 10),
                        Children =
                            {
                                imageMyGrants,
                            }
                    };

                    // Same two-level structure as the herd tile: the image box above, and the
                    // title and description band below.
                    StackLayout stackMyGrants = new Xamarin.Forms.StackLayout
                    {
                        BackgroundColor = Color.FromHex("#380F00"),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,

                        Children = {

                                contenidoStackMyGrantsImg,
                                contenidoStackMyGrants
                            }
                    };

                    this.createRow(screenWidth / 2);
                    //Agrego item a la fila anterior.
                    Grid.SetRow(stackMyGrants, grilla);
                    Grid.SetColumnSpan(stackMyGrants, 2);
                    gridMain.Children.Add(stackMyGrants);
                    var gestureMG = new TapGestureRecognizer();
                    gestureMG.Tapped += (s, e) =>
                    {
                        //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                        OnStackUserGrantFront();
                    };
                    // The recognizer is shared by the outer tile and three inner stacks, so a tap
                    // on any of them opens UserGrantIndex; the horizontal band itself is not given
                    // one.
                    stackMyGrants.GestureRecognizers.Add(gestureMG);
                    contenidoStackMyGrantsImg.GestureRecognizers.Add(gestureMG);
                    contenidoTextoStackMyGrants.GestureRecognizers.Add(gestureMG);
                    stackTextMyGrants.GestureRecognizers.Add(gestureMG);


                    //Nueva fila:
                    grilla++;

                    /*     L O G O U T       */
                    //Traduccion
                    string menuItem = data.GetTranslationText(currentUser.language, "users.actions.logout");
                    // Logout falls back to "logout" when untranslated and uses an empty
                    // description.
                    if (menuItem == string.Empty)
                    {
                        menuItem = "logout";
                    }
                    string menuItemDesc = string.Empty;
                    StackLayout stackLogout = this.styleValbetra.stackLayoutBig(menuItem, menuItemDesc, "#EC6607");
                    // The tile's own height request matches its row height of screenWidth / 2.
                    stackLogout.HeightRequest = screenWidth / 2;

                    this.createRow(screenWidth / 2);

                    Grid.SetRow(stackLogout, grilla);
                    Grid.SetColumnSpan(stackLogout, 2);
                    gridMain.Children.Add(stackLogout);

                    var tapLogout = new TapGestureRecognizer();

                    tapLogout.Tapped += (s, e) =>
                    {
                        //La puse en un metodo aparte, para volver a llamar, por si se necesita.
                        OnStackExit();
                    };

                    // A tap runs OnStackExit, which asks for confirmation before anything is
                    // changed.
                    stackLogout.GestureRecognizers.Add(tapLogout);

                }

                // These handlers are attached after the layout build, so they are wired only when
                // no exception interrupted it.
                buttonProfile.Clicked += ButtonProfile_Clicked;
                buttonRodeg.Clicked += ButtonRodeg_Clicked;

            }



            catch (Exception ex)
            {
                // The message is kept in a local and not shown; the page keeps the rows created
                // before the failure.
                string exp = ex.Message;

            }




        }

        /// <summary>
        /// Opens the ad link with the platform's URI handler. The link carries the stored user's
        /// token after Global.Encrypt and a fixed source marker. It relies on Global.setCurrentUser
        /// having run in the constructor.
        /// </summary>
        void OnStackAd()
        {
            string token = Global.Encrypt(Global.globalCurrentUser.token);
            Device.OpenUri(new Uri(Global.server + "/apiv3/clickXyz?et=" + token + "&s=front_app"));
        }

        /// <summary>
        /// Asks the platform's ISerialRake service to run. DependencyService.Get returns null when
        /// no implementation is registered, hence the null check. Exceptions are caught and only
        /// their message kept.
        /// </summary>
        void ButtonRodeg_Clicked(object sender, EventArgs e)
        {
            try
            {
                //Serial
                ISerialRake serialRake = DependencyService.Get<ISerialRake>();

                if (serialRake != null)
                {
                    serialRake.SerialRake();
                }
            }
            catch (Exception ex)
            {
               String message = ex.Message;
            }
        }

        /// <summary>
        /// Pushes the profile page for the user this menu was built for.
        /// </summary>
        async void ButtonProfile_Clicked(object sender, EventArgs e)
        {

            await this.Navigation.PushAsync(new UserShow(currentUser));

        }

        /// <summary>
        /// Starts and shows the spinner, disables the profile button and shows the progress bar
        /// while a long operation runs; buttonsTrue undoes each of these settings.
        /// </summary>
        void buttonsFalse()
        {
            //Activo spinner:
            awaitActivityIndicator1.IsRunning = true;
            awaitActivityIndicator1.IsVisible = true;
            //Bloqueo botones...

            buttonProfile.IsEnabled = false;
            progressBarSync.IsVisible = true;
            return;
        }


        /// <summary>
        /// Reverse of buttonsFalse: stops and hides the spinner, re-enables the profile button and
        /// hides the progress bar.
        /// </summary>
        void buttonsTrue()
        {

            //Desactivo spinner:
            awaitActivityIndicator1.IsRunning = false;
            awaitActivityIndicator1.IsVisible = false;
            //Desbloqueo botones...
            buttonProfile.IsEnabled = true;
            progressBarSync.IsVisible = false;
            return;
        }

        /// <summary>
        /// Appends one row of absolute height to gridMain; the new row's index equals the number of
        /// rows already defined.
        /// </summary>
        public void createRow(int rowHeight)
        {
            RowDefinition myRow = new RowDefinition();
            myRow.Height = new GridLength(rowHeight);
            gridMain.RowDefinitions.Add(myRow);
        }

        /// <summary>
        /// Appends a 1-star column; after two calls, each column takes half of the grid's width.
        /// </summary>
        public void createColumn()
        {
            ColumnDefinition myColumn = new ColumnDefinition();
            myColumn.Width = new GridLength(1, GridUnitType.Star);
            gridMain.ColumnDefinitions.Add(myColumn);

        }

        /// <summary>
        /// Runs every time the page is shown, including on return from any page pushed from this
        /// menu.
        /// </summary>
        protected override void OnAppearing()
        {
            if (App.statusSynchronization == true)
            {
                // Device.StartTimer keeps calling the toolbar's TickFunction every second for as
                // long as it returns true.
                Func<bool> tickFunction = myToolBar.TickFunction;
                Device.StartTimer(TimeSpan.FromSeconds(1), tickFunction);
            }

            

            // The caption is rebuilt from a fresh count on each appearance, so returning from
            // other pages shows the current number.
            labelAnimalText = string.Empty;

            Animal animal = new Animal();

            using (var data = new DataAccess())
            {
                string animalsText = data.GetTranslationText(currentUser.language, "animals.menu_item").ToString().ToLower();
                // For example, 12 animals and the translation "Animales" give "12 animales".
                labelAnimalText = animal.Cant_animals_farm(currentUser.idApp).ToString() + " " + animalsText;

                // With no translation, the count is read again and joined with the English word
                // "animals".
                if(animalsText == string.Empty)
                {
                    labelAnimalText = animal.Cant_animals_farm(currentUser.idApp).ToString() + " animals";
                }
                
                
            }
            // Copies the caption into the label the constructor placed on the animal tile.
            labelStackAnimal.Text = labelAnimalText;

        }

        /// <summary>
        /// Reloads the user's grants into listUserGrants before opening UserGrantIndex, so the list
        /// passed is read at tap time, not at construction.
        /// </summary>
        async void OnStackUserGrantFront()
        {
            try
            {
                using (var data = new DataAccess())
                {
                    //Busco los permisos que tiene el usuario de la aplicacion
                    listUserGrants = data.GetUsersWithPermissions(currentUser);
                    await this.Navigation.PushAsync(new UserGrantIndex(currentUser, listUserGrants));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }
        }


        /// <summary>
        /// Pushes AnimalControlIndex for the current user; any exception is caught and only its
        /// message kept.
        /// </summary>
        async void OnStackControlFront()
        {
            try
            {
                using (var data = new DataAccess())
                {
                    await this.Navigation.PushAsync(new AnimalControlIndex(currentUser));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }
        }

        /// <summary>
        /// Pushes HerdIndex for the current user with null as its second argument.
        /// </summary>
        async void OnStackHerdFront()
        {
            try
            {
                using (var data = new DataAccess())
                {
                    //Abro las herds del usuario de la aplicacion
                    await this.Navigation.PushAsync(new HerdIndex(currentUser, null));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }
        }

        /// <summary>
        /// Pushes BreedingIndex directly, without opening DataAccess.
        /// </summary>
        async void OnStackBreedingFront()
        {
            await this.Navigation.PushAsync(new BreedingIndex(currentUser));
        }

        /// <summary>
        /// Pushes GeneticResourceIndex for the current user with null as its second argument.
        /// </summary>
        async void OnStackGeneticFront()
        {
            try
            {
                using (var data = new DataAccess())
                {

                    await this.Navigation.PushAsync(new GeneticResourceIndex(currentUser, null));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }

        }

        async void OnStackSummaryFront()
        {

        }

        /// <summary>
        /// Passes the animal count taken in the constructor to AnimalIndex.
        /// </summary>
        async void OnStackAnimalFront()
        {
            try
            {
                using (var data = new DataAccess())
                {
                    //Busco los animales que tiene el usuario de la aplicacion
                    await this.Navigation.PushAsync(new AnimalIndex(currentUser, cantAnimals));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }
        }

        /// <summary>
        /// Reads the farm's precipitations by idApp and hands the list to PrecipitationIndex.
        /// </summary>
        async void OnStackPrecipitationFront()
        {
            try
            {
                using (var data = new DataAccess())
                {

                    List<Precipitation> listPrecipitations = new List<Precipitation>();
                    //Busco las precipitaciones que tiene el usuario de la aplicacion
                    listPrecipitations = data.GetPrecipitationsApp(currentUser.idApp);
                    await this.Navigation.PushAsync(new PrecipitationIndex(currentUser, listPrecipitations));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }

        }

        /// <summary>
        /// Loads the last weighings for the farm's animals by idApp and passes them to WeightIndex.
        /// </summary>
        async void OnStackWeightFront()
        {
            try
            {
                using (var data = new DataAccess())
                {

                    List<Weighing> listWeights = new List<Weighing>();
                    //Busco los últimos pesajes que tiene el usuario de la aplicacion
                    listWeights = data.GetWeighingLastForAnimal(currentUser.idApp);
                    await this.Navigation.PushAsync(new WeightIndex(currentUser, listWeights));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }

        }

        /// <summary>
        /// Loads the last heats for the farm by idApp and passes them to HeatIndex.
        /// </summary>
        async void OnStackHeatsFront()
        {
            try
            {
                using (var data = new DataAccess())
                {

                    List<Heat> lastHeatsForAnimal = new List<Heat>();
                    //Busco los últimos heats  que tiene el usuario de la aplicación
                    lastHeatsForAnimal = data.GetHeatsLastApp(currentUser.idApp);
                    await this.Navigation.PushAsync(new HeatIndex(currentUser, lastHeatsForAnimal));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }

        }

        /// <summary>
        /// Loads the farm's notes as grouped by GetNotesGroupByFarm and passes them to NoteIndex.
        /// </summary>
        async void OnStackNoteFront()
        {
            try
            {
                using (var data = new DataAccess())
                {

                    List<Note> lastNotesForAnimal = new List<Note>();
                    //Busco las notas agrupadas del establecimiento
                    lastNotesForAnimal = data.GetNotesGroupByFarm(currentUser.idApp);
                    await this.Navigation.PushAsync(new NoteIndex(currentUser, lastNotesForAnimal));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }

        }

        /// <summary>
        /// Loads the farm's health events and opens AnimalEventIndex with them and an empty herd
        /// list.
        /// </summary>
        async void OnStackMedicineFront()
        {
            try
            {
                using (var data = new DataAccess())
                {

                    List<AnimalEvent> listAnimalEvents = new List<AnimalEvent>();
                    //Busco los eventos sanitarios que tiene el usuario de la aplicacion
                    listAnimalEvents = data.GetAnimalEventsApp(currentUser.idApp);
                    List<Herd> allHerds = new List<Herd>();
                    await this.Navigation.PushAsync(new AnimalEventIndex(currentUser, listAnimalEvents, allHerds));
                }
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }

        }
        /// <summary>
        /// Brackets its work between buttonsFalse and buttonsTrue; the catch also calls
        /// buttonsTrue, so the spinner is cleared on failure too.
        /// </summary>
        async void OnStackSync()
        {

            try
            {   //Activo barras de controles
                buttonsFalse();

                using (var data = new DataAccess())
                {

                }

                buttonsTrue();
            }
            catch (Exception ex)
            {
                string exp = ex.Message;
                buttonsTrue();
            }

        }

        /// <summary>
        /// Logout sequence: confirm, clear the remembered login, log out on the server with the
        /// spinner shown, then wipe the local token and remember flag, save the user and ask the
        /// platform to close the app. Answering no returns before any of this. An exception stops
        /// the sequence at the step where it occurs.
        /// </summary>
        async void OnStackExit()
        {
            try
            {
                using (var data = new DataAccess())
                {

                    //Traduccion
                    string answer = data.GetTranslationText(currentUser.language, "hobo.messages.logout").ToString();
                    if (answer == string.Empty) { answer = "You have logged out."; }

                    string accept = data.GetTranslationText(currentUser.language, "hobo.boolean_yes");
                    if (accept == string.Empty) { accept = "Yes"; }

                    string cancel = data.GetTranslationText(currentUser.language, "hobo.boolean_no");
                    if (cancel == string.Empty) { cancel = "No"; }


                    // DisplayAlert returns true for the accept button and false for cancel,
                    // whatever their translated texts.
                    bool answerUser = await this.DisplayAlert("Accept", answer, accept, cancel);

                    if (answerUser == false)
                    {
                        return;
                    }

                    // Reached only after the user confirmed.
                    data.ClearRemember();
                }


                //Activo barras de controles
                buttonsFalse();

                ConnectionValbetraAsync connection = new ConnectionValbetraAsync();
                //Log out de valbetra.
                await connection.LogOut(currentUser);

                // The spinner is cleared once the server logout call has returned.
                buttonsTrue();

                //Des-sincronizar el token de usuario para que tenga que volver a ingresar solo al dejar la aplicacion.
                currentUser.token = string.Empty;
                // Saved in a separate DataAccess scope, so the stored user record reflects the
                // logged-out state.
                currentUser.remember_me = false;
                using (var data = new DataAccess())
                {
                    data.UpdateUser(currentUser);
                }

                // Null when the platform registers no ICloseApplication; in that case the app
                // stays open on this page.
                ICloseApplication closeApplication = DependencyService.Get<ICloseApplication>();

                if (closeApplication != null)
                {
                    closeApplication.closeApplication();
                }


            }
            catch (Exception ex)
            {
                string exp = ex.Message;
            }

        }

        /// <summary>
        /// Lowercases using the current culture; a null argument throws NullReferenceException.
        /// </summary>
        public static string toLower(string myString) => myString.ToLower();

        /// <summary>
        /// Picks a title font size from text length: more than 9 characters gives 35, otherwise 50.
        /// For example, "herds" gets 50 and "precipitations" gets 35.
        /// </summary>
        public static int setFontSize(string contentText)
        {
            if (contentText.Length > 9)
            {
                return 35;
            }
            else
            {
                return 50;
            }
        }

    }
}
