/*
 * Local SQLite model for a species with a name, code and pregnacy value, optionally linked to a
 * User, plus a wrapper holding one record.
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace SyreLin
{
    public class Species
    {

        /// <summary>
        /// idApp is the auto-increment local key; id and owner_id are plain columns.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public int owner_id { get; set; }

        public string name { get; set; }
        public string code { get; set; }
        public int pregnacy { get; set; }

        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }

        /// <summary>
        /// Nullable, so a species row may exist without a local owner, unlike Precipitation, whose
        /// key is a plain int.
        /// </summary>
        [ForeignKey(typeof(User))]
        public int? owner_idApp { get; set; }

        [ManyToOne]
        public User User { get; set; }

        public class RootObject
        {
            public Species species { get; set; }
        }
    }
}
