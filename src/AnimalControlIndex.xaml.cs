/*
 * Shows the current user's animal control records twenty at a time in a list, with Next and
 * Previous buttons that move an offset in steps of twenty. Every page load goes through
 * listControlsPagination, which queries by the user's app id and stores the row count in
 * cantControls. The button handlers and OnAppearing read that count to decide whether another page
 * may follow. Captions come from translation keys with English fallbacks, and the New button
 * appears only when the user grant for the AnimalControl feature allows writing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SyreLin
{
    public partial class AnimalControlIndex : ContentPage
    {
        User currentUser;
        string language;
        int user_grant_id;
        string user_grant_email = string.Empty;
        /// <summary>
        /// Read once when the page is created, so it holds the user logged in at that moment;
        /// compared with currentUser to tell a visited account from one's own.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        /// <summary>
        /// offset is the index of the first row on the shown page, a multiple of 20 starting at 0;
        /// cantControls holds how many rows the last query returned.
        /// </summary>
        int offset, cantControls;

        public AnimalControlIndex(User user)
        {
            InitializeComponent();
            currentUser = user;
            language = currentUser.language;
            string dateFormat = currentUser.dateFormat;

            
            offset = 0;

            // On the first page nothing lies before, so Previous starts hidden and only Next makes
            // it visible.
            buttonBack.IsVisible = false;

            if (currentUser.id != globalUser.id)
            {
                //--esto es para cuando el usuario que es visitado por otro, es el usuario que esta logueado (cambio de usuario) -- de lo contrario no se ejecuta
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            List<AnimalControl> listControlsPag = listControlsPagination(offset);

            using (var dataAccess = new DataAccess())
            {
                //--------------------------------ASIGNA PAGINACION          

                if (listControlsPag.Count < 20 )
                {
                    // A first page with fewer than 20 rows means no further page exists, so Next
                    // is hidden.
                    buttonNext.IsVisible = false;
                }
                /*INICIO TITLES Y LABELS*/
                if (listControlsPag.Count == 0)
                {
                    // GetTranslationText returns an empty string when the key has no text for this
                    // language, which is the signal to use the built-in English text; the same
                    // pattern repeats for every caption below.
                    string messageEmpty = dataAccess.GetTranslationText(language, "hobo.collection.empty_message");
                    if (messageEmpty == string.Empty) { labelEmpty.Text = "No records to display"; }
                    else { labelEmpty.Text = messageEmpty; }

                    labelEmpty.IsVisible = true;
                }
                else
                {
                    labelEmpty.Text = "";
                }
                

                string titleNewAnimalCondtrol = dataAccess.GetTranslationText(language, "animal_controls.new.heading");
                if (titleNewAnimalCondtrol == string.Empty) { buttonNewAnimalControl.Text = "New milking"; }
                else { buttonNewAnimalControl.Text = titleNewAnimalCondtrol; }


                //BUTTONS NEXT Y PREVIOUS
                string buttonNextValue = dataAccess.GetTranslationText(currentUser.language, "hobo.actions.next");

                if (buttonNextValue == string.Empty) { buttonNext.Text = "Next"; }
                else { buttonNext.Text = buttonNextValue; }

                string buttonPreviousValue = dataAccess.GetTranslationText(currentUser.language, "hobo.actions.previous");

                if (buttonPreviousValue == string.Empty) { buttonBack.Text = "Previous"; }
                else { buttonBack.Text = buttonPreviousValue; }

                // The grant is looked up for the visited account (currentUser) and the logged-in
                // one (globalUser); with no grant row, or write_permission not true, the New
                // button stays hidden.
                var userGrant = dataAccess.GetUserGrantByFeature(currentUser.id, globalUser.id, "AnimalControl");
                if (userGrant != null && userGrant.write_permission == true)
                {
                    //Permite ingresar
                    buttonNewAnimalControl.IsVisible = true;
                } 
                else
                {
                    buttonNewAnimalControl.IsVisible = false;
                }



                /*FIN TITLES*/

                listViewAnimalControls.ItemsSource = listControlsPag;
                listViewAnimalControls.ItemSelected += ListAnimalControls_ItemSelected;
                buttonNewAnimalControl.Clicked += ButtonNewAnimalControl_Clicked;
                buttonBack.Clicked += ButtonBack_Clicked;
                buttonNext.Clicked += ButtonNext_Clicked;

            }
        }

        void ButtonNext_Clicked(object sender, System.EventArgs e)
        {
            // Example: on the first page offset is 0, Next makes it 20 and loads rows from 20
            // onward, and Previous becomes visible because a page now lies behind.
            offset = offset + 20;
            using (var dataAccess = new DataAccess())
            {
                listViewAnimalControls.ItemsSource = listControlsPagination(offset);
            }
            buttonBack.IsVisible = true;

            // cantControls was just set by listControlsPagination for the new page; fewer than 20
            // rows marks it as the last page.
            if (cantControls < 20)
            {
                buttonNext.IsVisible = false;
            }

        }

        void ButtonBack_Clicked(object sender, System.EventArgs e)
        {
            // Going back from offset 20 gives 0, which hides Previous below; Next is shown because
            // the page just left comes after this one.
            offset = offset - 20;
            using (var dataAccess = new DataAccess())
            {
                listViewAnimalControls.ItemsSource = listControlsPagination(offset);
            }
            buttonNext.IsVisible = true;

            if (offset == 0)
            {
                buttonBack.IsVisible = false;
            }

        }

        List<AnimalControl> listControlsPagination(int offset)
        {
            using (var dataAccess = new DataAccess())

            {
                List<AnimalControl> resControl = dataAccess.getControlsPagination(currentUser.idApp,offset);

                // Count and list come from the same query, so cantControls matches the rows just
                // handed to the list.
                cantControls = resControl.Count();

                return resControl;

            }
        }

        async void ButtonNewAnimalControl_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new AnimalControlNew(currentUser));

        }

        async void ListAnimalControls_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in OnAppearing raises ItemSelected with a null item, which is
            // ignored here.
            if (e.SelectedItem == null)
                return;
            var currentAnimalControl = (AnimalControl)e.SelectedItem;
            using (var dataAccess = new DataAccess())
            {
                await Navigation.PushAsync(new AnimalControlShow(currentAnimalControl, currentUser));
            }

        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from the new and show
        /// pages, and reloads the page at the current offset; the empty label and Next are then
        /// recomputed from the fresh count.
        /// </summary>
        protected override void OnAppearing()
        {
            using (var dataAccess = new DataAccess())
               
            {
                listViewAnimalControls.ItemsSource = listControlsPagination(offset);

            }
            labelEmpty.IsVisible = cantControls == 0;
            buttonNext.IsVisible = cantControls >= 20;
                   

            if (listViewAnimalControls != null)
            {
                // Removing the selection lets the same row be tapped again, since ItemSelected
                // fires only when the selection changes.
                listViewAnimalControls.ClearValue(ListView.SelectedItemProperty);

            }

        }
    }
}
