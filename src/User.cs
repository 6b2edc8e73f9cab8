/*
 * Defines the local SQLite record for a signed-in account, using sqlite-net attributes: account
 * and session values, profile flags, settings and an auto-increment local key. Read-only
 * properties pick date and date-time format strings from the language code. One-to-many lists link
 * the user to the records it owns, with SQLite-Net Extensions cascading operations down to them.
 * The nested RootObject is a wrapper with a single user property.
 */
namespace SyreLin
{
    using SQLite.Net.Attributes;
    using SQLiteNetExtensions.Attributes;
    using System.Collections.Generic;

    public class User
    {
        /// <summary>
        /// idApp is the local key that SQLite assigns on insert; child tables such as Weighing
        /// point at it through owner_idApp.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        /// <summary>
        /// id is a plain column, not the key, so the schema does not stop two rows from sharing a
        /// value.
        /// </summary>
        public int id { get; set; }
        public string value { get; set; }
        public string sessionId { get; set; }
        public string api_license { get; set; }
        public int permission_level { get; set; }
        public bool remember_me { get; set; }
        public string pass { get; set; }
        public string name { get; set; }
        public string full_name { get; set; }
        public string email_address { get; set; }
        public string language { get; set; }
        public bool tos { get; set; }
        public bool newbie { get; set; }
        public bool administrator { get; set; }
        public bool cattle_profile { get; set; }
        public bool dairy_profile { get; set; }
        public bool beef_profile { get; set; }
        public bool genetic_profile { get; set; }
        public bool agriculture_profile { get; set; }
        public string apikey { get; set; }
        public string timezone { get; set; }
        public int farm_profile_id { get; set; }
        public string farm_profile { get; set; }
        public string token { get; set; }
        public string device_id { get; set; }
        public int country_id { get; set; }
        public string biography { get; set; }
        public bool rodegserver_profile { get; set; }
        public bool synchronization_function { get; set; }

        public string dateFormat
        {
            get
            {
                return DateFormat();
            }
        }

        /// <summary>
        /// Only the exact code "es_AR" gets the day-first numeric pattern. Any other value,
        /// including null or another Spanish code, gets the month-name pattern, which renders as,
        /// for example, "March 05, 2024".
        /// </summary>
        private string DateFormat()
        {
            if (language == "es_AR")
            {
                return "dd/MM/yyyy";
            }

            return "MMMM dd, yyyy";
        }

        public string dateTimeFormat
        {
            get
            {
                return DateTimeFormat();
            }
        }

        /// <summary>
        /// Uses the same language rule as DateFormat and appends a 24-hour time after " - ", so
        /// "es_AR" gives a result like "05/03/2024 - 14:30:00".
        /// </summary>
        private string DateTimeFormat()
        {
            if (language == "es_AR")
            {
                return "dd/MM/yyyy - HH:mm:ss";
            }

            return "MMMM dd, yyyy - HH:mm:ss";
        }

        /// <summary>
        /// CascadeOperation.All lets the extension's with-children calls carry inserts, reads and
        /// deletes into each list. Each child type needs a foreign key to User for this, as
        /// Weighing.owner_idApp shows.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Herd> ListHerds { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Heat> ListHeats { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Breeding> ListBreedings { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<BreedingLog> ListBreedingLogs { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<AnimalControl> ListAnimalControls { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<AnimalEvent> ListAnimalEvents { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<GeneticResource> ListGeneticResources { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Precipitation> ListPrecipitations { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Note> ListNotes { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Weighing> ListWeighing { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Farm> ListFarms { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Species> ListSpecies { get; set; }

        /// <summary>
        /// A wrapper holding one user, with no other members.
        /// </summary>
        public class RootObject
        {
            public User user { get; set; }
        }
    }
}
