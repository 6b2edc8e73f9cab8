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

		public int totalBreedings { get; set; }
		public double calving_effectiveness { get; set; }
		public double breeding_effectiveness { get; set; }
		public int serviceCount { get; set; }
		public int calvingCount { get; set; }
		public int serviceFailCount { get; set; }
		public int pregnatCount { get; set; }
		public int abortCount { get; set; }
		public int calvingProblemsCount { get; set; }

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
					res = "breedings.";
				}
				return res;
			}
		}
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
		public string createLabel {
			get { return CreateLabel (); }
		}

	}

	public class AnimalControl
	{
		public class RootObject
		{
			public AnimalControl animal_control { get; set; }
		}
		[PrimaryKey, AutoIncrement]
		public int idApp { get; set; }
		public int id { get; set; }
		public string name { get; set; }
		public int automatic_imports { get; set; }
		public string in_charge { get; set; }
		public string comments { get; set; }
		public string unit { get; set; }
		public DateTime date { get; set; }
		public bool herd_correction { get; set; }
		public DateTime createdAtApp { get; set; }
		public DateTime updatedAtApp { get; set; }
		public DateTime updated_at { get; set; }
		public int owner_id { get; set; }

		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<ControlDetail> ListControlDetails { get; set; }


		[ForeignKey (typeof(User))]
		public int owner_idApp { get; set; }

		[ManyToOne]
		public User User { get; set; }

		public int basic_animals { get; set; }

		public double basic_average { get; set; }

		public double basic_lts { get; set; }

		public int cantAnimals {
			get { return CantAnimals (); }
		}
		public double sumLts {
			get { return SumLts (); }
		}
		public double avgLts {
			get { return AvgLts (); }
		}
		public string labelAverage {
			get { return LabelAverage (); }
		}
		public string labelAnimals {
			get { return LabelAnimals (); }
		}

		public string labelUnit {
			get { return LabelUnit (); }
		}

		int CantAnimals ()
		{
			using (DataAccess db = new DataAccess ()) {
				return db.GetCantAnimalsAnimalControl (idApp, id);
			}
		}

		double SumLts ()
		{
			using (DataAccess db = new DataAccess ()) {
				return Math.Round (db.GetSumLtsAnimalControl (idApp, id), 2);
			}
		}

		double AvgLts ()
		{
			using (DataAccess db = new DataAccess ()) {
				return Math.Round (db.GetAvgLtsAnimalControl (idApp, id), 2);
			}
		}

		string LabelAverage ()
		{
			using (DataAccess db = new DataAccess ()) {
				var res = db.GetTranslationText (db.getLanguageCurrent (owner_id), "animal_controls.collection.heading.average");

				if (res == string.Empty) {
					res = "average";
				}
				return res;
			}
		}
		string LabelAnimals ()
		{
			using (DataAccess db = new DataAccess ()) {
				var res = db.GetTranslationText (db.getLanguageCurrent (owner_id), "animal_controls.collection.heading.animals");

				if (res == string.Empty) {
					res = "animals";
				}
				return res;
			}
		}

		string LabelUnit ()
		{
			using (DataAccess db = new DataAccess ()) {

				var res = unit;
				if (res == string.Empty || res == null) {
					res = "lts.";
				}
				return res;
			}
		}

	}
}
