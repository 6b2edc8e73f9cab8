/*
 * Shows one herd's settings as a page: a grid of tiles, each pairing a translated caption and icon
 * with one alert or movement threshold read from the herd, plus status rows for active animals,
 * dairy control and weight management. The constructor builds the tiles once, using a single
 * DataAccess for the caption translations and for the user's grant on the "Herd" feature, which
 * decides whether the Edit and New animal tiles appear. OnAppearing runs on every display and
 * rewrites the title and status rows from the same herd object. Tapping a tile pushes the herd's
 * animal list, the new animal page or the herd edit page onto the navigation stack.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SyreLin.Classes;
using Xamarin.Forms.Xaml;

namespace SyreLin{	
	
	public partial class HerdShow : ContentPage {
		/// <summary>
		/// Supplies the language for every translation and the first id in the grant lookup; set
		/// from the constructor argument.
		/// </summary>
		private User currentUser;
        /// <summary>
        /// Read from Global.globalCurrentUser when this page object is created, so a later
        /// reassignment of that global does not reach this page's grant lookup.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// Row for dairy control, filled and attached to stackAnimalControl by OnAppearing only
        /// when the herd has animal control.
        /// </summary>
        private Label labelAnimalControl = new Label();
		private Image imageAnimalControl = new Image();
		/// <summary>
		/// Weight management status label filled in OnAppearing; the constructor declares a local
		/// Label of the same name for the weight tile, and that local is a different object.
		/// </summary>
		private Label labelWeight = new Label();
		private Image imageWeight = new Image();
		/// <summary>
		/// Every tile value, the title and the status rows read from this one object.
		/// </summary>
		private Herd currentHerd;
		/// <summary>
		/// Added once to stackActiveAnimals in the constructor together with imageActiveAnimals;
		/// their text and icon are only set later in OnAppearing.
		/// </summary>
		private Label labelActiveAnimals = new Label();
        private string user_grant_email = string.Empty;
        private int user_grant_id;
		private Image imageActiveAnimals = new Image();
		/// <summary>
		/// Copied from currentUser and passed to every GetTranslationText call on the page.
		/// </summary>
		private string language;
        private List<Herd> listHerds = new List<Herd>();

        /// <summary>
        /// Tile values are read only here, so a change to the herd shows in the tiles only on a
        /// newly created page; OnAppearing refreshes just the title and status rows.
        /// </summary>
        public HerdShow (Herd herd, HerdDetail herdDetail, User user)
		{
			// Any exception stops construction at that point, leaving the page with whatever tiles
			// were already added to gridButtons; the message is only kept in a local.
			try {
				InitializeComponent ();
				currentHerd = herd;
				currentUser = user;
                // Must follow the currentUser assignment; a null user throws here, and no tiles
                // are built.
                language = currentUser.language;

				//Estado de animales activos o inactivos
				labelActiveAnimals.VerticalOptions = LayoutOptions.Center;
                labelActiveAnimals.TextColor = Color.Black;
                labelActiveAnimals.FontSize = 20;
                imageActiveAnimals.WidthRequest=25;
                imageActiveAnimals.HeightRequest = 25;

                stackActiveAnimals.WidthRequest = 25;
                stackActiveAnimals.HeightRequest = 25;
                stackActiveAnimals.Children.Add (imageActiveAnimals);
				stackActiveAnimals.Children.Add (labelActiveAnimals);

			    // One DataAccess serves all the translation lookups and the grant query below and
			    // is disposed once the last tile is added.
			    using (DataAccess data = new DataAccess())
				{
					labelAlerts.Text = "Alertas configuradas";

                    //Construcción de los botones
					Styles s = new Styles();

					//PESO
					string no_weight_text = data.GetTranslationText(language, "herds.weight_move_before");
					// An empty translation falls back to an English caption; the same pattern is
					// repeated for every caption on the page.
					if (no_weight_text == string.Empty) { no_weight_text = "Alert weight lower than"; }
					// This local hides the page's stackWeight element: the tile goes into the
					// grid, while OnAppearing fills the page element.
					StackLayout stackWeight = s.stackLayoutSmall("weighing_low.png", no_weight_text, "#FFFFFF", "#000000");

					StackLayout stackWeightData = new StackLayout();
                    stackWeightData.HorizontalOptions = LayoutOptions.Center;
                    stackWeightData.HeightRequest = 30;

					// Local label, separate from the labelWeight field that OnAppearing fills.
					Label labelWeight = new Label ();
					labelWeight.Text = currentHerd.weight_move_before.ToString() ;
                    labelWeight.TextColor = Color.Black;
                    labelWeight.FontSize = 20;

					stackWeightData.Children.Add(labelWeight);

					stackWeight.Children.Add (stackWeightData);

					// Tiles fill a two-column grid row by row: the two weight thresholds in row 0,
					// gain and days without weighing in row 1, weaning and move-before in row 2,
					// move-after and production in row 3.
					Grid.SetRow(stackWeight, 0);
					Grid.SetColumn(stackWeight, 0);
					
					gridButtons.Children.Add (stackWeight);

					//PESO
					string yes_weight = data.GetTranslationText(language, "herds.weight_move_after");
					if (yes_weight == string.Empty) { yes_weight = "Alert weight above than"; }
					StackLayout stackYesWeight = s.stackLayoutSmall("weighing_reached.png", yes_weight, "#FFFFFF", "#000000");

					StackLayout stackYesWeightData = new StackLayout();
                    stackYesWeightData.HorizontalOptions = LayoutOptions.Center;
                    stackYesWeightData.HeightRequest = 30;
                    
					Label labelYesWeight = new Label ();
					labelYesWeight.Text = currentHerd.weight_move_after.ToString ();
					labelYesWeight.TextColor = Color.Black;
					labelYesWeight.FontSize = 20;

					stackYesWeightData.Children.Add(labelYesWeight);

					stackYesWeight.Children.Add (stackYesWeightData);

					Grid.SetRow(stackYesWeight, 0);
					Grid.SetColumn(stackYesWeight, 1);
					
					gridButtons.Children.Add (stackYesWeight);
					
					//GAIN WEIGHT
					string gain_weight = data.GetTranslationText(language, "herds.weight_warning_rate");
					if (gain_weight == string.Empty) { gain_weight = "Alert Body Weight Gain"; }
					StackLayout stackGainWeight = s.stackLayoutSmall("weighing_daily_gain_low.png", gain_weight, "#FFFFFF", "#000000");

					StackLayout stackGainWeightData = new StackLayout();
                    stackGainWeightData.HorizontalOptions = LayoutOptions.Center;
                    stackGainWeightData.HeightRequest = 30;

					Label labelGainWeight = new Label ();
					labelGainWeight.Text = currentHerd.weight_warning_rate.ToString ();
					labelGainWeight.TextColor = Color.Black;
					labelGainWeight.FontSize = 20;

					stackGainWeightData.Children.Add(labelGainWeight);

					stackGainWeight.Children.Add (stackGainWeightData);

					Grid.SetRow(stackGainWeight, 1);
					Grid.SetColumn(stackGainWeight, 0);
					
					gridButtons.Children.Add (stackGainWeight);

					//DIAS SIN PESAR
					string weight_warning = data.GetTranslationText(language, "herds.weight_warning_days");
					if (weight_warning == string.Empty) { weight_warning = "Alert days without weighing"; }
					StackLayout stackWeightWarning = s.stackLayoutSmall("weighing.png", weight_warning, "#FFFFFF", "#000000");

					StackLayout stackWeightWarningdata = new StackLayout();
                    stackWeightWarningdata.HorizontalOptions = LayoutOptions.Center;
                    stackWeightWarningdata.HeightRequest = 30;

					Label labelWeightWarning = new Label ();
					labelWeightWarning.Text = currentHerd.weight_warning_days.ToString ();
					labelWeightWarning.TextColor = Color.Black;
					labelWeightWarning.FontSize = 20;

					stackWeightWarningdata.Children.Add(labelWeightWarning);

					stackWeightWarning.Children.Add (stackWeightWarningdata);

					Grid.SetRow(stackWeightWarning, 1);
					Grid.SetColumn(stackWeightWarning, 1);
					
					gridButtons.Children.Add (stackWeightWarning);
                    
                    //ALERTA DESTETE
                    string alert_weaning = data.GetTranslationText(language, "animals.index.help.weaning");
                    if (alert_weaning == string.Empty)
                    {
                        alert_weaning = "Weaning alert";
                    }
                    StackLayout stackAlertWeaning = s.stackLayoutSmall("weaning.png", alert_weaning, "#FFFFFF", "#000000");

                    StackLayout stackAlertWeaningdata = new StackLayout();
                    stackAlertWeaningdata.HorizontalOptions = LayoutOptions.Center;
                    stackAlertWeaningdata.HeightRequest = 30;

                    Label labelAlertWeaning = new Label();

                    string label = "";
                    // weaning_alert is nullable; with no value the tile shows "0", so it is never
                    // blank. herd here is the same object as currentHerd.
                    if (!herd.weaning_alert.HasValue)
                    {
                        label = "0";
                    }else
                    {
                        label = herd.weaning_alert.ToString();

                    }
                    labelAlertWeaning.Text = label;
                    labelAlertWeaning.TextColor = Color.Black;
                    labelAlertWeaning.FontSize = 20;

                    stackAlertWeaningdata.Children.Add(labelAlertWeaning);

                    stackAlertWeaning.Children.Add(stackAlertWeaningdata);

                    Grid.SetRow(stackAlertWeaning, 2);
                    Grid.SetColumn(stackAlertWeaning, 0);

                    gridButtons.Children.Add(stackAlertWeaning);

                    //MOVER ANIMALES SI MAS QUE
                    string move_before = data.GetTranslationText (language, "herds.move_before");
					if (move_before == string.Empty) { move_before = "Move animals before"; }
					StackLayout stackMoveBefore = s.stackLayoutSmall ("move_herd.png", move_before, "#FFFFFF", "#000000");
					
					StackLayout stackMoveBeforedata = new StackLayout ();
                    stackMoveBeforedata.HorizontalOptions = LayoutOptions.Center;
                    stackMoveBeforedata.HeightRequest = 30;
                    
                    Label labelMoveBefore = new Label ();
					labelMoveBefore.Text = currentHerd.move_before.ToString ();
					labelMoveBefore.TextColor = Color.Black;
					labelMoveBefore.FontSize = 20;

					stackMoveBeforedata.Children.Add (labelMoveBefore);
					
					stackMoveBefore.Children.Add (stackMoveBeforedata);
					
					Grid.SetRow(stackMoveBefore, 2);
					Grid.SetColumn(stackMoveBefore, 1);
					
					gridButtons.Children.Add (stackMoveBefore);
					
					//MOVER ANIMALES SI MENOS QUE
					string move_after = data.GetTranslationText(language, "herds.move_after");
					if (move_after == string.Empty) { move_after = "Move animals after"; }
					StackLayout stackMoveAfter = s.stackLayoutSmall ("move_herd.png", move_after, "#FFFFFF", "#000000");
					
					StackLayout stackMoveAfterdata = new StackLayout ();
                    stackMoveAfterdata.HorizontalOptions = LayoutOptions.Center;
                    stackMoveAfterdata.HeightRequest = 30;

					Label labelMoveAfter = new Label ();
					labelMoveAfter.Text = currentHerd.move_after.ToString ();
					labelMoveAfter.TextColor = Color.Black;
					labelMoveAfter.FontSize = 20;

					stackMoveAfterdata.Children.Add (labelMoveAfter);
					
					stackMoveAfter.Children.Add (stackMoveAfterdata);
					
					Grid.SetRow(stackMoveAfter, 3);
					Grid.SetColumn(stackMoveAfter, 0);
					
					gridButtons.Children.Add (stackMoveAfter);

					//ALERTA DE PRODUCCION
					string low_produtction = data.GetTranslationText(language, "herds.production_warning");
					if (low_produtction == string.Empty) { low_produtction = "Low production warning"; }
					StackLayout stackLowProduction = s.stackLayoutSmall ("dairy.png", low_produtction, "#FFFFFF", "#000000");
					
					StackLayout stackLowProductiondata = new StackLayout ();
                    stackLowProductiondata.HorizontalOptions = LayoutOptions.Center;
                    stackLowProductiondata.HeightRequest = 30;

					Label labelLowProduction = new Label ();
					labelLowProduction.Text = currentHerd.production_warning.ToString ();
					labelLowProduction.TextColor = Color.Black;
					labelLowProduction.FontSize = 20;

					stackLowProductiondata.Children.Add (labelLowProduction);
					
					stackLowProduction.Children.Add (stackLowProductiondata);
					
					Grid.SetRow(stackLowProduction, 3);
					Grid.SetColumn(stackLowProduction, 1);
					
					gridButtons.Children.Add (stackLowProduction);

					//Editar	
					UserGrant grant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Herd");

					if (grant != null && grant.write_permission)
					{
						string edit = data.GetTranslationText(language, "users.edit");
						if (edit == string.Empty) { edit = "Edit"; }
						StackLayout stackEdit = s.stackLayoutSmall ("modify.png", edit, "#EC6608", "#FFFFFF");
						
						// Edit tile in row 4, column 0, orange background with white text.
						Grid.SetRow(stackEdit, 4);
						Grid.SetColumn(stackEdit, 0);
						
						gridButtons.Children.Add (stackEdit);
						
						TapGestureRecognizer tapEdit = new TapGestureRecognizer();
						// The handlers call async void methods; the constructor's try block does
						// not cover code run later by these taps.
						tapEdit.Tapped += (sender, e) => {
							OnStackEdit();
						};
						stackEdit.GestureRecognizers.Add(tapEdit);					
						
						//Animal nuevo
						string new_animals = data.GetTranslationText(language, "animals.actions.new");
						if (new_animals == string.Empty) { new_animals = "Enter a new animal"; }
						StackLayout stackNew = s.stackLayoutSmall ("animalcowwhite.png", new_animals, "#84A225", "#FFFFFF");
						
						// New animal tile beside Edit in row 4, column 1, green background.
						Grid.SetRow(stackNew, 4);
						Grid.SetColumn(stackNew, 1);
						
						gridButtons.Children.Add (stackNew);
						
						TapGestureRecognizer tapNew = new TapGestureRecognizer();
						tapNew.Tapped += (sender, e) => {
							OnStackNew();
						};
						stackNew.GestureRecognizers.Add(tapNew);
					}

					//VER ANIMALES
					string viewall = data.GetTranslationText(language, "animals.collection.herd_heading");
					if (viewall == string.Empty){ viewall = "Animals in herd";}
					StackLayout stackViewAnimals = s.stackLayoutBig (viewall,"","#84A225");
					
					// Full-width tile in row 5 spanning both columns, shown to every user
					// regardless of grant.
					Grid.SetRow(stackViewAnimals, 5);
					Grid.SetColumnSpan(stackViewAnimals, 2);
					
					gridButtons.Children.Add (stackViewAnimals);
					
					TapGestureRecognizer tapViewAnimals = new TapGestureRecognizer();
					tapViewAnimals.Tapped += (sender, e) => {
						OnStackViewAnimals();
					};
					stackViewAnimals.GestureRecognizers.Add(tapViewAnimals);	
				}
			}
			catch (Exception ex) 
			{
				var error = ex.Message;
			}
		}

		/// <summary>
		/// Counts the herd's animals before navigating and hands the count to HerdsAnimals; the
		/// DataAccess stays open until the push completes, because the await sits inside the using.
		/// </summary>
		async void OnStackViewAnimals()
		{
			using (DataAccess data = new DataAccess())
			{
				// Fetches the herd's full list by currentHerd.idApp and keeps only its Count.
				int totalAnimals = data.GetAnimalsByHerd(currentHerd.idApp).Count;
				await Navigation.PushAsync(new SyreLin.HerdsAnimals(currentUser, currentHerd, totalAnimals));
			}
		}
		
		async void OnStackNew()
		{			
			// Opens AnimalNew with the current user and herd; the second argument is passed as
			// null.
			await Navigation.PushAsync(new SyreLin.AnimalNew(currentUser, null, currentHerd));
		}

		/// <summary>
		/// Reachable only from the Edit tile, so only for users whose grant has write permission.
		/// </summary>
		async void OnStackEdit()
		{
			// Passes the same herd object; on return OnAppearing runs again and reads the title
			// and status rows from it, while tile values stay as built.
			await Navigation.PushAsync(new SyreLin.HerdEdit(currentHerd, currentUser));	
		}

		/// <summary>
		/// Runs each time the page becomes visible, including on return from any pushed page, so
		/// the status rows are derived here rather than in the constructor.
		/// </summary>
		protected override void OnAppearing()
		{
			// The title is reset on every appearance, so a changed herd name shows after returning
			// from editing.
			labelTitle.FontSize = 30;
            labelTitle.Text = currentHerd.name;			

            //Animales activos o inactivos
			using (DataAccess data = new DataAccess())
			{
				// Exactly one translation and icon is chosen; the label and image were already
				// placed in stackActiveAnimals by the constructor, so only their content changes.
				// Example: active_animals false shows disabled.png and the inactive caption.
				if (currentHerd.active_animals)
				{
					string active = data.GetTranslationText(language, "herds.active_animals");
					if (active == string.Empty) { labelActiveAnimals.Text = "Active animals."; }
					else { labelActiveAnimals.Text = active;}
					imageActiveAnimals.Source = "enabled.png";
				}
				else
				{
					string inactive = data.GetTranslationText(language, "front.summary.inactive_animals");
					if (inactive == string.Empty) { labelActiveAnimals.Text = "Inactive animals."; }
					else { labelActiveAnimals.Text = inactive; }
					imageActiveAnimals.Source = "disabled.png";
				}
			}

			//Control
			if (currentHerd.exist_animal_control) {
				labelAnimalControl.VerticalOptions = LayoutOptions.Center;
				labelAnimalControl.TextColor = Color.Black;
				labelAnimalControl.FontSize = 20;
				imageAnimalControl.WidthRequest=25;
				imageAnimalControl.HeightRequest = 25;

				stackAnimalControl.WidthRequest = 25;
				stackAnimalControl.HeightRequest = 25;
				imageAnimalControl.Source = "dairy.png";
				
				using (DataAccess data = new DataAccess()) {
					string dairyherd = data.GetTranslationText (language, "herds.dairy_herd");
					if (dairyherd == string.Empty) { labelAnimalControl.Text = "This is a dairy herd."; } 
					else { labelAnimalControl.Text = dairyherd; }
				}
				// Clearing before adding stops repeated appearances from attaching the image and
				// label a second time.
				stackAnimalControl.Children.Clear ();
				stackAnimalControl.Children.Add (imageAnimalControl);
				stackAnimalControl.Children.Add (labelAnimalControl);
			}else {
				// Blanking the reused controls empties the row if they had been attached on an
				// earlier appearance.
				imageAnimalControl.Source = "";
				labelAnimalControl.Text = "";
			}

			//Peso
			if (currentHerd.weight_management) {
				labelWeight.VerticalOptions = LayoutOptions.Center;
				labelWeight.TextColor = Color.Black;
				labelWeight.FontSize = 20;
				imageWeight.WidthRequest = 25;
				imageWeight.HeightRequest = 25;
				
				stackWeight.WidthRequest = 25;
				stackWeight.HeightRequest = 25;
				using (DataAccess data = new DataAccess()) {
					string dairyherd = data.GetTranslationText (language, "herds.weight_management");
					if (dairyherd == string.Empty) { labelWeight.Text = "Weight management"; }
					else { labelWeight.Text = dairyherd; }
				}
				imageWeight.Source = "weighing.png";

				// Clear then add, so each appearance leaves exactly one image and one label in the
				// row.
				stackWeight.Children.Clear();
				stackWeight.Children.Add(imageWeight);
				stackWeight.Children.Add(labelWeight);
			} else {
				// Blanks the field controls, which empties the row only if an earlier appearance
				// had attached them.
				imageWeight.Source = "";
				labelWeight.Text = "";
			}

		}
	}
}
