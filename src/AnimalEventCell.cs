/*
 * Shows one AnimalEvent as a list row with its rp_number, event type, start date and end date.
 * Every binding change builds the whole layout anew and assigns it as the cell's View. Captions
 * are translated into the language of the event owner, each falling back to an English text when
 * the lookup returns the empty string. Dates use that user's date format. Any exception is
 * swallowed, leaving the previous View in place.
 */
using Xamarin.Forms;

namespace SyreLin
{
	//Creation of AnimalEventCell
	public class AnimalEventCell : ViewCell
    {
		// data-record that is viewable by ViewCell
		private AnimalEvent animalEventContext;

		protected override void OnBindingContextChanged()
        {
            // The catch below is empty, so any failure in this block leaves the cell's View as it
            // was.
            try
            {
				// A null context is not checked here. Reading owner_idApp below then throws, and
				// the catch leaves the View unchanged.
				this.animalEventContext = (AnimalEvent)BindingContext;

				base.OnBindingContextChanged();

				// The connection stays open for the whole build because translations are looked up
				// throughout. It is disposed once View has been set.
				using (DataAccess db = new DataAccess ())
				{
					
                    // Language short code of the owner, used as the first argument of every
                    // translation lookup below.
                    string languageShort = db.getLanguageCurrentApp(this.animalEventContext.owner_idApp);

                    // User-specific format string, passed to ToString for both dates.
                    string dateFormat = db.GetUserApp(this.animalEventContext.owner_idApp).dateFormat;

				
                    Image eartagImage = new Image()
					{
						HeightRequest = 30,
						WidthRequest = 30,
						Source = "eartag30.png"
					};

                    Label animalLabel = new Label()
					{
						Text = animalEventContext.rp_number,
						TextColor = Color.Black,
						VerticalOptions = LayoutOptions.Center
					};

                    var animalRpLabel = new StackLayout()
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Padding = new Thickness(5,0,0,0)
                    };

					animalRpLabel.Children.Add(eartagImage);
					animalRpLabel.Children.Add(animalLabel);
						
					

					// An empty translation falls back to a fixed English caption. The same pattern
					// repeats for the date captions.
					string eventLabel = db.GetTranslationText(languageShort, "animal_events.event_type");

					if (eventLabel == string.Empty)
					{
						eventLabel = "Health events";
					}

                    var conventionalEventLabel = new Label()
					{
						Text = eventLabel,
						TextColor = Color.Black,
						HorizontalOptions = LayoutOptions.Center,
					};

                    var eventTypeLabel = new Label()
					{
						TextColor = Color.Black,
						Text = animalEventContext.eventType,
						HorizontalOptions = LayoutOptions.Center,
					};

                    var eventTypeMainLayout = new StackLayout()
					{
						Orientation = StackOrientation.Vertical,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					eventTypeMainLayout.Children.Add(conventionalEventLabel);
					eventTypeMainLayout.Children.Add(eventTypeLabel);

                    var statusMainLayout = new StackLayout()
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					statusMainLayout.Children.Add(animalRpLabel);
					statusMainLayout.Children.Add(eventTypeMainLayout);

                    string date = db.GetTranslationText(languageShort, "animal_events.date");
					if (date == string.Empty)
					{
						date = "Start date";
					}

                    var dateLabel = new Label()
					{
						TextColor = Color.Black,
						Text = date,
						FontSize = 14,
						HorizontalOptions = LayoutOptions.Center
					};

                    // Start and end dates share one format, so the two columns show matching
                    // layouts.
                    var animalEventDate = new Label()
					{
						TextColor = Color.Black,
						Text = animalEventContext.date.ToString(dateFormat),
						FontSize = 12,
						HorizontalOptions = LayoutOptions.Center
					};

                    var animalEventMainLayout = new StackLayout()
					{
						Orientation = StackOrientation.Vertical,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					animalEventMainLayout.Children.Add(dateLabel);
					animalEventMainLayout.Children.Add(animalEventDate);



					string endDate = db.GetTranslationText(languageShort, "animal_events.end_date");
					if (endDate == string.Empty)
					{
						endDate = "End date";
					}

                    var endDateLabel = new Label()
					{
						TextColor = Color.Black,
						Text = endDate,
						FontSize = 14,
						HorizontalOptions = LayoutOptions.Center
					};

                    var animalEventEndDate = new Label()
					{
						TextColor = Color.Black,
						Text = animalEventContext.end_date.ToString(dateFormat),
						FontSize = 12,
						HorizontalOptions = LayoutOptions.Center
					};

                    var animalEventMainLayout2 = new StackLayout()
					{
						Orientation = StackOrientation.Vertical,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					animalEventMainLayout2.Children.Add(endDateLabel);
					animalEventMainLayout2.Children.Add(animalEventEndDate);

                    var dateMainLayout = new StackLayout()
					{
						Padding = new Thickness(0, 10, 0, 0),
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					dateMainLayout.Children.Add(animalEventMainLayout);
					dateMainLayout.Children.Add(animalEventMainLayout2);

                    // Grey block holding the status row above the two date columns.
                    var extrasLayout = new StackLayout()
					{
						BackgroundColor = Color.FromHex("f5f5f5"),
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					extrasLayout.Children.Add(statusMainLayout);
					extrasLayout.Children.Add(dateMainLayout);

                    // Every event row requests a fixed height of 200, whatever its content.
                    var mainStack = new StackLayout()
					{
						Padding = new Thickness(0, 5, 0, 5),
						BackgroundColor = Color.White,
                        HeightRequest = 200
					};


					mainStack.Children.Add(extrasLayout);
                	// The whole previous View is replaced, so no old children have to be removed.
                	View = mainStack;
					}
            }
            catch
            {

            }
        }

    }
}
