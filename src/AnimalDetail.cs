/*
 * Defines a SQLite.Net-mapped record of per-animal detail values, almost all held as strings. It
 * has an auto-incrementing local key, two DateTime stamps, and a nested wrapper type that holds
 * one record in a property named animal.
 */
using System;
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class AnimalDetail
    {
        /// <summary>
        /// SQLite.Net assigns idApp on insert because of AutoIncrement; id has no attributes and is
        /// stored as an ordinary column alongside it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public int animalIdApp { get; set; }
        public int owner_id { get; set; }
        public int owner_idApp { get; set; }
        /// <summary>
        /// Every field from here through probable_next_heat_at is a string, so day counts, weights
        /// and dates are kept as text; this class does no parsing or validation.
        /// </summary>
        public string rp_number { get; set; }
        public string detail_animal_icon { get; set; }
        public string detail_diffprod_icon { get; set; }
        public string detail_days_in_milk { get; set; }
        public string detail_last_weight { get; set; }
        public string detail_medal_icon { get; set; }
        public string detail_value1 { get; set; }
        public string detail_value2 { get; set; }
        public string detail_value3 { get; set; }
        public string detail_value4 { get; set; }
        public string detail_nocontrol_icon { get; set; }
        public string detail_heat_detected_icon { get; set; }
        public string detail_heat_icon { get; set; }
        public string detail_heat_icon_text { get; set; }
        public string detail_todry_icon { get; set; }
        public string detail_biotics_icon { get; set; }
        public string detail_warning_icon { get; set; }
        public string detail_move_icon { get; set; }
        public string detail_weighing_icon_before { get; set; }
        public string detail_weighing_icon_after { get; set; }
        public string detail_body_weight_gain_icon { get; set; }
        public string detail_weaning_icon { get; set; }
        public string probable_heat_status { get; set; }
        public string probable_next_heat_at { get; set; }
        /// <summary>
        /// Nothing here sets these, so they hold DateTime.MinValue until assigned.
        /// </summary>
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }

        /// <summary>
        /// Wrapper carrying a single AnimalDetail under the name animal; it has no attributes of
        /// its own.
        /// </summary>
        public class RootObject
        {
            public AnimalDetail animal { get; set; }
        }
    }
}
