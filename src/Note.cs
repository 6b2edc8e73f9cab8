/*
 * Stores a text note about a farm in the local SQLite database, keyed by the auto-increment idApp
 * and linked to its User through owner_idApp. It carries a wrapper for JSON shaped as {"note":
 * ...}.
 */
using System;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;

namespace SyreLin
{
	public class Note
	{
		[PrimaryKey, AutoIncrement]
		public int idApp { get; set; }
		public int id { get; set; }
		public int owner { get; set; }
		public string owner_email { get; set; }

		/// <summary>
		/// Foreign key to the User's local key; owner is a separate plain column.
		/// </summary>
		[ForeignKey(typeof(User))]
		public int owner_idApp { get; set; }
		public int farm { get; set; }
		public int farm_idApp { get; set; }
		public string farm_name { get; set; }
		public string content { get; set; }
		public DateTime created_at { get; set; }
		public DateTime updated_at { get; set; }
		public DateTime createdAtApp { get; set; }
		public DateTime updatedAtApp { get; set; }

		[ManyToOne]
		public User User { get; set; }

		protected bool isBusy;

		public class RootObject
		{
			public Note note { get; set; }
		}
	}
}
