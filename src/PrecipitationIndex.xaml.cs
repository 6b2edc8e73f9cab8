/*
 * Shows a precipitation summary page for currentUser. The constructor fills the title, buttons and
 * period labels from translation lookups, with English fallbacks. OnAppearing fills each period's
 * value label through sumValue, which turns a date and a range kind into a DataAccess total query.
 * The list button reloads rows by currentUser.idApp before opening PrecipitationList. The new
 * button first checks for a write grant between currentUser and the global user. The three *Basic
 * methods compute similar rain totals over the in-memory listPrecipitations instead of querying
 * DataAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Plugin.Connectivity;
using Newtonsoft.Json;

namespace SyreLin
{
	public partial class PrecipitationIndex: ContentPage
	{
		/// <summary>
		/// The user whose data this page shows, which can differ from globalUser when another
		/// user's records are opened.
		/// </summary>
		User currentUser;
		String language;
		String msgPermission;
		/// <summary>
		/// Read once when the page is built, so a later change to Global.globalCurrentUser does not
		/// reach this instance.
		/// </summary>
		User globalUser = Global.globalCurrentUser;
		List<Precipitation> listPrecipitations;
		/// <summary>
		/// Filled only when currentUser is not globalUser; otherwise the email stays empty and the
		/// id stays 0.
		/// </summary>
		String user_grant_email = String.Empty;
		int user_grant_id;
		public PrecipitationIndex(User user,List<Precipitation>  precipitations)
		{
			InitializeComponent();
			currentUser = user;
			language = currentUser.language;
			listPrecipitations = precipitations;
			if (currentUser.id != globalUser.id)
			{
				user_grant_email = currentUser.email_address;
				user_grant_id = currentUser.id;
			}

		    using (var data = new DataAccess())
			{
				//get message permission
				msgPermission = data.GetTranslationText(language, "hobo.messages.permission_denied");
				// An empty result means no translation exists, so the built-in English text is
				// used; every label below follows the same pattern.
				if (msgPermission == String.Empty)
					msgPermission = " Permission Denied";
							
				labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
				String title = data.GetTranslationText(language, "precipitations.index.heading");
				if (title == String.Empty)
					labelTitle.Text = "Precipitations";
				else
					labelTitle.Text = title;

				String txtNew = data.GetTranslationText(language, "precipitations.actions.new");
				if (txtNew == String.Empty)
					buttonNew.Text = "Record a New Precipitation";
				else
					buttonNew.Text = txtNew;

				String txtShow = data.GetTranslationText(language, "precipitations.show.list");
				if (txtShow == String.Empty)
					buttonList.Text = "detailed log";
				else
					buttonList.Text = txtShow;
				
				String txtLast15 = data.GetTranslationText(language, "precipitations.show.last15days");
				if (txtLast15 == String.Empty)
					labelLast15.Text = "last 15 days";
				else
					labelLast15.Text = txtLast15;

				String txtLast30 = data.GetTranslationText(language, "precipitations.show.last30days");
				if (txtLast30 == String.Empty)
					labelLast30.Text = "last 30 days";
				else
					labelLast30.Text = txtLast30;
				
				String txtLast60 = data.GetTranslationText(language, "precipitations.show.last60days");
				if (txtLast60 == String.Empty)
					labelLast60.Text = "last 60 days";
				else
					labelLast60.Text = txtLast60;

				String txtLast90 = data.GetTranslationText(language, "precipitations.show.last90days");
				if (txtLast90 == String.Empty)
					labelLast90.Text = "last 90 days";
				else
					labelLast90.Text = txtLast90;

				String txtLast180 = data.GetTranslationText(language, "precipitations.show.last180days");
				if (txtLast180 == String.Empty)
					labelLast180.Text = "last 180 days";
				else
					labelLast180.Text = txtLast180;

				String txtLast365 = data.GetTranslationText(language, "precipitations.show.last365days");
				if (txtLast365 == String.Empty)
					labelLast365.Text = "last 365 days";
				else
					labelLast365.Text = txtLast365;

				String txtLastMonth = data.GetTranslationText(language, "precipitations.show.previous_month");
				if (txtLastMonth == String.Empty)
					labelLastMonth.Text = "previous month";
				else
					labelLastMonth.Text = txtLastMonth;

				String txtCurrentMonth = data.GetTranslationText(language, "precipitations.show.current_month");
				if (txtCurrentMonth == String.Empty)
					labelCurrentMonth.Text = "current month";
				else
					labelCurrentMonth.Text = txtCurrentMonth;

				String txtCurrentYear = data.GetTranslationText(language, "precipitations.show.current_year");
				if (txtCurrentYear == String.Empty)
					labelCurrentYear.Text = "current year";
				else
					labelCurrentYear.Text = txtCurrentYear;
			}

			//do actions on page
			buttonNew.Clicked += ButtonNew_Clicked;
			// Handlers are attached once per page instance here, not in OnAppearing, so they do
			// not stack up on repeated appearances.
			buttonList.Clicked += ButtonList_Clicked;
		}

		/// <summary>
		/// Reloads rows from DataAccess rather than reusing the constructor's list, so the list
		/// page gets current data; any exception becomes an alert instead of escaping this async
		/// void handler.
		/// </summary>
		async void ButtonList_Clicked (object sender, EventArgs e)
		{
			try
			{
				using (var data = new DataAccess())
			    {
				    listPrecipitations = data.GetPrecipitationsApp(currentUser.idApp);
			    }
				await Navigation.PushAsync(new PrecipitationList(currentUser,listPrecipitations));
			}
			catch(Exception ex)
			{
				String msg = ex.Message;
				await DisplayAlert("Error", msg, "Ok");
			}
		}

		async void ButtonNew_Clicked (object sender, EventArgs e)
		{

			using (var data = new DataAccess())
			{
				// The grant is looked up for the pair (currentUser.id, globalUser.id) and the
				// feature "Precipitation"; a missing grant and one without write_permission are
				// treated alike.
				var userGrant = data.GetUserGrantByFeature(currentUser.id, globalUser.id, "Precipitation");
				if (!(userGrant != null && userGrant.write_permission == true))
				{
					await DisplayAlert("Error", msgPermission, "Ok");
					return;
				}
			}

			await Navigation.PushAsync(new PrecipitationNew(currentUser));
		}

		/// <summary>
		/// Runs on every appearance, including the return from PrecipitationNew, so totals are
		/// recomputed after a save; for example, on the 20th of March the 15-day row passes the 5th
		/// of March as its start.
		/// </summary>
		protected override void OnAppearing ()
		{
			labelLast15Value.Text = sumValue(DateTime.Today.AddDays(-15),"date").ToString();
			labelLast30Value.Text = sumValue(DateTime.Today.AddDays(-30),"date").ToString();
			labelLast60Value.Text = sumValue(DateTime.Today.AddDays(-60),"date").ToString();
			labelLast90Value.Text = sumValue(DateTime.Today.AddDays(-90),"date").ToString();
			labelLast180Value.Text = sumValue(DateTime.Today.AddDays(-180),"date").ToString();
			labelLast365Value.Text = sumValue(DateTime.Today.AddDays(-365),"date").ToString();
			// AddMonths(-1) clamps the day, so the 31st of March becomes the last day of February,
			// and the "month" branch then widens it to that whole month.
			labelLastMonthValue.Text = sumValue(DateTime.Today.AddMonths(-1),"month").ToString();
			// These two take their date from UtcNow while the rows above use local Today; only
			// Year and Month are read.
			labelCurrentMonthValue.Text = sumValue(DateTime.UtcNow,"month").ToString();  
			labelCurrentYearValue.Text = sumValue(DateTime.UtcNow,"year").ToString();
		
		}

		/// <summary>
		/// Sums value over listPrecipitations of type "rain" dated on or after currentDate, with no
		/// owner filter.
		/// </summary>
		public double sumValuesBasic(DateTime currentDate) 
		{
			return (from p in listPrecipitations
					where p.dated_at >= currentDate && p.precipitations_type == "rain"
					select p.value).Sum();	
		}

		/// <summary>
		/// Counts only rows owned by currentUser, of type "rain", between the first and last day of
		/// currentDate's month inclusive, both at midnight.
		/// </summary>
		public double sumValuesMonthBasic(DateTime currentDate)
		{
			DateTime firstDay = new DateTime(currentDate.Year, currentDate.Month, 1);
			int last = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);
			DateTime latDay = new DateTime(currentDate.Year, currentDate.Month, last);

			return (from p in listPrecipitations
					where p.owner_id == currentUser.id 
					       && p.dated_at >= firstDay && p.dated_at <= latDay
					       && p.precipitations_type == "rain"
					select p.value).Sum();	
		}

		/// <summary>
		/// Starts at 1 January of currentDate's year and has no upper bound.
		/// </summary>
		public double sumValuesYearBasic(DateTime currentDate)
		{
			DateTime firstDay = new DateTime(currentDate.Year, 1, 1);
			
			return (from p in listPrecipitations
					where p.owner_id == currentUser.id
					&& p.dated_at >= firstDay 
					&& p.precipitations_type == "rain"
					select p.value).Sum();	
		}
		
		/// <summary>
		/// type selects the range: "date" passes date as the start, "month" widens it to its month,
		/// and "year" uses 1 January. Any other string returns 0 without querying. For example, the
		/// 14th of May with "month" queries 1 May to 31 May.
		/// </summary>
		public double sumValue(DateTime date, String type)
		{
			double total = 0;
			using (var data = new DataAccess())
			{  
		    	if(type == "date")
		    	{ 
					total = data.PrecipitationSumValue(date, currentUser);             
		    	}
		    	else
		    		if(type == "month")
		    		{
		    			DateTime firstDay = new DateTime(date.Year, date.Month, 1);
						int last = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);
						DateTime lastDay = new DateTime(date.Year, date.Month, last);
						total =  data.PrecipitationSumMonth(firstDay, lastDay, currentUser);
		    		}
		    		else if(type == "year")
		    		{
		    			DateTime firstDay = new DateTime(date.Year, 1, 1);
						total =  data.PrecipitationSumYear(firstDay, currentUser);
		    		}
			}

			return total;    
		}

	}
}
