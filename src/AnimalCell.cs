/*
 * Displays one Animal as a list row: a fixed header with the animal picture and its rp_number, and
 * below it up to two horizontal rows of status icons. The constructor builds the header once and
 * places it as the first child of stackMain. Each time a non-null Animal is bound,
 * OnBindingContextChanged picks a detail record and builds two fresh icon rows from it. It then
 * replaces every child of stackMain after the header with those two rows. createStackImage wraps
 * each icon name in a padded 35×35 image.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
    public class AnimalCell : ViewCell
    {
        // Datensatz, der von der ViewCell repräsentiert wird
        private Animal animalContext;
        /// <summary>
        /// Detail record picked on each binding; almost every icon below is read from it, and no
        /// icons are added while it is null.
        /// </summary>
        private AnimalDetail animalDetail;

        protected override void OnBindingContextChanged()
        {
            // When the new context is not an Animal instance the rest is skipped,
            // base.OnBindingContextChanged included, and the previous icon rows stay in place.
            this.animalContext = (Animal)BindingContext;
            if(this.animalContext!=null){
            base.OnBindingContextChanged();

            // The DataAccess instance lives only for the detail lookup and is disposed before any
            // layout is built.
            using (DataAccess db = new DataAccess())
            {
                    
                    // When the owner's permission_level is 500 or higher, the detail is loaded
                    // fresh by idApp. Below that, the detail object already carried by the Animal
                    // is used.
                    if (db.GetUser(animalContext.owner_id).permission_level >= 500)
                    {
                        animalDetail = db.GetAnimalDetail(animalContext.idApp);
                    }
                    else
                    {
                        animalDetail = this.animalContext.animalDetail;
                    }

            }

                // The first row takes every icon up to the move icon and, from there, icons while
                // count is at most 6. stackIcons2 takes the rest.
                StackLayout stackIcons = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 40,
                    BackgroundColor=Color.FromHex("#f5f5f5")
                };

                StackLayout stackIcons2= new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 40,
                    BackgroundColor = Color.FromHex("#f5f5f5")
                };

                // Number of icons counted so far. It only decides the row from the move icon
                // onward.
                int count = 0;

                // Each check adds an icon when detail exists and the icon name is not the empty
                // string. The first seven checks always append to the first row, whatever count
                // is.
                if (animalDetail != null && animalDetail.detail_nocontrol_icon != string.Empty)
                {
                    count++;
                    stackIcons.Children.Add(createStackImage(animalDetail.detail_nocontrol_icon));

                }
                if (animalDetail != null && animalDetail.detail_medal_icon != string.Empty)
                {
                    count++;
                    stackIcons.Children.Add(createStackImage(animalDetail.detail_medal_icon));

                }


                // The heat icon needs a next-heat value that is neither null nor empty. Its image
                // name is derived from the heat status.
                if (animalDetail != null && animalDetail.probable_next_heat_at != String.Empty && animalDetail.probable_next_heat_at!=null)
                {
                   // With a null status this default makes the name "heat_imprecise_00".
                   string probableHeat="00";

                    if(animalDetail.probable_heat_status!=null)
                    {
                        probableHeat = animalDetail.probable_heat_status;
                    }


                    // count rises only for a non-null status. An icon shown with the "00" default
                    // therefore does not count toward the six-icon limit.
                    if(animalDetail.probable_heat_status!=null)
                    {
                        count++;
                    }

                    stackIcons.Children.Add(createStackImage("heat_imprecise_"+probableHeat));

                }
                if (animalDetail != null && animalDetail.detail_heat_detected_icon != string.Empty)
                {
                    count++;
                    stackIcons.Children.Add(createStackImage(animalDetail.detail_heat_detected_icon));

                }



                if (animalDetail != null && animalDetail.detail_todry_icon != string.Empty)
                {
                    count++;
                    stackIcons.Children.Add(createStackImage(animalDetail.detail_todry_icon));

                }
                if (animalDetail != null && animalDetail.detail_biotics_icon != string.Empty)
                {
                    count++;
                    stackIcons.Children.Add(createStackImage(animalDetail.detail_biotics_icon));

                }

                if (animalDetail != null && animalDetail.detail_warning_icon != string.Empty)
                {
                    count++;
                    stackIcons.Children.Add(createStackImage(animalDetail.detail_warning_icon));

                }


                // From here count picks the row. Example: with only nocontrol, medal and warning
                // present (count 3), move, weighing-before and weighing-after reach 4, 5 and 6 and
                // stay in row one, while body-weight-gain makes 7 and goes to stackIcons2.
                if (animalDetail != null && animalDetail.detail_move_icon != string.Empty)
                {
                    count++;

                    if (count <= 6)
                    {
                        stackIcons.Children.Add(createStackImage(animalDetail.detail_move_icon));
                    }
                    else
                    {
                        stackIcons2.Children.Add(createStackImage(animalDetail.detail_move_icon));
                    }
                }


                if (animalDetail != null && animalDetail.detail_weighing_icon_before != string.Empty)
                {
                    count++;

                    if (count <= 6)
                    {
                        stackIcons.Children.Add(createStackImage(animalDetail.detail_weighing_icon_before));
                    }
                    else
                    {
                        stackIcons2.Children.Add(createStackImage(animalDetail.detail_weighing_icon_before));
                    }
                }



                if (animalDetail != null && animalDetail.detail_weighing_icon_after != string.Empty)
                {
                    count++;

                    if (count <= 6)
                    {
                        stackIcons.Children.Add(createStackImage(animalDetail.detail_weighing_icon_after));
                    }
                    else
                    {
                        stackIcons2.Children.Add(createStackImage(animalDetail.detail_weighing_icon_after));
                    }

                }

                if (animalDetail != null && animalDetail.detail_body_weight_gain_icon != string.Empty)
                {

                    count++;

                    if (count <= 6)
                    {
                        stackIcons.Children.Add(createStackImage(animalDetail.detail_body_weight_gain_icon));
                    }
                    else
                    {
                        stackIcons2.Children.Add(createStackImage(animalDetail.detail_body_weight_gain_icon));
                    }
                }

                if (animalDetail != null && animalDetail.detail_weaning_icon != string.Empty)
                {
                    count++;

                    if (count <= 6)
                    {
                        stackIcons.Children.Add(createStackImage(animalDetail.detail_weaning_icon));
                    }
                    else
                    {
                        stackIcons2.Children.Add(createStackImage(animalDetail.detail_weaning_icon));
                    }



                }



                // The discard icon is read from the Animal itself, yet it is still shown only when
                // a detail record exists.
                if (animalDetail != null && animalContext.to_discard_icon != string.Empty)
                {
                    count++;

                    if (count <= 6)
                    {
                        stackIcons.Children.Add(createStackImage(animalContext.to_discard_icon));
                    }
                    else
                    {
                        stackIcons2.Children.Add(createStackImage(animalContext.to_discard_icon));
                    }

                }


                // Child 0 is the header from the constructor. Every binding appends two new rows,
                // so rows from earlier bindings must go first or they would pile up under the
                // header.
                while (stackMain.Children.Count > 1)
                    stackMain.Children.RemoveAt(1);
                // Both rows are added even when empty. Each requests a height of 40, so an empty
                // second row still takes space.
                stackMain.Children.Add(stackIcons);
                stackMain.Children.Add(stackIcons2);
            }


        }

        //For Creation of Detail Icons

        StackLayout createStackImage(string imageName)
        {

            // The string is used directly as the image source, via the implicit
            // string-to-ImageSource conversion, at a fixed 35×35 size.
            Image imageIcon = new Image()
            {
                WidthRequest=35,
                HeightRequest=35,
                Source = imageName
            };

            // The horizontal padding of 10 on each side spaces neighbouring icons within a row.
            StackLayout stackImageResult = new StackLayout()
            {
                Padding= new Thickness(10,2,10,2)
            };

            stackImageResult.Children.Add(imageIcon);


            return stackImageResult;

        }


        /// <summary>
        /// Shared between the constructor and OnBindingContextChanged. Child 0 is the header and
        /// any further children are icon rows.
        /// </summary>
        private StackLayout stackMain=new StackLayout();

        /// <summary>
        /// Outer wrapper that becomes the cell's View. Its vertical padding separates neighbouring
        /// rows.
        /// </summary>
        private StackLayout stackViewCell = new StackLayout();

        //For Creation of Animal-Cell
        public AnimalCell()
        {
            // If construction throws, the exception is caught below. View stays unassigned if the
            // failure happens before the last statement.
            try
            {
                // The eartag picture is a fixed bundled image, the same for every animal.
                Image eartagImage = new Image()
                {
                    Source = "eartag30.png",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 20
                };

                StackLayout imageLayout = new StackLayout()
                {
                    HeightRequest = 20,
                    WidthRequest = 20
                };
                imageLayout.Children.Add(eartagImage);

                Label animal_rp = new Label()
                {
                    TextColor = Color.Black,
                    FontSize = 20,
                    VerticalOptions = LayoutOptions.Center
                };


                // Unlike the icons, the number label is bound and follows the BindingContext
                // without any rebuild.
                animal_rp.SetBinding(Label.TextProperty, new Binding("rp_number"));


                StackLayout rp_number = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };

                rp_number.Children.Add(imageLayout);
                rp_number.Children.Add(animal_rp);

                Image animal_image = new Image();

                // The animal picture is also bound, to the Animal's animal_icon property.
                animal_image.SetBinding(Image.SourceProperty, new Binding("animal_icon"));
                animal_image.HorizontalOptions = LayoutOptions.FillAndExpand;
                animal_image.VerticalOptions = LayoutOptions.FillAndExpand;
                animal_image.WidthRequest = 55;
                animal_image.HeightRequest = 55;

                StackLayout imageAnimal = new StackLayout()
                {
                    WidthRequest = 55,
                    HeightRequest = 55,
                };

                imageAnimal.Children.Add(animal_image);


                // The header row places the animal picture first, then the eartag and number
                // group.
                StackLayout mainInfoLayout = new StackLayout()
                {

                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 0, 5, 0)


                };
                mainInfoLayout.Children.Add(imageAnimal);
                mainInfoLayout.Children.Add(rp_number);

                                
                // Same background as the icon rows, so header and icons read as one block.
                stackMain.BackgroundColor = Color.FromHex("#f5f5f5");
                // The header must stay the first child, because the removal loop in
                // OnBindingContextChanged keeps index 0.
                stackMain.Children.Add(mainInfoLayout);

                stackViewCell.Padding = new Thickness(0, 10, 0, 10);
                stackViewCell.BackgroundColor = Color.White;
                stackViewCell.Children.Add(stackMain);

                View = stackViewCell;
            }
            catch (Exception e)
            {
                // The message is only read into a local, so construction failures do not
                // propagate.
                string save = e.Message;
            }

        }

    }
}
