/*
 * Stores one change in an animal's breeding state as a SQLite row: previous_state, current_state
 * and dated_at, keyed locally by idApp. It points to its breeding by both breeding_id and
 * breeding_idApp, and to its owner by both owner_id and owner_idApp.
 */
using System;
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class BreedingLog
    {
        /// <summary>
        /// tabla breeding_logs en App
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int idApp { get; set; }
        /// <summary>
        /// tabla breeding_logs en Web
        /// </summary>
        public int id { get; set; }
        public string previous_state { get; set; }
        public int animal_id { get; set; }
        public int owner_id{ get; set; }
        public string current_state { get; set; }
        public int breeding_id { get; set; }
        public int breeding_idApp { get; set; }
        public DateTime dated_at { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }
        public DateTime updated_at { get; set; }

        /// <summary>
        /// The User navigation is resolved through owner_idApp, not owner_id.
        /// </summary>
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(User))]
        public int owner_idApp { get; set; }
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public User User { get; set; }
        public BreedingLog()
        {
        }
        public class RootObject
        {
            public BreedingLog breeding_log { get; set; }
        }
    }
}
