/*
 * Declares SQLite-mapped records for a farm and its paddocks, each with a local autoincrement key
 * idApp alongside the id field. Each type also has a RootObject wrapper holding a single instance
 * for JSON. Farm links to its owning User through owner_idApp, while Paddock refers to its farm
 * and owner only through plain integer fields.
 */
using System;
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
	public class Farm
	{
		

		public class RootObject
		{
			public Farm farm { get; set; }

		}
		/// <summary>
		/// Generated locally on insert, independent of id.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int idApp { get; set; }
		public int id { get; set; }
		public float latitude { get; set; }
		public float longitude { get; set; }
		public string email3 { get; set; }
		public string email2 { get; set; }
		public string email1 { get; set; }
		public string address { get; set; }
		public string description { get; set; }
		public float surface { get; set; }
		public string name { get; set; }
		public DateTime updated_at { get; set; }
		public DateTime created_atApp { get; set; }
		public DateTime updated_atApp { get; set; }
		public int country_id { get; set; }
		public int owner_id { get; set; }
		/// <summary>
		/// Nullable so a farm can be stored with no state, while country_id defaults to 0 when
		/// unset.
		/// </summary>
		public int? state_id { get; set; }

		/// <summary>
		/// Points at the local User key; the ManyToOne property below is populated from it by the
		/// SQLite extensions.
		/// </summary>
		[ForeignKey(typeof(User))]
		public int owner_idApp { get; set; }

		[ManyToOne]
		public User User { get; set; }
	}

	public class Paddock
	{
		public class RootObject
		{
			public Paddock paddock { get; set; }

		}
		[PrimaryKey, AutoIncrement]
		public int idApp { get; set; }
		public int id { get; set; }
		/// <summary>
		/// Six lg/lt pairs, all nullable so unset entries are stored as null instead of 0.
		/// </summary>
		public float? lg6 { get; set; }
		public float? lg5 { get; set; }
		public float? lg4 { get; set; }
		public float? lg3 { get; set; }
		public float? lg2 { get; set; }
		public float? lg1 { get; set; }
		public float? latitude { get; set; }
		public int farm_id { get; set; }
		public int? surface { get; set; }
		public int? distance { get; set; }
		public int owner_id { get; set; }
		public string main_pasture { get; set; }
		public float? lt6 { get; set; }
		public float? lt5 { get; set; }
		public float? lt4 { get; set; }
		public float? lt3 { get; set; }
		public float? lt2 { get; set; }
		public float? lt1 { get; set; }
		public string description { get; set; }
		public string name { get; set; }
		public float? longitude { get; set; }
		public string color { get; set; }
		public string crop_rotation { get; set; }
		public DateTime createdAtApp { get; set; }
		public DateTime updatedAtApp { get; set; }

		/// <summary>
		/// Has no Ignore attribute, so it is stored as a column like the other public properties.
		/// </summary>
		public bool draw{ get; set;}
	}
}
