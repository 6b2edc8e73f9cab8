/*
 * Stores one herd's alert values as strings in the local SQLite database, keyed by the
 * auto-increment IdApp, with a wrapper for JSON shaped as {"herd": ...}. HerdDetailShow shows each
 * alert that is neither empty nor "0" next to an icon.
 */
using System;
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class HerdDetail
    {
        [PrimaryKey, AutoIncrement]
        public int IdApp { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Local key of the herd this detail belongs to; Id is a separate plain column.
        /// </summary>
        public int HerdIdApp { get; set; }
        public int Owner_idApp { get; set; }
        /// <summary>
        /// Alert values are strings; HerdDetailShow hides empty ones and "0".
        /// </summary>
        public string Alert_nocontrol { get; set; }
        public string Alert_production { get; set; }
        public string Alert_move { get; set; }
        public string Alert_todry { get; set; }
        public string Alert_medication { get; set; }
        public string Alert_calving { get; set; }
        public string Alert_heat { get; set; }
        public string Alert_upcoming_heat { get; set; }
        public string Alert_weighing_before { get; set; }
        public string Alert_weighing_after { get; set; }
        public string Alert_weight_body_gain { get; set; }
        public string Alert_to_discard { get; set; }
        public DateTime CreatedAtApp { get; set; }
        public DateTime UpdatedAtApp { get; set; }

        public class RootObject
        {
            public HerdDetail herd { get; set; }
        }
    }
}
