/*
 * Local SQLite model for one pedometer reading of an owner, with step counts, lying, walking and
 * standing times and a battery level, plus a wrapper that holds one record.
 */
using System;

namespace SyreLin
{
    public class Pedometry
    {
        /// <summary>
        /// idApp is the auto-increment local key; id and owner_id are plain columns beside it.
        /// </summary>
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public int owner_id { get; set; }
        public DateTime dated_at { get; set; }
        public string hour { get; set; }
        public int steps_number { get; set; }
        public int lying_time { get; set; }
        public int walking_time { get; set; }
        public int standing_time { get; set; }
        public int battery { get; set; }
        public int real_steps { get; set; }

        /// <summary>
        /// Holds one record under a property named pedometry.
        /// </summary>
        public class RootObject
        {
            public Pedometry pedometry { get; set; }
        }
    }
}
