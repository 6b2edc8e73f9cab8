/*
 * Declares the locally stored genetic resource record and builds a summary label from its breeding
 * counters. createLabel joins the total breedings with three translated captions and the two
 * effectiveness percentages. Each caption getter opens its own DataAccess, looks up the owner's
 * current language and falls back to English text when the translation is empty. A single label
 * read therefore opens three connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Net.Http;
using System.Net.Http.Headers;
using Com.OneSignal;
using SQLite.Net;
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace SyreLin
{
	public class GeneticResource
	{
		public enum Status
		{
			active,
			inactive
		}
		public enum Test_type
		{
			genomic,
			parent_average,
			no
		}
		public enum Resource_type
		{
			sperm,
			animal,
			bull
		}
		public enum Species_type
		{
			cow,
			zebu,
			buffalo,
			goat,
			camel,
			sheep,
			llama,
			alpaca,
			vicuna
		}
		public enum Sexed_straws
		{
			no,
			male,
			female
		}
		public class RootObject
		{
			public GeneticResource genetic_resource { get; set; }
		}
		[PrimaryKey, AutoIncrement]
		public int idApp { get; set; }
		public int id { get; set; }
		public int owner_id { get; set; }
		public string test_type { get; set; }
		public string name { get; set; }
		public DateTime birth { get; set; }
		public string contact { get; set; }
		public string mother { get; set; }
		public string description { get; set; }
		public string breed { get; set; }
		public string father { get; set; }
		public string short_name { get; set; }
		public string rates { get; set; }
		public string resource_type { get; set; }
		public string status { get; set; }
		public string sexed_straws { get; set; }
		public string rp_number { get; set; }
		public string category { get; set; }
		public bool published { get; set; }
		public string company { get; set; }
		public int straws { get; set; }
		public string species_type { get; set; }
		public DateTime createdAtApp { get; set; }
		public DateTime updatedAtApp { get; set; }
		public DateTime updated_at { get; set; }

		/// <summary>
		/// Counters and effectiveness values are plain settable properties; nothing here computes
		/// them.
		/// </summary>
		public int totalBreedings { get; set; }
		public double calving_effectiveness { get; set; }
		public double breeding_effectiveness { get; set; }
		public int serviceCount { get; set; }
		public int calvingCount { get; set; }
		public int serviceFailCount { get; set; }
		public int pregnatCount { get; set; }
		public int abortCount { get; set; }
		public int calvingProblemsCount { get; set; }

		/// <summary>
		/// Picks the language by owner_id, not owner_idApp.
		/// </summary>
		string TextBreeedingEfectiveness ()
		{
			using (DataAccess db = new DataAccess ()) {
				string res = db.GetTranslationText (db.getLanguageCurrent (owner_id), "genetic_resources.show.breeding_effectiveness");

				if (res == string.Empty) {
					res = "Breeding efectiveness";
				}
				return res;
			}
		}

		string TextCalvingEfectiveness ()
		{
			using (DataAccess db = new DataAccess ()) {
				string res = db.GetTranslationText (db.getLanguageCurrent (owner_id), "genetic_resources.show.calving_effectiveness");

				if (res == string.Empty) {
					res = "Calving efectiveness";
				}
				return res;
			}
		}
		string TextBreeding ()
		{
			using (DataAccess db = new DataAccess ()) {
				string res = db.GetTranslationText (db.getLanguageCurrent (owner_id), "genetic_resources.show.breedings");

				if (res == string.Empty) {
					// The fallback keeps its trailing period, which ends that part of the label.
					res = "breedings.";
				}
				return res;
			}
		}
		/// <summary>
		/// With 10 breedings, 62.5 and 50 this gives "10 breedings. Breeding efectiveness 62.5%
		/// Calving efectiveness 50%"; the doubles format with the current culture, so the separator
		/// may be a comma.
		/// </summary>
		string CreateLabel ()
		{
			return totalBreedings.ToString () + " " + textBreeding + " " + textBreeedingEfectiveness + " " + breeding_effectiveness.ToString () + "% " + textCalvingEfectiveness + " " + calving_effectiveness.ToString () + "%";
		}
		[ForeignKey (typeof(User))]
		public int owner_idApp { get; set; }

		[ManyToOne]
		public User User { get; set; }

		public string textBreeedingEfectiveness {
			get { return TextBreeedingEfectiveness (); }
		}
		public string textCalvingEfectiveness {
			get { return TextCalvingEfectiveness (); }
		}
		public string textBreeding {
			get { return TextBreeding (); }
		}
		/// <summary>
		/// Rebuilt on every read, repeating all three translation lookups.
		/// </summary>
		public string createLabel {
			get { return CreateLabel (); }
		}

	}
}
