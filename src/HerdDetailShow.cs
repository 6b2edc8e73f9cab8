/*
 * Builds a page showing a herd's alerts as icons with values, in a three-column grid. On each
 * appearing it loads the detail record from DataAccess when none was passed in, and it always
 * loads the herd for the title and class. It then rebuilds the whole content, placing only the
 * alerts that have a value.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
    public class HerdDetailShow : ContentPage
    {
        int herdIdValbetra;
        HerdDetail herdDetail;
        bool loadFromData;

        public HerdDetailShow(int herdIdValbetra, HerdDetail herd, User user)
        {
            this.herdIdValbetra = herdIdValbetra;
            herdDetail = herd;
            // Only a null detail is reloaded from the database, and then on every appearing, so
            // changes show when the page comes back into view.
            loadFromData = herd == null;
        }

        protected override void OnAppearing()
        {
            string herdClass = string.Empty;
            using (DataAccess data = new DataAccess())
            {
                if (loadFromData)
                {
                    herdDetail = data.GetHerdDetailValbetra(herdIdValbetra);
                }
                // The herd name becomes the title, and herd_class picks the calving icon: class
                // "x" gives "calving_x.png", and a missing herd gives "calving_.png".
                Herd herd = data.getHerdValbetra(herdIdValbetra);
                if (herd != null)
                {
                    Title = herd.name;
                    herdClass = herd.herd_class;
                }
            }
            // No stored detail gives an empty record, so every alert is skipped and the grid stays
            // empty.
            if (herdDetail == null)
            {
                herdDetail = new HerdDetail();
            }

            // Pairs of icon file and value, in display order; the two weight alerts share one
            // icon.
            string[,] alerts = {
                { "noproduction.png", herdDetail.Alert_nocontrol },
                { "cuidado.png", herdDetail.Alert_production },
                { "move_herd.png", herdDetail.Alert_move },
                { "stop.png", herdDetail.Alert_todry },
                { "medicine.png", herdDetail.Alert_medication },
                { "calving_" + herdClass + ".png", herdDetail.Alert_calving },
                { "heat_100.png", herdDetail.Alert_heat },
                { "heat_75.png", herdDetail.Alert_upcoming_heat },
                { "weighing_low.png", herdDetail.Alert_weighing_before },
                { "weighing_reached.png", herdDetail.Alert_weighing_after },
                { "weighing_reached.png", herdDetail.Alert_weight_body_gain },
                { "to_discard.png", herdDetail.Alert_to_discard }
            };

            Grid gridAlerts = new Grid();
            // Four rows of 30 by three equal columns give 12 cells, one for each of the 12 alerts.
            for (int i = 0; i < 4; i++)
            {
                gridAlerts.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            }
            for (int i = 0; i < 3; i++)
            {
                gridAlerts.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            int index = 0;
            for (int i = 0; i < alerts.GetLength(0); i++)
            {
                // Empty and "0" values take no cell.
                if (String.IsNullOrEmpty(alerts[i, 1]) || alerts[i, 1] == "0")
                {
                    continue;
                }
                StackLayout stackAlert = StackAlert(alerts[i, 0], alerts[i, 1]);
                // index counts only the alerts shown, so the grid fills without gaps; the fifth
                // shown alert goes to row 1, column 1.
                Grid.SetRow(stackAlert, index / 3);
                Grid.SetColumn(stackAlert, index % 3);
                gridAlerts.Children.Add(stackAlert);
                index++;
            }

            // Content is replaced on every appearing, so nothing from an earlier visit remains.
            Content = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 10, 5, 10),
                Children = { gridAlerts }
            };
        }

        /// <summary>
        /// Builds one cell: a 25-wide icon and a green value label.
        /// </summary>
        StackLayout StackAlert(string imageSource, string value)
        {
            return new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30,
                Padding = new Thickness(5, 5, 5, 5),
                Children = {
                    new StackLayout() { WidthRequest = 25, HeightRequest = 20, Padding = new Thickness(0, 0, 2, 0), VerticalOptions = LayoutOptions.Center, Children = { new Image() { Source = imageSource } } },
                    new StackLayout() { WidthRequest = 50, HeightRequest = 40, Padding = new Thickness(0, 0, 5, 0), VerticalOptions = LayoutOptions.Center, Children = { new Label() { Text = value, FontSize = 18, TextColor = Color.FromHex("#84A225") } } }
                }
            };
        }
    }
}
