/*
 * Shows the animals of one animal control as a list, fifty rows per page. The constructor loads
 * the first page, fills the labels and button texts from translations with English fallbacks, and
 * then wires the Next and Previous buttons. Both buttons move `offset` by 50 and reload through
 * `listAnimalsByControlPagination`. That helper stores the size of each fetched page in
 * `cantAnimals`, and `ButtonNext_Clicked` reads it right away to decide whether Next stays
 * visible. Selecting a row loads that control detail and the user's herds, then opens a detail
 * page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace SyreLin
{
    public partial class AnimalControlAnimals : ContentPage
    {
        private User currentUser = new User();
        private AnimalControl currentAnimalControl;
        private string language;
        /// <summary>
        /// Row offset of the page on screen. It starts at 0 and moves in steps of 50; Previous is
        /// hidden at 0, so button presses keep it from going negative.
        /// </summary>
        private int offset;
        /// <summary>
        /// Row count of the page fetched last. Only `listAnimalsByControlPagination` sets it.
        /// </summary>
        private int cantAnimals;

		public AnimalControlAnimals(User user, AnimalControl control)
		{
			try{
				InitializeComponent();
				currentUser = user;
				currentAnimalControl = control;
				language = currentUser.language;
				offset = 0;

				buttonBack.IsVisible = false;

				using (DataAccess data = new DataAccess())
				{
					List<ControlDetail> controlDetails = listAnimalsByControlPagination(offset);
					// A page with fewer than 50 rows counts as the last one. When exactly 50 rows
					// come back, Next stays visible even if the following page holds nothing.
					if(controlDetails.Count <50)
					{
						buttonNext.IsVisible = false;
					}

					if (controlDetails.Count == 0)
					{
						string message = data.GetTranslationText(language, "hobo.collection.empty_message");
						// An empty translation means the key was not found in the user's language,
						// so the English text is used instead.
						if (message == string.Empty)
						{
							labelEmpty.Text = "No records to display";

						}
						else
						{
							labelEmpty.Text = message;
						}
						labelEmpty.IsVisible = true;
					}
					else
					{
						labelEmpty.IsVisible = false;
						listViewControlDetails.ItemsSource = controlDetails;
					}


					string headingAnimalDetail = data.GetTranslationText(language, "animal_controls.collection.heading.other");
					if (headingAnimalDetail == string.Empty)
					{
						labelSubtitle1.Text = "Milking details";
					}
					else
					{
						labelSubtitle1.Text = headingAnimalDetail;
					}

					string textButtonNext = data.GetTranslationText(currentUser.language, "hobo.actions.next");
					if (textButtonNext == string.Empty)
					{
						buttonNext.Text = "Next";
					}
					else
					{
						buttonNext.Text = textButtonNext;
					}

					string textButtonBack = data.GetTranslationText(currentUser.language, "hobo.actions.previous");
					if (textButtonBack == string.Empty)
					{
						buttonBack.Text = "Previous";
					}
					else
					{
						buttonBack.Text = textButtonBack;
					}

				}

				// The handlers are attached only after the first page and all texts are set. An
				// exception thrown earlier skips these subscriptions.
				buttonBack.Clicked += ButtonBack_Clicked;
				buttonNext.Clicked += ButtonNext_Clicked;
			}
			catch (Exception exception)
			{
				// The exception message is kept only in a local, so a failure leaves the page
				// partly set up without any notice.
				var val=exception.Message;
			} 
		}

        /// <summary>
        /// Each call opens its own `DataAccess`, queries one page of control details for this
        /// control's `idApp` and `id` at the given offset, and records the count in `cantAnimals`
        /// before returning.
        /// </summary>
        private List<ControlDetail> listAnimalsByControlPagination(int offset)
        {
            List<ControlDetail> controlDetails;
            using (DataAccess data = new DataAccess())
            {
                controlDetails = data.getAnimalsByControlPagination(currentAnimalControl.idApp,currentAnimalControl.id, offset);
                cantAnimals = controlDetails.Count;
                return controlDetails;
            }
        }
        
        private void ButtonNext_Clicked(object sender, System.EventArgs e)
        {
            // Example: from offset 0, Next fetches rows 50 onward. If 20 rows come back,
            // `cantAnimals` becomes 20 and Next is hidden.
            offset = offset + 50;
            using (DataAccess data = new DataAccess())
            {
                listViewControlDetails.ItemsSource = listAnimalsByControlPagination(offset);
            } 
            buttonBack.IsVisible = true;
            if (cantAnimals < 50)
            {
                buttonNext.IsVisible = false;
            }
        }

        private void ButtonBack_Clicked(object sender, System.EventArgs e)
        {
            offset = offset - 50;
            using (DataAccess data = new DataAccess())
            {
                listViewControlDetails.ItemsSource = listAnimalsByControlPagination(offset);
            }
            // The page before the current one was a full page, so Next is shown again.
            buttonNext.IsVisible = true;
            if(offset==0)
            {
                buttonBack.IsVisible = false;
            }
        }

        private async void ListControlDetails_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			try
			{
				// ItemSelected also fires when the selection is cleared, and then `SelectedItem`
				// is null.
				if (e.SelectedItem == null)
				{
					return;
				}
	            
				ControlDetail selectedControl = (ControlDetail)e.SelectedItem;
	            
				ControlDetail control = new ControlDetail();

				List<Herd> herds = new List<Herd>();
	            using (DataAccess data = new DataAccess())
	            {
	                herds = data.GetHerdsApp(currentUser.idApp);
	                herds = data.GetHerdsApp(currentUser.idApp);
	                // The detail is read again by the selected row's `idApp` instead of reusing
	                // the list item. Navigation happens inside the `using` block, after both
	                // reads.
	                control = data.GetControlDetailApp(selectedControl.idApp);
					await this.Navigation.PushAsync(new ControlDetailShow(control, currentUser, herds), true);
	            }
			}
			catch (Exception exception)
			{
				var val=exception.Message;
			} 

        }
        
    }
}
