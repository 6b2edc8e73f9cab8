/*
 * Builds one list row for an animal: an icon, an ear-tag image with a number, and a name. Their
 * text and icon come from data bindings, not from code. The layout is created once in the
 * constructor. When the row's binding context changes, the new context is also kept as an Animal.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
    public class AnimalCellBasic : ViewCell
    {

        /// <summary>
        /// Two wrapper layers: the constructor puts the content row inside stackMain and stackMain
        /// inside stackViewCell, which becomes the cell's View.
        /// </summary>
        StackLayout
    stackMain = new StackLayout { },
    stackViewCell = new StackLayout { };

        Animal animalContext;
        protected override void OnBindingContextChanged()
        {
            
            // A null context stays null here; a context of any other type makes the cast throw.
            animalContext = (Animal)base.BindingContext;
            base.OnBindingContextChanged();
        }
        public AnimalCellBasic()
        {
            try
            {
                Image image = new Image
                {

                    Source = "eartag30.png",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 20
                };

                StackLayout layoutImage = new StackLayout
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    Children = { image },
                    Padding = new Thickness(0, 0, 5, 0),
                };

                Label number = new Label
                {
                    TextColor = Color.Black,
                };

                // The binding works by property name, so the label shows the context's rp_number;
                // the icon and name below bind to animal_icon and long_name the same way.
                number.SetBinding(Label.TextProperty, "rp_number");
                number.FontSize = 20;
                number.VerticalOptions = LayoutOptions.Center;

                StackLayout layoutEartag = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 0, 10, 0),
                    Children = { layoutImage, number }
                };


                var iconUri = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 55,
                    HeightRequest = 55
                };

                iconUri.SetBinding(Image.SourceProperty, "animal_icon");

                StackLayout layoutIconUri = new StackLayout
                {
                    WidthRequest = 55,
                    HeightRequest = 55,
                    Children =
         {
             iconUri
         }
                };

                Label name = new Label
                {
                    TextColor = Color.Black,
                };

                name.SetBinding(Label.TextProperty, "long_name");
                name.FontSize = 20;
                name.VerticalOptions = LayoutOptions.Center;


                // From left to right: the 55-unit icon, the ear-tag group, then the name.
                StackLayout stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 0, 5, 0),
                    Children = { layoutIconUri, layoutEartag, name }
                };

                stackMain.BackgroundColor = Color.FromHex("#f5f5f5");
                stackMain.Children.Add(stackLayout);

                // The 10-unit top and bottom padding on this white outer layer makes the gap
                // between rows around the shaded inner panel.
                stackViewCell.Padding = new Thickness(0, 10, 0, 10);
                stackViewCell.BackgroundColor = Color.White;
                stackViewCell.Children.Add(stackMain);

                View = stackViewCell;
            }
            catch (Exception ex)
            {
                var m = ex.Message;
            }
        }
    }
}
