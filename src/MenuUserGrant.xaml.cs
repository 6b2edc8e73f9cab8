using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using System.Net.Http;
using Plugin.Connectivity;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using SyreLin.Classes;

namespace SyreLin
{
    public partial class MenuUserGrant : ContentPage
    {
        private User currentUser;
        /// <summary>
        /// One label is shared between the grid tile and the code that refreshes the animal count,
        /// so updating its Text updates the tile in place.
        /// </summary>
        private Label labelStackAnimal = new Label();
        private string labelAnimalText = String.Empty;
        private int grant_user_id;
        private string grant_email;

        private Button buttonParcel = new Button();
        private Button buttonSync = new Button();

        /// <summary>
        /// Read once when the page is created. A later change to Global.globalCurrentUser is not
        /// seen by the synchronization calls that pass this field.
        /// </summary>
        User globalUser = Global.globalCurrentUser;

        string textDownloadSync;
        string textDownloadObject;

        Styles styleValbetra = new Styles();
		List<UserGrant> listUserGrantBasic = new List<UserGrant>();
		/// <summary>
		/// Read once when the page is created. Every row is half the screen width by integer
		/// division, e.g. 375 gives rows of 187.
		/// </summary>
		int screenWidth = DependencyService.Get<IScreenData> ().widthScreen();

		public MenuUserGrant (int user_id, string email, User user, List<UserGrant> userGrantsBasic)
		{
			try{
				//Carga la el contenido del menu
				InitializeComponent();
				//Carga la lista de permisos sin tenerenen cuenta el parcel
				listUserGrantBasic = userGrantsBasic;
				//asigna usuario de grant apra traer datos
				grant_user_id=user_id;
				// grant_user_id, grant_email and currentUser must all be set before the toolbar is
				// built below. The toolbar call goes through grantOwnerUser, which reads all three
				// when it has to insert a missing owner row.
				grant_email = email;
				//recibe usuario actual logueado
				currentUser = user;
				//asigno el padding para la altura del menu por arriba
				this.Padding = Device.OnPlatform ( new Thickness (0, 20, 3, 3),
					new Thickness ( 0, 20, 3, 3),
					new Thickness ( 0, 20, 3, 3) );
				//crea el toolbar
				MyToolBarUserGrants toolBar = new MyToolBarUserGrants (grantOwnerUser(), this, Navigation);

				//Se crean y traen las variables
				using (DataAccess datos = new DataAccess ())
				{
					//traer textos del archivo de udioma
					textDownloadSync =  datos.GetTranslationText(currentUser.language, "app.synchronization");
					//validas si el archivo traido de sqlite es vacio
					if (textDownloadSync == String.Empty)
					{
						// Fallback when the translation table has no entry for this language. It
						// is used as the prefix of every status line during synchronization.
						textDownloadSync = "Synchronizing:";
					}
				}

				//crear grid a renderizar
				createGrid ();

			}
			catch(Exception ex){
				var message = ex.Message;
			}
		}

