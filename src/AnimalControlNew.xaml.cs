/*
 * Builds a page that creates a new animal control record for a given user. The constructor sets
 * the page's labels from translation lookups in the user's language and falls back to built-in
 * English text when a lookup returns an empty string. It then attaches the save handler. On save,
 * a description is required; the record is built from the entries, owned by the passed user,
 * stored through DataAccess, and the page is popped.
 */
using System;
using Xamarin.Forms;

namespace SyreLin
{
	public partial class AnimalControlNew : ContentPage
	{ 
		User currentUser;
		User globalUser = Global.globalCurrentUser;
		string user_grant_email = string.Empty;
		string language;
		int user_grant_id;

		public AnimalControlNew (User user)
		{
			InitializeComponent ();
			currentUser = user;
			language = currentUser.language;
			// The grant fields are filled only when the page is opened for a user other than the
			// global current user; otherwise they stay empty and zero.
			if(currentUser.id != globalUser.id)
			{
				user_grant_email = currentUser.email_address;
				user_grant_id=currentUser.id;
			}
			using(DataAccess data = new DataAccess())
			{
				labelTitle.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label));
				var labelTitleTranslate = data.GetTranslationText (language, "animal_controls.new.heading");
				// An empty translation means no text came back for the key, so the English default
				// is used; every label below follows the same pattern.
				if (labelTitleTranslate == string.Empty)
				{
					labelTitle.Text = "New milking";
				}
				else
				{
					labelTitle.Text = labelTitleTranslate;
				}
				var commentsTranslate = data.GetTranslationText (language, "animal_controls.comments");
				if (commentsTranslate == string.Empty)
				{
					labelComments.Text = "Comments";
				}
				else
				{
					labelComments.Text = commentsTranslate;
				}

				var dateTranslate = data.GetTranslationText (language, "animal_controls.date");
				if (dateTranslate == string.Empty)
				{
					labelDate.Text = "Date";
				}
				else
				{
					labelDate.Text = dateTranslate;
				}

				var incChargeTranslate = data.GetTranslationText (language, "animal_controls.in_charge");
				if (incChargeTranslate == string.Empty)
				{
					labelInCharge.Text = "In charge";
				}
				else
				{
					labelInCharge.Text = incChargeTranslate;
				}

				var nameTranslate = data.GetTranslationText (language, "animal_controls.name");
				if (nameTranslate == string.Empty)
				{
					labelName.Text = "Description";
				}
				else
				{
					labelName.Text = nameTranslate;
				}
				var buttonSaveTranslate = data.GetTranslationText (language, "animal_controls.actions.create");
				if (buttonSaveTranslate == string.Empty)
				{
					buttonSave.Text = "Add a new milking";
				}
				else
				{
					buttonSave.Text = buttonSaveTranslate;
				}
			}

			buttonSave.Clicked += ButtonSave_Clicked;
		}

		async void ButtonSave_Clicked (object sender, EventArgs e)
		{
			try
			{
				if (String.IsNullOrEmpty(this.entryName.Text))
				{
					await DisplayAlert ("Error", "Name is empty", "Ok");
					this.entryName.Focus ();
					return;
				}

				// id is zero, both timestamps hold the current UTC time, and the owner comes from
				// the constructor's user as both server id and app id.
				var animalControl = new AnimalControl { name=entryName.Text, comments=entryComments.Text, 
					in_charge=entryInCharge.Text, owner_id=this.currentUser.id, date=entryDate.Date, 
					updatedAtApp=DateTime.UtcNow, createdAtApp=DateTime.UtcNow, id=0, 
					owner_idApp=currentUser.idApp, User=currentUser };

				using (DataAccess data = new DataAccess ())
				{
					data.InsertAnimalControl (animalControl);
				}
				// The page is popped only after the insert returns, so an exception from the
				// insert goes to the catch, which shows its message and leaves the page open.
				await Navigation.PopAsync (true);
			}
			catch (Exception ex)
			{
				var exception = ex.Message;
				await DisplayAlert ("Error", exception, "Ok");
			}
		}
	}
}
