/*
 * Builds a form that records one precipitation. Labels come from translations with English
 * fallbacks. Both pickers are filled from the Precipitation enums: each picker shows translated
 * text, while listUnit and listType keep the raw enum name at the same index. On save, the handler
 * checks both pickers, parses the value and builds a Precipitation. It then inserts the record
 * through DataAccess and pops back to the previous page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.Connectivity;
using Newtonsoft.Json;


namespace SyreLin
{
	public partial class PrecipitationNew: ContentPage
	{
		/// <summary>
		/// Parallel to pickerType.Items: index i holds the enum name behind display text i, which
		/// is what gets stored.
		/// </summary>
		IList<String> listType = new List<String>(); 
		IList<String> listUnit = new List<String>();
		User globalUser = Global.globalCurrentUser;
		User currentUser;
		String language;
		String user_grant_email = String.Empty;
		int user_grant_id;
		public PrecipitationNew(User user)
		{
			InitializeComponent();
			currentUser = user;
			language = currentUser.language;
			// Filled only when the page is opened for a user other than globalUser.
			if (currentUser.id != globalUser.id)
			{
				user_grant_email = currentUser.email_address;
				user_grant_id = currentUser.id;
			}

			labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
			using (var data = new DataAccess())
			{
				String title = data.GetTranslationText(language, "precipitations.new.heading");
				if (title == String.Empty)
					labelTitle.Text = "Enter a new precipitation";
				else
					labelTitle.Text = title;
				
				String date = data.GetTranslationText(language, "precipitations.dated_at");
				if (date == String.Empty)
					labelDate.Text = "Date";
				else
					labelDate.Text = date;

				String ctype = data.GetTranslationText(language, "precipitations.precipitations_type");
				if (ctype == String.Empty)
					labelType.Text = "Precipitation type";
				else
					labelType.Text = ctype;

				String val = data.GetTranslationText(language, "precipitations.value");
				if (val == String.Empty)
					labelValue.Text = "Value";
				else
					labelValue.Text = val;

				String unit = data.GetTranslationText(language, "precipitations.measurement_unit");
				if (unit == String.Empty)
					labelunit.Text = "Measurement unit";
				else
					labelunit.Text = unit;
				
				String comm = data.GetTranslationText(language, "animal_controls.comments");
				if (comm == String.Empty)
					labelComments.Text = "Comments";
				else
					labelComments.Text = comm;

				String txtSave = data.GetTranslationText(language, "hobo.actions.save");
				if (txtSave == String.Empty)
					buttonSave.Text = "Save";
				else
					buttonSave.Text = txtSave;
			}

			// The translation key is the fixed prefix plus the enum name; when no translation
			// exists, the enum name itself is shown.
			foreach (var u in Enum.GetValues(typeof(Precipitation.Measurement_unit))) 
			{
				using (var data = new DataAccess())
				{
					String type = data.GetTranslationText(language,"activerecord.attributes.precipitation/measurement_units."+ u.ToString() );
					if(type == String.Empty) type = u.ToString();
					pickerUnit.Items.Add(type);             		
				} 
				listUnit.Add(u.ToString());     
			}

			foreach (var t in Enum.GetValues(typeof(Precipitation.Precipitations_type))) 
			{
				using (var data = new DataAccess())
				{
					String type = data.GetTranslationText(language,"activerecord.attributes.precipitation/precipitations_types."+ t.ToString());
					if(type == String.Empty) type = t.ToString();
					pickerType.Items.Add(type);             		
				}
				listType.Add(t.ToString());
			}

			//do actions on page
			buttonSave.Clicked += ButtonSave_Clicked;
		}

		async void ButtonSave_Clicked (object sender, EventArgs e)
		{
			try
			{
				// SelectedIndex -1 means nothing was chosen; these alert texts are not translated.
				if(pickerType.SelectedIndex == -1)
				{
					await DisplayAlert("Error","Type is empty", "Ok");
					pickerType.Focus();
					return;
				}
				
				if(pickerUnit.SelectedIndex == -1)
				{
					await DisplayAlert("Error","Unit is empty", "Ok");
					pickerUnit.Focus();
					return;
				}
				
				double entryVal;
				// An empty field saves as 0; text that is not a number makes double.Parse throw,
				// which the catch below shows as an alert.
				if(String.IsNullOrEmpty(entryValue.Text))
				{
					entryVal=0;
				}
				else
				{
					entryVal = double.Parse(entryValue.Text);
				}

				// Indexing works because each list was filled in the same enum order as its
				// picker.
				String unit = listUnit[pickerUnit.SelectedIndex];
				String type = listType[pickerType.SelectedIndex];

				var precipitation = new Precipitation();
				precipitation.dated_at= pickerDate.Date;
				precipitation.value = entryVal;
				precipitation.comments = entryComments.Text;
				precipitation.measurement_unit = unit;
				precipitation.precipitations_type = type;
				precipitation.owner_id = currentUser.id;
				// Both app timestamps use UTC, while dated_at is the picker's date at midnight.
				precipitation.createdAtApp = DateTime.UtcNow;
				precipitation.updatedAtApp = DateTime.UtcNow;
				precipitation.id =0;
				precipitation.owner_idApp = currentUser.idApp;
				precipitation.User = currentUser;

				using (var data = new DataAccess())
				{
					data.InsertPrecipitation(precipitation);   
					// Popping returns to the page that pushed this one, which can then recompute
					// its data in OnAppearing.
					await Navigation.PopAsync(true);
				}
			}
			catch(Exception ex)
			{
				String msg = ex.Message;
				await DisplayAlert("Error", msg, "Ok");
			}
		}
	}
}