        //crear la grilla
        private void createGrid()
        {
            // Build the grid only once per page. buttonSync and labelStackAnimal are fields, and
            // the Clicked handler is subscribed at the end of this method, so a second call would
            // place them again and fire ButtonSync_Clicked twice per tap.
            using (DataAccess datos = new DataAccess())
            {
                //llama los permisos para animales
                bool append_animal = false;
                bool append_animal_controller = false;
                int columns = 0;
                int rows = 0;

                //llama los permisos para animales
                var task_animal = new UserGrant();
                // Null when there is no grant row for this owner, user and feature. A tile is
                // drawn only when a row exists and read_permission is true.
                task_animal = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "Animal");
                if (task_animal != null)
                {
                    //si hay algo en la tabla y el permiso de lectura esta en true
                    if (task_animal.read_permission == true)
                    {
						// append_animal is still false at this point, so row 0 is always created
						// when Animal is readable.
						if(append_animal == false)
						{
							//crear fila
							createRow (screenWidth/2);
						}

                        //declarar animal
                        Animal myAnimal = new Animal();

                        //usuario actual
                        var myUser = grantOwnerUser();
                        
                        //CreaImagen
                        var imgAnimal = new Image
                        {
                            Aspect = Aspect.Fill,                            
                        };
                        imgAnimal.Source = ImageSource.FromFile("animalcowwhite.png");
                        imgAnimal.VerticalOptions = LayoutOptions.Center;
                        imgAnimal.HorizontalOptions = LayoutOptions.Center;
                        imgAnimal.WidthRequest = 80;
                        imgAnimal.HeightRequest = 80;

                        //Stacl imagen
                        StackLayout stackAnimalImage = new StackLayout();
                        stackAnimalImage.HorizontalOptions = LayoutOptions.Center;
                        stackAnimalImage.VerticalOptions = LayoutOptions.Center;
                        stackAnimalImage.Padding = new Thickness(5, 10, 5, 5);
                        stackAnimalImage.Children.Add(imgAnimal);

                        labelStackAnimal.HorizontalOptions = LayoutOptions.Center;
                        labelStackAnimal.TextColor = Color.FromHex("#FFFFFF");
                        labelStackAnimal.FontSize = 13;
                        // labelAnimalText is still empty while the grid is built. The count
                        // appears once OnAppearing or a completed synchronization fills it.
                        labelStackAnimal.Text = labelAnimalText;
                        //Stack texto
                        StackLayout stackAnimalText = new StackLayout();
                        stackAnimalText.Padding = new Thickness(0, 10, 0, 0);
                        stackAnimalText.HorizontalOptions = LayoutOptions.Center;
                        stackAnimalText.HeightRequest = 30;
                        stackAnimalText.Children.Add(labelStackAnimal);

                        //Designar color de fondo
                        //Layout paternhorizontal, con orientacion vertical
                        StackLayout stackParent = new StackLayout { Orientation = StackOrientation.Vertical };
                        stackParent.HorizontalOptions = LayoutOptions.FillAndExpand;
                        stackParent.BackgroundColor = Color.FromHex("#84A225");
                        //Parent INDICE 3 AGREGADO
                        stackParent.Children.Add(stackAnimalText);
                        //Parent INDICE 2 AGREGADO
                        stackParent.Children.Add(stackAnimalImage);

						//Se agrega el layout a la grilla -- layout, columna:0, fila:0
						Grid.SetRow (stackParent, rows);
						Grid.SetColumn (stackParent, columns);
						gridMain.Children.Add (stackParent);
						//click layout parent
						var layoutTap = new TapGestureRecognizer();
						layoutTap.Tapped += (s, e) => {
							OnStackAnimal();
						};
						stackParent.GestureRecognizers.Add(layoutTap);

						// Marks the left cell of row 0 as used and moves on to the right column.
						append_animal = true;
						columns++;
                    }
                }

                //csrear fila vacia para animales, si mi otra fila no tiene nada
                if ((append_animal == true && append_animal_controller == false) || (append_animal == false && append_animal_controller == true))
                {
                    //CrearLayout completo
                    StackLayout stackSmall = styleValbetra.stackLayoutSmall(string.Empty, string.Empty, "#84A225", "#FFFFFF");
                    //Agregar a la grilla
                    Grid.SetRow(stackSmall, rows);
                    // Only the Animal tile can set a flag in this first block, so this filler
                    // appears only next to it. columns is 1 here, which puts the filler in the
                    // right cell of row 0.
                    Grid.SetColumn(stackSmall, columns);
                    gridMain.Children.Add(stackSmall);
                    // The next half-width pair starts again at column 0.
                    columns = 0;
                }
                //cas sino tienen nada ninguno
                if (append_animal != true && append_animal_controller != true)
                {
                    //CrearLayout de vaimonio
                    StackLayout stackBig = styleValbetra.stackLayoutBig(string.Empty, string.Empty, "#84A225");
                    //se cmabia el alto por defecto
                    stackBig.HeightRequest = 150;
                    //Agregar a la grilla
                    Grid.SetRow(stackBig, rows);
                    // No Animal tile: a placeholder spans both columns of row 0 instead, so the
                    // rows below keep their position.
                    Grid.SetColumnSpan(stackBig, 2);
                    gridMain.Children.Add(stackBig);
                    columns = 0;
                }

                //llama los permisos para potreros
                var task_herd = new UserGrant();
                task_herd = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "Herd"); ;
                if (task_herd != null)
                {
                    //si hay algo en la tabla y el permiso de lectura esta en true
                    if (task_herd.read_permission == true)
                    {
						//corre la columna
						rows++;
						//crear fila
						createRow (screenWidth/2);

						//Stack mini para poner sobre el logo
						//CreaStack que contenga la imagen
						StackLayout stackBlackText = new StackLayout();
						stackBlackText.VerticalOptions = LayoutOptions.FillAndExpand;
						stackBlackText.HorizontalOptions = LayoutOptions.FillAndExpand;
						stackBlackText.Padding = new Thickness(10, 10, 10, 0);
						stackBlackText.HeightRequest = 20;

						//Label HERDS
						//Crear label
						Label labelHerds = new Label();
						labelHerds.TextColor = Color.White;

						//compara si el texto esta vacio
						string textHerds = datos.GetTranslationText(currentUser.language, "herds.menu_item");
						if (textHerds == String.Empty)
						{
							labelHerds.Text = "herds";
						}
						else
						{
							// The fallback above is already lowercase. Only translated text is
							// lowered.
							labelHerds.Text = textHerds.ToLower();
						}
						// The size depends on the final label text, so it must be set after the
						// text.
						labelHerds.FontSize = setFontSize(labelHerds.Text);

						stackBlackText.Children.Add(labelHerds);

						//Label descripcion
						Label labelEmptySpace = new Label();
						labelEmptySpace.FontSize = 12;
						labelEmptySpace.TextColor = Color.White;

						//compara si el texto esta vacio
						string descHerds = datos.GetTranslationText(currentUser.language, "herds.menu_desc");
						if (descHerds == String.Empty)
						{
							labelEmptySpace.Text = "view or configure herds and alerts.";
						}
						else
						{
							labelEmptySpace.Text = descHerds.ToLower();
						}

						//Designar espacio
						StackLayout stackBlackEmptyHeight = new StackLayout();
						stackBlackEmptyHeight.VerticalOptions = LayoutOptions.FillAndExpand;
						stackBlackEmptyHeight.HorizontalOptions = LayoutOptions.FillAndExpand;
						stackBlackEmptyHeight.Padding = new Thickness(10, 0, 0, 0);
						//add childs
						stackBlackEmptyHeight.Children.Add(labelEmptySpace);

						//Designar color de fondo
						StackLayout stackBlackLeft = new StackLayout();
						stackBlackLeft.BackgroundColor = Color.FromHex("#380F00");
						stackBlackLeft.VerticalOptions = LayoutOptions.FillAndExpand;
						stackBlackLeft.HorizontalOptions = LayoutOptions.FillAndExpand;
						stackBlackLeft.Orientation = StackOrientation.Vertical;
						stackBlackLeft.Children.Add(stackBlackText);
						stackBlackLeft.Children.Add(stackBlackEmptyHeight);

						//CreaImagen
						var imgMedicine = new Image
						{
							Aspect = Aspect.Fill,
						};
						imgMedicine.Source = ImageSource.FromFile("herd.png");
						imgMedicine.VerticalOptions = LayoutOptions.Center;
						imgMedicine.HorizontalOptions = LayoutOptions.Center;

						//CreaStack que contenga la imagen
						StackLayout stackImg = new StackLayout();
						stackImg.HorizontalOptions = LayoutOptions.Start;
						stackImg.VerticalOptions = LayoutOptions.Center;
						stackImg.WidthRequest = 80;
						stackImg.HeightRequest = 80;
						stackImg.Padding = new Thickness(10, 10, 10, 10);
						stackImg.Children.Add(imgMedicine);

						//Order stack por size de la pantalla
						StackLayout stackBlank = new StackLayout();
						stackBlank.BackgroundColor = Color.FromHex("#380F00");
						stackBlank.VerticalOptions = LayoutOptions.FillAndExpand;
						stackBlank.HorizontalOptions = LayoutOptions.FillAndExpand;
						stackBlank.Orientation = StackOrientation.Horizontal;
						// The tile asks for 150 high inside a row that is half the screen width.
						stackBlank.HeightRequest = 150;
						stackBlank.Children.Add(stackImg);
						stackBlank.Children.Add(stackBlackLeft);

						//Se agrega el layout a la grilla -- layout, columna:0, fila:0
						Grid.SetRow(stackBlank, rows);
						Grid.SetColumnSpan(stackBlank, 2);
						gridMain.Children.Add(stackBlank);
						//click layout parent
						var layoutTapHerds = new TapGestureRecognizer();
						layoutTapHerds.Tapped += (s, e) =>
						{
							OnStackHerd();
						};
						// The same recognizer is attached to the outer tile and three inner
						// stacks, so a tap on the image, the title or the description opens herds.
						stackBlank.GestureRecognizers.Add(layoutTapHerds);
						stackImg.GestureRecognizers.Add(layoutTapHerds);
						stackBlackText.GestureRecognizers.Add(layoutTapHerds);
						stackBlackEmptyHeight.GestureRecognizers.Add(layoutTapHerds);

					}
                }

