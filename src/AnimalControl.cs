/*
 * Stores a control record in the local SQLite database, linked to its owning User and to its
 * ControlDetail rows. Its computed properties hit the database on every read: each one opens a new
 * DataAccess, queries by idApp and id, and closes it again. The count, sum and average come from
 * DataAccess queries. The labels fall back to English text when no translation or unit is set.
 */
using System;
using System.Collections.Generic;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace SyreLin
{
	public class AnimalControl
	{
		/// <summary>
		/// Wrapper for JSON shaped as {"animal_control": {...}}.
		/// </summary>
		public class RootObject
		{
			public AnimalControl animal_control { get; set; }
		}
		/// <summary>
		/// idApp is the local auto-increment key; id is a separate plain column, and both are
		/// passed to the DataAccess queries below.
		/// </summary>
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

		/// <summary>
		/// With CascadeOperation.All, SQLiteNetExtensions carries inserts, reads and deletes of
		/// this record on to its details.
		/// </summary>
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<ControlDetail> ListControlDetails { get; set; }


		[ForeignKey (typeof(User))]
		public int owner_idApp { get; set; }

		[ManyToOne]
		public User User { get; set; }

		public int basic_animals { get; set; }

		public double basic_average { get; set; }

		public double basic_lts { get; set; }

		/// <summary>
		/// Every get, including each data-binding refresh, opens a database connection.
		/// </summary>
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
				// Math.Round with two digits rounds half to even by default; for example, 12.3456
				// becomes 12.35.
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

				// Only an empty result falls back to the English word; the translation key stays
				// fixed whatever the language.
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
				// A null or empty unit shows as "lts.".
				if (res == string.Empty || res == null) {
					res = "lts.";
				}
				return res;
			}
		}

	}
}
