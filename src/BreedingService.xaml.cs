/*
 * Shows a list of breeding records handed in by the caller and lets the user mark one as pregnant
 * or as an infertile service. The constructor sets a translated title from DataAccess and binds
 * the given list to the list view. Each button handler reads the record whose id the button
 * carries, gives one copy the new status and passes old and new to BreedingValidates. It then
 * reloads the list for the current user and rebinds it. OnAppearing shows or hides the empty-state
 * label from the list's count.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class BreedingService: ContentPage
	{
		User currentUser = null;
		User globalUser = Global.globalCurrentUser;
		/// <summary>
		/// Filled only when the page's user differs from the global current user; otherwise these
		/// stay empty and zero.
		/// </summary>
		string user_grant_email = string.Empty;
		int user_grant_id;
		string language;
		List<Breeding> listBreedingServices = new List<Breeding>();

		public BreedingService(User user, List<Breeding> listBreedings)
		{
			try
			{

				InitializeComponent();

				currentUser = user;
				language = user.language;

				listBreedingServices = listBreedings;

				// Viewing a user other than the global current user records that user's email and
				// id as the granted user.
				if (currentUser.id != globalUser.id)
				{
					user_grant_email = currentUser.email_address;
					user_grant_id = currentUser.id;
				}

				using (DataAccess data = new DataAccess())
				{
					string translatelabelTitle = data.GetTranslationText(language, "breedings.index.unconfirmed");

					// An empty translation falls back to the fixed English title.
					if (translatelabelTitle == string.Empty)
					{
						this.labelTitle.Text = "Insemination services with unconfirmed status";
					}
					else
					{
						this.labelTitle.Text = translatelabelTitle;
					}
				}

				this.labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

				this.listViewBreedings.ItemsSource = listBreedingServices;

				

			}
			catch (Exception ex)
			{
				var mensaje = ex.Message;
			}
		}

		async void buttonSet_pregnant_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Each row's button carries the record id in CommandParameter; a missing or
				// non-numeric value throws and is shown by the catch below.
				int idApp = int.Parse(((Button)sender).CommandParameter.ToString());

				using (DataAccess data = new DataAccess())
				{
					

					// The record is read twice; only the first copy gets the new status, and both
					// go to BreedingValidates as new and old versions.
					Breeding breedingUpdatePregnant = data.GetBreedingApp(idApp);
					Breeding breedingUpdateOld = data.GetBreedingApp(idApp);

					breedingUpdatePregnant.status = "pregnant";

					BreedingValidates breedingValidates = new BreedingValidates(breedingUpdateOld, breedingUpdatePregnant);

					listBreedingServices.Clear();

					// The list is reloaded for currentUser.id rather than kept from the
					// constructor's argument, so the view shows whatever getBreedingServices
					// returns for that user.
					listBreedingServices = data.getBreedingServices(currentUser.id);

					this.listViewBreedings.ItemsSource = listBreedingServices;

				}

			}
			catch (Exception ex)
			{
				var mensaje = ex.Message;
				await this.DisplayAlert("Error", mensaje, "Ok");
			}
		}

		async void buttonSet_infertile_service_Clicked(object sender, EventArgs e)
		{
			try
			{
				int idApp = int.Parse(((Button)sender).CommandParameter.ToString());

				using (DataAccess data = new DataAccess())
				{
					

					Breeding breedingUpdateInfertile = data.GetBreedingApp(idApp);
					Breeding breedingUpdateOld = data.GetBreedingApp(idApp);

					breedingUpdateInfertile.status = "infertile_service";

					BreedingValidates breedingValidates = new BreedingValidates(breedingUpdateOld, breedingUpdateInfertile);

					listBreedingServices.Clear();

					listBreedingServices = data.getBreedingServices(currentUser.id);

					this.listViewBreedings.ItemsSource = listBreedingServices;

				}

			}
			catch (Exception ex)
			{
				var mensaje = ex.Message;
				await this.DisplayAlert("Error", mensaje, "Ok");
			}
		}


		protected override void OnAppearing()
		{
			// Runs each time the page is shown; zero records shows the empty-state label.
			if (listBreedingServices.Count > 0)
			{
				this.labelEmpty.IsVisible = false;
			}
			else
			{
				this.labelEmpty.IsVisible = true;
			}
		}
	}
}