                //llama los permisos para naimals control
                var task_animal_controller = new UserGrant();
                task_animal_controller = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "AnimalControl"); ;
                if (task_animal_controller != null)
                {
                    //si hay algo en la tabla y el permiso de lectura esta en true
                    if (task_animal_controller.read_permission == true)
                    {
						//corre la columna
						rows++;
						//crear fila
						createRow (screenWidth/2);

                        //compara si el texto esta vacio
                        string textControl = datos.GetTranslationText(currentUser.language, "animal_controls.menu_item");
                        if (textControl == String.Empty)
                        {
                            textControl = "milkings";
                        }
                        string descControl = datos.GetTranslationText(currentUser.language, "animal_controls.menu_desc");
                        if (descControl == String.Empty)
                        {
                            descControl = "view or upload new milk control data.";
                        }
                        //Crear layout completo
                        StackLayout stackAnimalController = styleValbetra.stackLayoutBig(textControl, descControl, "#EC6608");
                        // Full-width tile spanning both columns of its own row.
                        stackAnimalController.HeightRequest = 150;
                        //Agregar a la grilla
                        Grid.SetRow(stackAnimalController, rows);
                        Grid.SetColumnSpan(stackAnimalController, 2);
                        gridMain.Children.Add(stackAnimalController);
                        //layout animals controllers
                        var layoutTapController = new TapGestureRecognizer();
                        layoutTapController.Tapped += (s, e) =>
                        {
                            OnStackControl();
                        };
                        stackAnimalController.GestureRecognizers.Add(layoutTapController);
                    }
                }


