/*
 * Builds one list row for a herd in two stages. The constructor lays out the herd's name and
 * animal count through bindings. Each change of binding context then casts the context to Herd and
 * appends four things beneath those labels in the same panel: a strip of feature icons chosen by
 * the herd's flags, the herd image, a "View alerts" button carrying the herd's idApp, and a thin
 * separator. The click handler reads that idApp back from the button and parses it as an integer.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
    public class HerdCellBasic : ViewCell
    {
        /// <summary>
        /// A button that also keeps the Herd it was created for in Object, alongside the idApp
        /// placed in CommandParameter.
        /// </summary>
        class MyButtonCell : Button
        {
            public object Object;
            public MyButtonCell(Herd h)
            {
                this.Object = h;
            }
        }

        /// <summary>
        /// stackMain holds both the constructor's labels and the content added on each binding
        /// context change; stackViewCell only pads and wraps it.
        /// </summary>
        StackLayout
    stackMain = new StackLayout {  },
    stackViewCell = new StackLayout { };

        Herd herdContext;
        protected override void OnBindingContextChanged()
        {

            try
            {
                herdContext = (Herd)base.BindingContext;
                base.OnBindingContextChanged();


                // The feature icon strip keeps its 30-unit height even when neither flag is set
                // and it gets no children.
                StackLayout stackValbetra = new StackLayout
                {
                    HeightRequest = 30,
                    Orientation = StackOrientation.Horizontal
                };
                // Each icon is added only when its flag is true, always milk first and weight
                // second; with both set, the weight icon sits to the right with 5 units of right
                // padding.
                if (herdContext.dairy_herd)
                {
                
                    var milkIcon = new Image
                    {
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Source = herdContext.icon_milk
                    };
                    StackLayout layoutMilk = new StackLayout
                    {
                        HeightRequest = 30,
                        Padding = new Thickness(0, 5, 0, 5),
                        Children =
            {
                milkIcon
            }
                    };
                    stackValbetra.Children.Add(layoutMilk);
                }
                if (herdContext.weight_management)
                {

                    var weightIcon = new Image
                    {
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Source = herdContext.icon_weight
                    };
                    StackLayout layoutWeight = new StackLayout
                    {
                        HeightRequest = 30,
                        Padding = new Thickness(0, 5, 5, 5),
                        Children =
            {
                weightIcon
            }
                    };
                    stackValbetra.Children.Add(layoutWeight);
                }

                StackLayout stackImage = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 150,
                    Padding = new Thickness(0, 0, 0, 5),
                };

                var image = new Image
                {
                    Source = herdContext.icon,
                    WidthRequest = 200,
                    HeightRequest = 170,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                stackImage.Children.Add(image);


                // The idApp is stored in CommandParameter so a click handler can get it back from
                // the sender alone, without the binding context.
                MyButtonCell btn = new MyButtonCell(herdContext)
                {
                    Text = "View alerts",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#EC6608"),
                    BorderRadius = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 40,
                    WidthRequest = 200,
                    CommandParameter = herdContext.idApp,

                };

                StackLayout stackButton = new StackLayout
                {
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
        {
            btn
        }
                };

                BoxView line = new BoxView
                {
                    Color = Color.FromHex("#f5f5f5"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 3
                };

                StackLayout layoutLine = new StackLayout
                {
                    Padding = new Thickness(5, 0, 5, 0),
                    Children = { line }
                };

                // Vertical order from top to bottom: feature icons, herd image, button, separator.
                StackLayout stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 5, 0),
                    Children = { stackValbetra, stackImage, stackButton, layoutLine }
                };



                // This content goes after the name and count labels that the constructor already
                // put in stackMain.
                stackMain.Children.Add(stack);
            }
            catch (Exception ex)
            {
                var m = ex.Message;
            }

        }


        public HerdCellBasic()
        {


            // Name and count bind by property name to the context's name and cantAnimals, so they
            // fill in without any code in OnBindingContextChanged.
            Label labelName = new Label
            {
                TextColor = Color.FromHex("#84A225"),
                FontSize = 30
            };
            labelName.SetBinding(Label.TextProperty, "name");


            Label labelCount = new Label
            {
                TextColor = Color.FromHex("#EC6608"),
            };
            labelCount.SetBinding(Label.TextProperty, "cantAnimals");
            labelCount.FontSize = 20;

            StackLayout stack = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                Children = { labelName, labelCount }
            };

            stackMain.BackgroundColor = Color.White;
            stackMain.Children.Add(stack);



            stackViewCell.Padding = new Thickness(0, 10, 0, 10);
            stackViewCell.BackgroundColor = Color.White;
            stackViewCell.Children.Add(stackMain);

            View = stackViewCell;
        }



        /// <summary>
        /// Reads the id from the clicked button's CommandParameter and parses its text as an int.
        /// For example, an idApp of 12 becomes the string "12" and then the number 12. A null
        /// parameter skips the parsing.
        /// </summary>
        public async void ButtonAlerts_Clicked(object sender, EventArgs e)
        {
            try
            {
                var idApp = ((Button)sender).CommandParameter;
                if (idApp != null)
                {
                    int idHerd = int.Parse(idApp.ToString());
                }
            }
            catch (Exception ex)
            {
                var m = ex.Message;
            }

        }



    }
}
