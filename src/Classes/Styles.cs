/*
 * Builds Xamarin.Forms tiles in code: a small tile with a caption above an 80x80 image, a bare
 * placeholder, and a big tile with a title and a description on a colored block. Colors arrive as
 * hex strings parsed by Color.FromHex. The big tile's title size comes from the static
 * setFontSize, which picks it from the title's length. The methods share no state, and each call
 * returns a newly built view tree.
 */
using System;
using Xamarin.Forms;
namespace SyreLin.Classes {
    public class Styles{
        /// <summary>
        /// Returns a vertical tile on a background parsed from the stackColor hex string, with the
        /// caption row first and the image row second.
        /// </summary>
        public StackLayout stackLayoutSmall(string stackImageSource, string labelText, string stackColor, string fontColor) {
            Image imageStack = new Image();
            imageStack.Aspect = Aspect.AspectFit;
            imageStack.Source = ImageSource.FromFile(stackImageSource);
            imageStack.VerticalOptions = LayoutOptions.Center;
            imageStack.HorizontalOptions = LayoutOptions.Center;
            // The fixed 80x80 request together with AspectFit scales the picture to fit inside
            // that box while keeping its proportions.
            imageStack.WidthRequest = 80;
            imageStack.HeightRequest = 80;

            StackLayout stackImage = new StackLayout {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(5, 10, 5, 5),
                Children = { imageStack }
            };

            Label innerStackText = new Label();
            innerStackText.HorizontalOptions = LayoutOptions.Center;
            // Only the caption uses fontColor, parsed from a hex string such as "#FFFFFF".
            innerStackText.TextColor = Color.FromHex(fontColor);
            innerStackText.FontSize = 13;
            innerStackText.Text = labelText;

            StackLayout innerStack = new StackLayout {
                Padding = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                Children = { innerStackText }
            };

            StackLayout rowStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(stackColor),
                Children = {  innerStack, stackImage  }
            };
            return rowStack;
        }
        /// <summary>
        /// Returns a fresh StackLayout with no children and default properties.
        /// </summary>
        public StackLayout stackLayoutSmallEmpty(string stackColor) {
            StackLayout emptyStack = new StackLayout {

            };
            return emptyStack;
        }
        public StackLayout stackLayoutBig(string textTitle,string textDescription,string stackColor){
            Label labelTitle = new Label();
            labelTitle.TextColor = Color.White;
            // The title size depends on its length: "Usuarios" (8 characters) gets 50, while
            // "Sincronizar" (11 characters) gets 35.
            labelTitle.FontSize = setFontSize(textTitle);
            labelTitle.Text = textTitle;
            StackLayout stackTitle = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 0),
                HeightRequest = 20,
                Children = { labelTitle }
            };
            Label innerStackText = new Label();
            innerStackText.FontSize = 13;
            innerStackText.TextColor = Color.White;
            innerStackText.Text = textDescription;
            StackLayout innerStack = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 0, 0),
                Children = { innerStackText }
            };
            StackLayout rowStack = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {  stackTitle, innerStack  }
            };
            // The background color goes on the outer wrapper, so the title and description rows
            // sit on one colored block.
            return new StackLayout {
                BackgroundColor = Color.FromHex(stackColor),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { rowStack }
            };

        }
        /// <summary>
        /// Returns 35 for text longer than nine characters and 50 otherwise, so exactly nine
        /// characters still gets 50; a null string throws when Length is read.
        /// </summary>
        public static int setFontSize(String contentText){
            Int32 retorno =0;
            if (contentText.Length > 9){
                retorno = 35;
            } else {
                retorno = 50;
            }
            return retorno;
        }
    }
}