				//llama los permisos para genes 
				var task_genetic = new UserGrant();
				task_genetic = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "GeneticResource");
				if (task_genetic != null)
				{
					//si hay algo en la tabla y el permiso de lectura esta en true
					if (task_genetic.read_permission == true)
					{
						//corre la columna
						rows++;
						//crear fila
						createRow (screenWidth/2);

						//compara si el texto esta vacio
						string textGenetic = datos.GetTranslationText(currentUser.language, "genetic_resources.menu_item");
						if (textGenetic == String.Empty)
						{
							textGenetic = "genetics";
						}
						string descGenetic = datos.GetTranslationText(currentUser.language, "genetic_resources.menu_desc");
						if (descGenetic == String.Empty)
						{
							descGenetic = "manage genetic resources and sires.";
						}
						//Crear layout completo
						StackLayout stackGenetics = styleValbetra.stackLayoutBig(textGenetic, descGenetic, "#EC6608");
						// Full-width tile spanning both columns of its own row.
						stackGenetics.HeightRequest = 150;
						//Agregar a la grilla
						Grid.SetRow(stackGenetics, rows);
						Grid.SetColumnSpan(stackGenetics, 2);
						gridMain.Children.Add(stackGenetics);
						//layout animals genetics
						var layoutTapGenetic = new TapGestureRecognizer();
						layoutTapGenetic.Tapped += (s, e) =>
						{
							OnStackGenetic();
						};
						stackGenetics.GestureRecognizers.Add(layoutTapGenetic);
					}
				}


                //Aumantar columnas para que no queden cruzadso estos con los demas
                //reinicializar variables o de lo contrariio quedaran en true
                append_animal = false;
                // Reset for the next pair of half-width tiles. They start at column 0 on a new row
                // index, and rows advances even if neither tile ends up shown.
                append_animal_controller = false;
                columns = 0;

                //corre la columna
                rows++;

                //llama los permisos para potreros
                var task_precipitation = new UserGrant();
                task_precipitation = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "Precipitation");
                if (task_precipitation != null)
                {
                    //si hay algo en la tabla y el permiso de lectura esta en true
                    if (task_precipitation.read_permission == true)
                    {
						//crear fila
						createRow (screenWidth/2);

						//llama el texto de la tabla
						string textPrecipitation = datos.GetTranslationText (currentUser.language, "precipitations.menu_item").ToString ().ToLower ();

						//compara si el texto esta vacio
						if (textPrecipitation == string.Empty) {
							textPrecipitation = "precipitations";
						}

						//CrearLayout completo
						StackLayout stackMedicine = styleValbetra.stackLayoutSmall ("rain.png", textPrecipitation, "#6FB896", "#FFFFFF");
						//Agregar a la grilla
						Grid.SetRow (stackMedicine, rows);
						Grid.SetColumn (stackMedicine, columns);
						gridMain.Children.Add (stackMedicine);
						//layout precipitations
						var layoutTapMedicine = new TapGestureRecognizer ();
						layoutTapMedicine.Tapped += (s, e) => {
							OnStackPrecipitation ();
						};
						stackMedicine.GestureRecognizers.Add (layoutTapMedicine);

						// Marks the left cell as used, so Weighing does not create another row.
						append_animal = true;
						columns++;
                    }
                }

                //llama los permisos para weighing
                var task_weighing = new UserGrant();
                task_weighing = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "Weighing");
                if (task_weighing != null)
                {
                    //si hay algoen la tabla y el permiso de lectura esta en true
                    if (task_weighing.read_permission == true)
                    {
						//crear fila
						if (append_animal == false) {
							// Precipitation, when shown, has already created this row. The row is
							// added here only when Weighing is the first tile of the pair.
							createRow (screenWidth/2);
						}

                        //llama el texto de la tabla
                        string textWeighing = datos.GetTranslationText(currentUser.language, "weighings.menu_item").ToString().ToLower();
                        if (textWeighing == String.Empty)
                        {
                            textWeighing = "weighings";
                        }

                        //CrearLayout completo
                        StackLayout stackWeight = styleValbetra.stackLayoutSmall("weighing1.png", textWeighing, "#380F00", "#FFFFFF");
                        //Agregar a la grilla
                        Grid.SetRow(stackWeight, rows);
                        // Column 1 when Precipitation sits on the left, column 0 when it is
                        // absent.
                        Grid.SetColumn(stackWeight, columns);
                        gridMain.Children.Add(stackWeight);
                        //layout weights
                        var layoutTapWeight = new TapGestureRecognizer();
                        layoutTapWeight.Tapped += (s, e) =>
                        {
                            OnStackWeight();
                        };
                        stackWeight.GestureRecognizers.Add(layoutTapWeight);

                        // Marks the right cell, which the filler check below reads.
                        append_animal_controller = true;
                        columns++;
                    }
                }

                //csrear fila vacia para animales, si mi otra fila no tiene nada
                if ((append_animal == true && append_animal_controller == false) || (append_animal == false && append_animal_controller == true))
                {
                    //CrearLayout completo
                    StackLayout stackSmall = styleValbetra.stackLayoutSmall(string.Empty, string.Empty, "#84A225", "#FFFFFF");
                    //Agregar a la grilla
                    Grid.SetRow(stackSmall, rows);
                    // Exactly one tile of the pair is shown. The filler takes the other cell
                    // (column 1) so the row is not left half empty.
                    Grid.SetColumn(stackSmall, columns);
                    gridMain.Children.Add(stackSmall);
                    columns = 0;
                }

                //Aumantar columnas para que no queden cruzadso estos con los demas
                //reinicializar variables o de lo contrariio quedaran en true
                append_animal = false;
                append_animal_controller = false;
                //retorna valor inicial de las columnas
                columns = 0;

                //llama los permisos para potreros
                var task_heat = new UserGrant();
                task_heat = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "Heat");
                if (task_heat != null)
                {
                    //si hay algo en la tabla y el permiso de lectura esta en true
                    if (task_heat.read_permission == true)
                    {
						//corre las filas
						rows++;

						//crear fila
						createRow (screenWidth/2);

                        //llama el texto de la tabla
                        string textMH = datos.GetTranslationText(currentUser.language, "heats.menu_item").ToString().ToLower();
                        if (textMH == String.Empty)
                        {
                            textMH = "heats";
                        }

                        //CrearLayout completo
                        StackLayout stackMh = styleValbetra.stackLayoutSmall("heat.png", textMH, "#EC6608", "#FFFFFF");
                        //Agregar a la grilla
                        Grid.SetRow(stackMh, rows);
                        Grid.SetColumn(stackMh, columns);
                        gridMain.Children.Add(stackMh);
                        //layout mh heats
                        var layoutTapMh = new TapGestureRecognizer();
                        layoutTapMh.Tapped += (s, e) =>
                        {
                            OnStackHeats();
                        };
                        stackMh.GestureRecognizers.Add(layoutTapMh);

						//se aumanta para caundo se llame el siguiente recuadro se cree a la izq
						append_animal = true;
                        columns++;
                    }
                }

                //llama los permisos para potreros
                var task_animal_event = new UserGrant();
                task_animal_event = datos.GetUserGrantByFeature(grant_user_id, currentUser.id, "AnimalEvent");
                if (task_animal_event != null)
                {
                    //si hay algo en la tabla y el permiso de lectura esta en true
                    if (task_animal_event.read_permission == true)
                    {
						//corre las filas
						//crear fila
						if (append_animal == false) {
							// Heat, when shown, has already advanced rows and created the row.
							// This tile opens its own row only when Heat is absent.
							rows++;
							createRow (screenWidth/2);
						}

                        //llama el texto de la tabla
                        string textHealth = datos.GetTranslationText(currentUser.language, "animal_events.menu_item").ToString().ToLower();
                        if (textHealth == String.Empty)
                        {
                            textHealth = "health events";
                        }

                        //CrearLayout completo
                        StackLayout stackMedicine = styleValbetra.stackLayoutSmall("health.png", textHealth, "#84A225", "#FFFFFF");
                        //Agregar a la grilla
                        Grid.SetRow(stackMedicine, rows);
                        // Column 1 beside Heat, or column 0 when Heat is absent.
                        Grid.SetColumn(stackMedicine, columns);
                        gridMain.Children.Add(stackMedicine);
                        //layout events
                        var layoutTapMedicine = new TapGestureRecognizer();
                        layoutTapMedicine.Tapped += (s, e) =>
                        {
                            OnStackMedicine();
                        };
                        stackMedicine.GestureRecognizers.Add(layoutTapMedicine);

                        // Marks the right cell, which the filler check below reads.
                        append_animal_controller = true;
                        columns++;
                    }
                }

                //csrear fila vacia para animales, si mi otra fila no tiene nada
                if ((append_animal == true && append_animal_controller == false) || (append_animal == false && append_animal_controller == true))
                {
                    //CrearLayout completo
                    StackLayout stackSmall = styleValbetra.stackLayoutSmall(string.Empty, string.Empty, "#84A225", "#FFFFFF");
                    //Agregar a la grilla
                    Grid.SetRow(stackSmall, rows);
                    Grid.SetColumn(stackSmall, columns);
                    gridMain.Children.Add(stackSmall);
                    columns = 0;
                }



                //// Fila 3
                //corre la columna
                rows++;


                //crear fila
                createRow (screenWidth/2);

                //Crear linea horizontal sincronizacion
                buttonSync.BackgroundColor = Color.FromHex("#84A225");
                buttonSync.VerticalOptions = LayoutOptions.FillAndExpand;
                buttonSync.HorizontalOptions = LayoutOptions.FillAndExpand;
                buttonSync.TextColor = Color.White;
                buttonSync.Image = new FileImageSource
                {
                    //tag imagen
                    File = "move100.png"
                };
                // The button text is chosen by an exact "es_AR" match, not from the translation
                // table. Any other language gets the English text.
                if (currentUser.language == "es_AR")
                {
                    buttonSync.Text = "Sincronización";
                }
                else
                {
                    buttonSync.Text = "Synchronization";
                }

                //Layout parent
                StackLayout stackParent3 = new StackLayout { Orientation = StackOrientation.Vertical };
                stackParent3.HorizontalOptions = LayoutOptions.FillAndExpand;
                stackParent3.BackgroundColor = Color.FromHex("#84A225");
                //Parent INDICE 1 AGREGADO
                stackParent3.Children.Add(buttonSync);

				//Se agrega el layout a la grilla -- layout, columna:2, fila:2
				Grid.SetRow (stackParent3, rows);
				Grid.SetColumnSpan (stackParent3, 2);
				gridMain.Children.Add(stackParent3);

            }

			//Agregar evento a los botones
			buttonSync.Clicked += new EventHandler(ButtonSync_Clicked);

        }

        //metodo para crear una fila
        public void createRow(int rowHeight)
        {
            //Se agrega la fila a la grilla
            RowDefinition rowDefinition = new RowDefinition();
            // GridLength with a number is an absolute height, so rows do not resize with their
            // content.
            rowDefinition.Height = new GridLength(rowHeight);
            gridMain.RowDefinitions.Add(rowDefinition);
        }

        //metodo para cambiar falso
        private void buttonsFalse()
        {
            // Disables both buttons and shows the progress controls. buttonsTrue restores them,
            // and it is called on success and in the catch, so the controls come back after a
            // failure too.
            awaitActivityIndicator1.IsRunning = true;
            awaitActivityIndicator1.IsVisible = true;
            buttonParcel.IsEnabled = false;
            buttonSync.IsEnabled = false;
            progressBarSync.IsVisible = true;
            labelActivitySync.IsVisible = true;
        }

        //metodo para cambiar false
        private void buttonsTrue()
        {
            awaitActivityIndicator1.IsRunning = false;
            awaitActivityIndicator1.IsVisible = false;
            buttonParcel.IsEnabled = true;
            buttonSync.IsEnabled = true;
            progressBarSync.IsVisible = false;
            labelActivitySync.IsVisible = false;
        }

        //usuario dueño de la finca compartida
        public User grantOwnerUser()
        {
            // Returns the owner of the shared farm, looked up by grant_user_id. This is not
            // read-only: if the owner is not stored locally, a new row is inserted with the grant
            // id, the email passed to the page and the logged-in user's language. Later calls then
            // find that row.
            User user = new User();
            using (DataAccess data = new DataAccess())
            {
                user = data.GetUser(grant_user_id);
                //Se hacen los inserts necesarios
                if (user == null)
				{
					user = new User ();
					user.id = grant_user_id;
					user.language = currentUser.language;
					user.email_address = grant_email;
					data.InsertUser(user);
					// The owner is read back from the store instead of returning the object just
					// built, so the caller gets whatever the store holds for that id after the
					// insert.
					user = data.GetUser(user.id);
				}

            }
            return user;
        }

        //metodo para convertira a minuscula
        public static string toLower(string myString)
        {
            // myString must not be null.
            return myString.ToLower();
        }

        //metodo para tamano de letra
        public static int setFontSize(string contentText)
        {
            // Longer titles get a smaller font, e.g. "herds" (5 characters) gets 50 and an
            // 11-character title gets 35.
            if (contentText.Length > 9)
            {
                return 35;
            }
            else
            {
                return 50;
            }
        }

        private async void ButtonSync_Clicked(object sender, EventArgs e)
        {
            try
            {
                //buttons false
                buttonsFalse();

                // Repeats what buttonsFalse already set and adds the color for this run.
                awaitActivityIndicator1.IsRunning = true;
                awaitActivityIndicator1.IsVisible = true;
                awaitActivityIndicator1.Color = Color.FromHex("#84A225");

                //Progreso inicial
                double progress = 0.03;

                //sincronizar
                Synchronization synchronization = new Synchronization();
                using (DataAccess data = new DataAccess())
                {  

					//progreso
					progressBarSync.Progress = progress;

					textDownloadObject = data.GetTranslationText(currentUser.language, "users.menu_desc");
					if (textDownloadObject == String.Empty)
					{
						textDownloadObject = "user";
					}		

					// The status line is the synchronization prefix followed by the name of the
					// part being imported.
					labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
					//Crear api de usergrants
					await synchronization.userGrantSynchronization(currentUser, String.Empty, 0);


					//Progreso
					progress = 0.06;
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);     

					//Importar los Herds y Animals
					textDownloadObject = data.GetTranslationText(currentUser.language, "herds.menu_item");
					if (textDownloadObject == String.Empty)
				    {
						textDownloadObject = "herds";
				    }
					// Grants are read after userGrantSynchronization has run, so sections are
					// chosen from the refreshed permissions, not from the ones the grid was drawn
					// with.
					UserGrant grantHerd = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "Herd");
					UserGrant grantAnimal = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "Animal");

					// Herds are imported if either Herd or Animal is readable, because animals are
					// fetched herd by herd and need the herd list even without Herd permission.
					if ((grantHerd != null && grantHerd.read_permission == true) || (grantAnimal != null && grantAnimal.read_permission == true))
					{
						labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
						// These calls pass globalUser plus the owner's email and id. The grant
						// list above was synchronized with currentUser.
						await synchronization.herdsSynchronization(globalUser, grant_email, grant_user_id, null);

						//Progreso
						progress = progress+0.05;
						await progressBarSync.ProgressTo(progress, 250, Easing.Linear); 

						//Animales por Herd - no parcel ni Herds
						//mostrar en la barra que importa
						textDownloadObject = data.GetTranslationText(currentUser.language, "animals.menu_item");
						if (textDownloadObject == String.Empty)
						{
							textDownloadObject = "animals";
						}
						// The herd list is read from the local store after herdsSynchronization,
						// filtered by the owner's idApp. The per-herd steps below depend on that
						// call having stored the herds first.
						List<Herd> herds = data.GetHerdsApp(grantOwnerUser().idApp); 
						foreach(Herd herd in herds)
						{
							if (grantHerd != null && grantHerd.read_permission == true)
				    		{
								// Herd details are fetched only with Herd permission, and the
								// animals of the herd only with Animal permission. Either can run
								// alone.
								await synchronization.herdDetailSynchronization(globalUser, grant_email, grant_user_id, herd);
 							}
 							if (grantAnimal != null && grantAnimal.read_permission == true)
				    		{
								labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
								await synchronization.animalsSynchronizationByHerd(globalUser, grant_email, grant_user_id, herd);
								// Animal details are fetched by herd.id after the herd's animals
								// have been stored.
								await synchronization.animalDetailsByHerdSynchronization(globalUser, grant_email, grant_user_id, herd.id);
							}
							//Progreso decimal
							progress = progress+0.03;
							await progressBarSync.ProgressTo(progress, 250, Easing.Linear);
						}

					}

                    // Milkings
					UserGrant grantMilking = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "AnimalControl");
					if (grantMilking != null && grantMilking.read_permission == true)
					{
						textDownloadObject = data.GetTranslationText(currentUser.language, "animal_controls.menu_item");
						if (textDownloadObject == String.Empty)
						{
							textDownloadObject = "milkings";
						}
						labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
						await synchronization.animalControlSynchronization(globalUser, grant_email, grant_user_id, null);
						// Control details are fetched after the controls themselves.
						await synchronization.controlDetailSynchronization(globalUser, grant_email, grant_user_id);
					}

					//Progreso
					progress = progress+0.1;
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

					// Heats
					UserGrant grantHeat = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "Heat");
					if (grantHeat != null && grantHeat.read_permission == true)
					{
						textDownloadObject = data.GetTranslationText(currentUser.language, "heats.menu_item");
						if (textDownloadObject == String.Empty)
						{
							textDownloadObject = "heats";
						}
						labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
						await synchronization.heatsSynchronization(globalUser, grant_email, grant_user_id, null);
					}

					//Progreso
					progress = progress+0.05;
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

					// Weather
					UserGrant grantWeather = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "Precipitation");
					if (grantWeather != null && grantWeather.read_permission == true)
					{
						textDownloadObject = data.GetTranslationText(currentUser.language, "precipitations.menu_item");
						if (textDownloadObject == String.Empty)
						{
							textDownloadObject = "precipitations";
						}
						labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
						await synchronization.precipitationsSynchronization(globalUser, grant_email, grant_user_id, null);
					}

					//Progreso
					progress = progress+0.05;
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

					// Weight
					UserGrant grantWeight = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "Weighing");
					if (grantWeight != null && grantWeight.read_permission == true)
					{
						// The label comes from the weighings heading key, not from the menu item
						// key used for the tile.
						textDownloadObject = data.GetTranslationText(currentUser.language, "animals.collection.heading.weighings");
						if (textDownloadObject == String.Empty)
						{
							textDownloadObject = "Weight Evolution";
						}
						labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
						await synchronization.weighingSynchronization(globalUser, grant_email, grant_user_id, null);
					}

					//Progreso
					progress = progress+0.05;
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

					// Genetic resources
					UserGrant grantGenetics = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "GeneticResource");
					if (grantGenetics != null && grantGenetics.read_permission == true)
					{
						textDownloadObject = data.GetTranslationText(currentUser.language, "genetic_resources.menu_item");
						if (textDownloadObject == String.Empty)
						{
							textDownloadObject = "genetics";
						}
						labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
						await synchronization.geneticResourceSynchronization(globalUser, grant_email, grant_user_id, null);
					}

					//Progreso
					progress = progress+0.05;
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);

					// Animal health events
					UserGrant grantHealth = data.GetUserGrantByFeature(grant_user_id, currentUser.id, "AnimalEvent");
					if (grantHealth != null && grantHealth.read_permission == true)
					{
						// The label comes from the herd input title key, not from the tile's menu
						// item key.
						textDownloadObject = data.GetTranslationText(currentUser.language, "animal_events.herd_input.main_title");
						if (textDownloadObject==String.Empty)
						{
							textDownloadObject = "Animal health events";
						}				
						labelActivitySync.Text = textDownloadSync + " " + textDownloadObject;
						await synchronization.animalEventsSynchronization(globalUser, grant_email, grant_user_id, null);
					}


					//Progreso
					progress = progress+0.05;
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);  

					//Progreso Completado
					progress = 1.00;
					// The bar ends at 1.00 whatever the sum of the steps reached.
					await progressBarSync.ProgressTo(progress, 250, Easing.Linear);   

					// A separate instance is used only to write the log entry.
					Synchronization logs = new Synchronization();

					//agregar siempre el log vacio para el API de syncregistereds
					if (data.LastApiLog("import", "UserGrant", true, currentUser.id, string.Empty) == null){
						//agregar vacio apra siempre
						logs.SaveApiLog("import", "UserGrant", true, String.Empty, 0, currentUser.id, String.Empty);
					}

				} 

				//labels naimls
				labelAnimalText = String.Empty;

				//add animal count
				//declarar animal
				Animal myAnimal = new Animal();

				//app
				using (DataAccess data = new DataAccess())
				{
					// Same count refresh as OnAppearing, so the tile shows the newly imported
					// animals without leaving the page.
					string textAnimals = data.GetTranslationText(grantOwnerUser().language, "animals.menu_item").ToString().ToLower();
					if (textAnimals == String.Empty)
					{
						textAnimals = "animals";
					}
					// The count is read from the owner's farm (idApp), not the logged-in user's.
					labelAnimalText = myAnimal.Cant_animals_farm(grantOwnerUser().idApp).ToString() + " " + textAnimals;
					labelStackAnimal.Text = labelAnimalText;
				}

				//buttons false
				buttonsTrue();
            }
            catch (Exception ex)
            {
                //buttons true
                buttonsTrue();
                // The error is shown after the controls are re-enabled, so the user can retry
                // right away.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        //abrir animal
        private async void OnStackAnimal()
        {
            try
            {
                using (DataAccess dataExistUser = new DataAccess())
                {
                    //usar el usurio nuevo para FARMS
                    User currentUser = grantOwnerUser();
                    //declarar animal
                    Animal myAnimal = new Animal();
                    //Get cantidad de animales para animal header
                    int cantAnimals = myAnimal.Cant_animals_farm(grantOwnerUser().idApp);
                    //llama la tabla
                    await Navigation.PushAsync(new AnimalIndex(currentUser, cantAnimals));
                }
            }
            catch (Exception ex)
            {

            }
        }

        //abrir herds
        private async void OnStackHerd()
        {
            try
            {
                //usar el usurio nuevo para FARMS
                User currentUser = grantOwnerUser();
                using (DataAccess dataExistUser = new DataAccess())
                {
                    //llama la tabla
					await Navigation.PushAsync(new HerdIndex(currentUser, null));
                }
            }
            catch (Exception ex)
            {

            }
        }

        //abrir controllers
        private async void OnStackControl()
        {
            try
            {
                using (DataAccess dataExistUser = new DataAccess())
                {
                    //usar el usurio nuevo para FARMS
                    User currentUser = grantOwnerUser();

                    //llama la tabla
                    await Navigation.PushAsync(new AnimalControlIndex(currentUser));
                }
            }
            catch (Exception ex)
            {

            }
        }

        //abrir genetic resource
        private async void OnStackGenetic()
        {
            try
            {
                using (DataAccess dataExistUser = new DataAccess())
                {
                    //usar el usurio nuevo para FARMS
                    User currentUser = grantOwnerUser();

                    //llama la tabla
                    await Navigation.PushAsync(new GeneticResourceIndex(currentUser, null));
                }
            }
            catch (Exception ex)
            {

            }
        }

        //abrir precipitations
        private async void OnStackPrecipitation()
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    //usar el usurio nuevo para FARMS
                    User currentUser = grantOwnerUser();

                    //sacar listado de precipitaciones
                    List<Precipitation> precipitations = data.GetPrecipitationsApp(currentUser.idApp);

                    //llama la tabla
                    await Navigation.PushAsync(new PrecipitationIndex(currentUser, precipitations));
                }
            }
            catch (Exception ex)
            {

            }
        }

        //abrir weighting
        private async void OnStackWeight()
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    //usar el usurio nuevo para FARMS
                    User currentUser = grantOwnerUser();

                    //sacar listado de pesajes
                    List<Weighing> listWeighing = data.GetWeighingLastForAnimal(currentUser.idApp);

                    //llama la tabla
                    await Navigation.PushAsync(new WeightIndex(currentUser, listWeighing));
                }
            }
            catch (Exception ex)
            {

            }
        }

        //abrir heats
        private async void OnStackHeats()
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    //usar el usurio nuevo para FARMS
                    User currentUser = grantOwnerUser();

                    //sacar listado de heats
                    List<Heat> heats = data.GetHeatsLastApp(currentUser.idApp);

                    //llama la tabla
                    await Navigation.PushAsync(new HeatIndex(currentUser, heats));
                }
            }
            catch (Exception ex)
            {

            }
        }

        //abrir medicine
        private async void OnStackMedicine()
        {
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    //usar el usurio nuevo para FARMS
                    User currentUser = grantOwnerUser();
                    //acceder a lis events
                    List<AnimalEvent> listAnimalEvents = new List<AnimalEvent>();

                    //list de herds para input para animal event
                    List<Herd> listHerds = new List<Herd>();

                    Synchronization synchronization = new Synchronization();

                    //creacion de listado de los herds del usuario en la app
                    listHerds = data.GetHerdsApp(currentUser.idApp);

                    //consulta de listado de los animal event del usuario en la app
                    listAnimalEvents = data.GetAnimalEventsApp(currentUser.idApp);

                    //llama la tabla
                    await Navigation.PushAsync(new AnimalEventIndex(currentUser, listAnimalEvents, listHerds));
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs each time the page becomes visible again, including on return from the pages pushed
        /// below. The animal count is recomputed from the owner's idApp every time.
        /// </summary>
        protected override void OnAppearing()
        {
            //labels naimls
            labelAnimalText = String.Empty;

            //add animal count
            //declarar animal
            Animal myAnimal = new Animal();

            using (DataAccess data = new DataAccess())
            {
                // Uses the owner's language here, while the menu tiles use the logged-in user's
                // language.
                string textAnimals = data.GetTranslationText(grantOwnerUser().language, "animals.menu_item").ToString().ToLower();
                if (textAnimals == String.Empty)
                {
                    textAnimals = "animals";
                }
                labelAnimalText = myAnimal.Cant_animals_farm(grantOwnerUser().idApp).ToString() + " " + textAnimals;
                labelStackAnimal.Text = labelAnimalText;
            }
        }

    }

}
