/*
 * Renders one herd as a list cell. The cell has a fixed header of name and animal count, built
 * once in the constructor, and a body rebuilt on every binding change with feature icons, the herd
 * icon and a grid of alert counts. OnBindingContextChanged loads the herd detail, removes
 * everything below the header and resets gridAlerts and stackAlerts. It then fills the grid left
 * to right, three cells per row, with stackAlert tiles for each non-zero alert followed by empty
 * placeholders. stackMain, stackAlerts and gridAlerts are fields reused across rebinds, so each
 * rebuild clears them first, and any exception during a rebuild is caught and discarded.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
	public class HerdCell : ViewCell
	{
		/// <summary>
		/// Herd the cell is currently bound to, set from BindingContext at the start of each
		/// rebuild.
		/// </summary>
		private Herd herdContext;
		/// <summary>
		/// Alert counts for the bound herd; it is replaced on every rebuild, and with an empty
		/// HerdDetail when none is found.
		/// </summary>
		private HerdDetail herdDetail;

		/// <summary>
		/// Rebuilds the cell body for the new BindingContext. If BindingContext is null or not a
		/// Herd, the cast or the owner_id access throws before anything is cleared, so the catch
		/// leaves the previous body on screen.
		/// </summary>
		protected override void OnBindingContextChanged ()
		{
			try {
				herdContext = (Herd)BindingContext;

				base.OnBindingContextChanged ();

				using (DataAccess datos = new DataAccess ()) {
					// Owners with permission_level 500 or more get the detail read through
					// DataAccess by idApp; for everyone else the detail already carried on the
					// herd object is used.
					if (datos.GetUser (herdContext.owner_id).permission_level >= 500) {
						herdDetail = datos.GetHerdDetail (herdContext.idApp);
					} else {
						herdDetail = herdContext.herdDetail;
					}
				}

				// Row of small feature icons; it stays empty when the herd has neither dairy nor
				// weight management.
				StackLayout stackImage = new StackLayout () {
					HeightRequest = 30,
					Orientation = StackOrientation.Horizontal
				};

				if (herdContext.dairy_herd) {  

					Image imageMilk = new Image () {
						HeightRequest = 20,
						WidthRequest = 20,
						Source = herdContext.icon_milk
					};

					StackLayout stackMilk = new StackLayout () {
						HeightRequest = 30,
						Padding = new Thickness (0, 5, 0, 5),
						Children = { imageMilk }
					};
					stackImage.Children.Add (stackMilk);
				}

				if (herdContext.weight_management) {

					Image imageWeight = new Image () {
						HeightRequest = 20,
						WidthRequest = 20,
						Source = herdContext.icon_weight
					};

					StackLayout stackWeight = new StackLayout () {
						HeightRequest = 30,
						Padding = new Thickness (0, 5, 5, 5),
						Children = { imageWeight }
					};
					stackImage.Children.Add (stackWeight);
				}



				// Holds the large herd icon, centred in a full-width area.
				StackLayout stackIcon = new StackLayout () {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 150,
					Padding = new Thickness (0, 0, 0, 5)
				};

				Image imageIcon = new Image {
					Source = herdContext.icon,
					WidthRequest = 200,
					HeightRequest = 170,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
				};
				stackIcon.Children.Add (imageIcon);


				int gridRowIndex = 0;
				int gridColumnIndex = 0;

				// The cell may be rebound to another herd, so the previous herd's alerts are
				// removed here; without this the grid would keep old tiles, and row and column
				// definitions would pile up with each call of createRow and createColumn.
				gridAlerts.Children.Clear ();
				gridAlerts.RowDefinitions.Clear ();
				gridAlerts.ColumnDefinitions.Clear ();
				stackAlerts.Children.Clear ();
				// Index 0 is the header added by the constructor; everything after it is the
				// previous body, and removing it keeps one body per cell.
				while (stackMain.Children.Count > 1)
					stackMain.Children.RemoveAt (1);

				// Four rows of 30 and three equal star columns give twelve cells; tiles and
				// placeholders are placed into them in reading order.
				createRow (30);
				createRow (30);
				createRow (30);
				createRow (30);

				createColumn ();
				createColumn ();
				createColumn ();

				stackAlerts.Orientation = StackOrientation.Vertical;

				// Without a detail, every alert falls back to "0" below and only placeholders are
				// shown.
				if (herdDetail == null) {
					herdDetail = new HerdDetail ();
				}
				// Each alert is normalised the same way: null or empty becomes "0" and is written
				// back into herdDetail, which may be the object held by the herd itself; any other
				// text, even "00", gets a tile whose label shows the text as it is.
				if (herdDetail.Alert_nocontrol == null || herdDetail.Alert_nocontrol == string.Empty) {
					herdDetail.Alert_nocontrol = "0";
				}

				if (herdDetail.Alert_nocontrol != "0") {

					StackLayout stackAlert0 = stackAlert ("noproduction.png", herdDetail.Alert_nocontrol);

					Grid.SetRow (stackAlert0, gridRowIndex);
					Grid.SetColumn (stackAlert0, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert0);

					gridColumnIndex++;
				}

				if (herdDetail.Alert_production == null || herdDetail.Alert_production == string.Empty) {
					herdDetail.Alert_production = "0";
				}
				if (herdDetail.Alert_production != "0") {

					StackLayout stackAlert8 = stackAlert ("cuidado.png", herdDetail.Alert_production);

					Grid.SetRow (stackAlert8, gridRowIndex);
					Grid.SetColumn (stackAlert8, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert8);

					gridColumnIndex++;
				}

				if (herdDetail.Alert_move == null || herdDetail.Alert_move == string.Empty) {
					herdDetail.Alert_move = "0";
				}
				if (herdDetail.Alert_move != "0") {

					StackLayout stackAlert2 = stackAlert ("move_herd.png", herdDetail.Alert_move);

					Grid.SetRow (stackAlert2, gridRowIndex);
					Grid.SetColumn (stackAlert2, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert2);

					gridColumnIndex++;
				}
				// The first three alerts can fill at most the three columns of row 0, so the wrap
				// check starts here, and from now on every placement is followed by it. Example:
				// with nocontrol, production and move all set, they go to row 0 columns 0 to 2,
				// the counter reaches 3, and todry goes to row 1 column 0.
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}


				if (herdDetail.Alert_todry == null || herdDetail.Alert_todry == string.Empty) {
					herdDetail.Alert_todry = "0";
				}
				if (herdDetail.Alert_todry != "0") {

					StackLayout stackAlert7 = stackAlert ("stop.png", herdDetail.Alert_todry);

					Grid.SetRow (stackAlert7, gridRowIndex);
					Grid.SetColumn (stackAlert7, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert7);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				if (herdDetail.Alert_medication == null || herdDetail.Alert_medication == string.Empty) {
					herdDetail.Alert_medication = "0";
				}
				if (herdDetail.Alert_medication != "0") {

					StackLayout stackAlert6 = stackAlert ("medicine.png", herdDetail.Alert_medication);

					Grid.SetRow (stackAlert6, gridRowIndex);
					Grid.SetColumn (stackAlert6, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert6);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				if (herdDetail.Alert_calving == null || herdDetail.Alert_calving == string.Empty) {
					herdDetail.Alert_calving = "0";
				}
				if (herdDetail.Alert_calving != "0") {

					// The calving icon file name is built from herd_class, so different herd
					// classes get different images.
					StackLayout stackAlert3 = stackAlert ("calving_" + herdContext.herd_class + ".png", herdDetail.Alert_calving);

					Grid.SetRow (stackAlert3, gridRowIndex);
					Grid.SetColumn (stackAlert3, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert3);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}



				if (herdDetail.Alert_heat == null || herdDetail.Alert_heat == string.Empty) {
					herdDetail.Alert_heat = "0";
				}
				if (herdDetail.Alert_heat != "0") {

					StackLayout stackAlert4 = stackAlert ("heat_100.png", herdDetail.Alert_heat);

					Grid.SetRow (stackAlert4, gridRowIndex);
					Grid.SetColumn (stackAlert4, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert4);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				if (herdDetail.Alert_upcoming_heat == null || herdDetail.Alert_upcoming_heat == string.Empty) {
					herdDetail.Alert_upcoming_heat = "0";
				}
				if (herdDetail.Alert_upcoming_heat != "0") {

					StackLayout stackAlert5 = stackAlert ("heat_75.png", herdDetail.Alert_upcoming_heat);

					Grid.SetRow (stackAlert5, gridRowIndex);
					Grid.SetColumn (stackAlert5, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert5);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				if (herdDetail.Alert_weighing_before == null || herdDetail.Alert_weighing_before == string.Empty) {
					herdDetail.Alert_weighing_before = "0";
				}
				if (herdDetail.Alert_weighing_before != "0") {

					StackLayout stackAlert9 = stackAlert ("weighing_low.png", herdDetail.Alert_weighing_before);

					Grid.SetRow (stackAlert9, gridRowIndex);
					Grid.SetColumn (stackAlert9, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert9);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}
				if (herdDetail.Alert_weighing_after == null || herdDetail.Alert_weighing_after == string.Empty) {
					herdDetail.Alert_weighing_after = "0";
				}
				if (herdDetail.Alert_weighing_after != "0") {

					StackLayout stackAlert10 = stackAlert ("weighing_reached.png", herdDetail.Alert_weighing_after);

					Grid.SetRow (stackAlert10, gridRowIndex);
					Grid.SetColumn (stackAlert10, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert10);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}
				if (herdDetail.Alert_weight_body_gain == null || herdDetail.Alert_weight_body_gain == string.Empty) {
					herdDetail.Alert_weight_body_gain = "0";
				}
				if (herdDetail.Alert_weight_body_gain != "0") {

					// Body weight gain shares the weighing_reached.png icon with the
					// weighing-after alert.
					StackLayout stackAlert11 = stackAlert ("weighing_reached.png", herdDetail.Alert_weight_body_gain);

					Grid.SetRow (stackAlert11, gridRowIndex);
					Grid.SetColumn (stackAlert11, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert11);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}
				if (herdDetail.Alert_to_discard == null || herdDetail.Alert_to_discard == string.Empty) {
					herdDetail.Alert_to_discard = "0";
				}

				if (herdDetail.Alert_to_discard != "0") {

					StackLayout stackAlert1 = stackAlert ("to_discard.png", herdDetail.Alert_to_discard);

					Grid.SetRow (stackAlert1, gridRowIndex);
					Grid.SetColumn (stackAlert1, gridColumnIndex);
					gridAlerts.Children.Add (stackAlert1);

					gridColumnIndex++;
				}
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}


				// Ten empty StackLayouts follow the alert tiles and take the next cells in the
				// same order, with the same wrap logic, so with no alerts they cover rows 0 to 2
				// and the first cell of row 3.
				var stack1 = new StackLayout ();

				Grid.SetRow (stack1, gridRowIndex);
				Grid.SetColumn (stack1, gridColumnIndex);
				gridAlerts.Children.Add (stack1);

				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}


				var stack2 = new StackLayout ();

				Grid.SetRow (stack2, gridRowIndex);
				Grid.SetColumn (stack2, gridColumnIndex);
				gridAlerts.Children.Add (stack2);

				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				var stack3 = new StackLayout ();

				Grid.SetRow (stack3, gridRowIndex);
				Grid.SetColumn (stack3, gridColumnIndex);
				gridAlerts.Children.Add (stack3);

				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				var stack4 = new StackLayout ();

				Grid.SetRow (stack4, gridRowIndex);
				Grid.SetColumn (stack4, gridColumnIndex);
				gridAlerts.Children.Add (stack4);

				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				var stack5 = new StackLayout ();

				Grid.SetRow (stack5, gridRowIndex);
				Grid.SetColumn (stack5, gridColumnIndex);
				gridAlerts.Children.Add (stack5);


				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;

				}

				var stack6 = new StackLayout ();

				Grid.SetRow (stack6, gridRowIndex);
				Grid.SetColumn (stack6, gridColumnIndex);
				gridAlerts.Children.Add (stack6);

				// The grid is added to stackAlerts before the last placeholders, which still show
				// because they are added to the same grid object.
				stackAlerts.Children.Add (gridAlerts);

				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}


				var stack7 = new StackLayout ();

				Grid.SetRow (stack7, gridRowIndex);
				Grid.SetColumn (stack7, gridColumnIndex);
				gridAlerts.Children.Add (stack7);


				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				var stack8 = new StackLayout ();

				Grid.SetRow (stack8, gridRowIndex);
				Grid.SetColumn (stack8, gridColumnIndex);
				gridAlerts.Children.Add (stack8);

				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				var stack9 = new StackLayout ();

				Grid.SetRow (stack9, gridRowIndex);
				Grid.SetColumn (stack9, gridColumnIndex);
				gridAlerts.Children.Add (stack9);

				gridColumnIndex++;
				if (gridColumnIndex == 3) {
					gridColumnIndex = 0;
					gridRowIndex++;
				}

				var stack10 = new StackLayout ();

				Grid.SetRow (stack10, gridRowIndex);
				Grid.SetColumn (stack10, gridColumnIndex);
				gridAlerts.Children.Add (stack10);

				gridColumnIndex++;

				// A 3-unit light grey line closes the body and separates this herd from the next
				// cell.
				var boxView = new BoxView () {
					Color = Color.FromHex ("#f5f5f5"),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 3
				};

				var stackLine = new StackLayout () {

					Padding = new Thickness (5, 0, 5, 0),
					Children = { boxView }

				};

				// The body stacks, top to bottom, the feature icons, the herd icon, the alert grid
				// and the separator line, and becomes stackMain's second child.
				var stackInside = new StackLayout () {
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Padding = new Thickness (0, 0, 5, 0),

					Children = { stackImage, stackIcon, stackAlerts, stackLine

					}

				};

				stackMain.Children.Add (stackInside);


			} catch (Exception ex) {
				// Any failure ends the rebuild silently; the cell keeps whatever was added before
				// the exception.
				string msg = ex.Message;
			}
		}
		/// <summary>
		/// Root of the cell content; its first child is the header made in the constructor and its
		/// second the body added by each rebuild.
		/// </summary>
		StackLayout stackMain = new StackLayout ();

		/// <summary>
		/// Outer wrapper set as the cell's View, giving 10 units of white padding above and below
		/// stackMain.
		/// </summary>
		StackLayout stackViewCell = new StackLayout ();

		/// <summary>
		/// Shared alert containers: the same Grid is reused on every rebuild, so its children, rows
		/// and columns are cleared each time before being filled again.
		/// </summary>
		StackLayout stackAlerts = new StackLayout ();
		Grid gridAlerts = new Grid ();



		/// <summary>
		/// Builds the header once; its labels bind to name and cantAnimals on the bound object, so
		/// they update without OnBindingContextChanged touching them. Field initializers have
		/// already created stackMain and stackViewCell when this body runs.
		/// </summary>
		public HerdCell ()
		{
			var labelName = new Label () {
				TextColor = Color.FromHex ("#84A225"),
				FontSize = 30

			};
			labelName.SetBinding (Label.TextProperty, "name");

			var labelCantAnimals = new Label () {
				TextColor = Color.FromHex ("#EC6608")
			};
			labelCantAnimals.SetBinding (Label.TextProperty, "cantAnimals");
			labelCantAnimals.FontSize = 20;

			var stackLabel = new StackLayout () {
				Padding = new Thickness (5, 0, 5, 0),
				Children = { labelName, labelCantAnimals }
			};

			stackMain.BackgroundColor = Color.White;
			stackMain.Children.Add (stackLabel);

			stackViewCell.Padding = new Thickness (0, 10, 0, 10);
			stackViewCell.BackgroundColor = Color.White;
			stackViewCell.Children.Add (stackMain);

			View = stackViewCell;
		}

		/// <summary>
		/// Builds one alert tile: a horizontal row with the icon in a 25 by 20 box and the value
		/// text in a 50-wide box to its right.
		/// </summary>
		StackLayout stackAlert (string imageSource, string value)
		{
			var stackOut = new StackLayout () {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 30,
				Padding = new Thickness (5, 5, 5, 5)
			};

			Image image = new Image () {
				Source = imageSource
			};

			var stackImage = new StackLayout () {
				WidthRequest = 25,
				HeightRequest = 20,
				Padding = new Thickness (0, 0, 2, 0),
				VerticalOptions = LayoutOptions.Center,
				Children = { 
					image
				}
			};

			Label labelValue = new Label () {
				Text = value,
				FontSize = 18,
				TextColor = Color.FromHex ("#84A225")

			};

			var stackValue = new StackLayout () {
				WidthRequest = 50,
				HeightRequest = 40,
				Padding = new Thickness (0, 0, 5, 0),
				VerticalOptions = LayoutOptions.Center,
				Children = { labelValue }
			};

			stackOut.Children.Add (stackImage);
			stackOut.Children.Add (stackValue);

			return stackOut;
		}

		/// <summary>
		/// Adds a row of fixed height to gridAlerts; calls accumulate, so gridAlerts must be
		/// cleared before a new set is made.
		/// </summary>
		public void createRow (int rowHeight)
		{
			var rowDefinition = new RowDefinition ();
			rowDefinition.Height = new GridLength (rowHeight);
			gridAlerts.RowDefinitions.Add (rowDefinition);
		}

		/// <summary>
		/// Adds a column of one star, so all columns split the grid width equally; three columns
		/// give each a third.
		/// </summary>
		public void createColumn ()
		{
			var columnDefinition = new ColumnDefinition ();
			columnDefinition.Width = new GridLength (1, GridUnitType.Star);
			gridAlerts.ColumnDefinitions.Add (columnDefinition);
		}


	}
}
