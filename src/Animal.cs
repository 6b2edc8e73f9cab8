/*
 * Maps a locally stored animal row and answers questions about it by querying the database when
 * asked. The computed properties other than to_discard_icon, and the history and breeding methods,
 * each open their own DataAccess, run one lookup and dispose it, so reading several of them opens
 * several separate database sessions. Lookups are keyed in three ways: by the local herd key
 * herd_idApp, by the server ids id and owner_id, or by the rp_number and owner_idApp pair. The
 * breeding helpers build on each other: pending_service_warning checks exist_breeding, then calls
 * current_breeding_status and Lactancy, and each of those checks the herd's breeding flag again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;
using SQLite.Net;

namespace SyreLin
{
    public class Animal
    {
        /// <summary>
        /// Local key assigned by SQLite on insert, kept apart from the server id below; the queries
        /// in this class use both kinds of key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public int owner_id { get; set; }
        public int owner_idApp { get; set; }
        public string rp_number { get; set; }
        public string long_name { get; set; }
        public string species_type { get; set; }
        public string breed { get; set; }
        public bool? male { get; set; }
        public string category { get; set; }
        public DateTime? birth_date { get; set; }
        public Int32? birth_weight { get; set; }
        public string rp_dam { get; set; }
        public string rp_sire { get; set; }
        public string sire_name { get; set; }
        public string dam_name { get; set; }
        public float? bcs_index { get; set; }
        public float? life_production { get; set; }
        public string comments { get; set; }
        public string rfid_tag { get; set; }
        public string death_date { get; set; }
        public string terminate_reason { get; set; }
        public bool? to_discard { get; set; }

        /// <summary>
        /// Links the animal to its Herd row by the herd's local key, while herd_id keeps the server
        /// key; the herd name, icon and breeding-flag lookups here all use herd_idApp.
        /// </summary>
        [ForeignKey(typeof(Herd))]
        public int herd_idApp { get; set; }
        public int herd_id { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }
        public DateTime updated_at { get; set; }
        //Cantidad de días de lactancia hasta la fecha del parámetro
        public int days { get; set; }
        /// <summary>
        /// Runs Lactancy on every read, so the value is a live database query, unlike the days
        /// property above.
        /// </summary>
        public int lactancy
        {
            get
            {
                return Lactancy();
            }
        }
        public string last_heat { get; set; }
        public AnimalDetail animalDetail;
        /// <summary>
        /// herdName and herd_name both go through HerdName and return the same query result.
        /// </summary>
        public string herdName
        {
            get
            {
                return HerdName();
            }
        }
        public string to_discard_icon
        {
            get
            {
                return To_discard_icon();
            }
        }
        public double lastProduction
        {
            get
            {
                return LastProduction();
            }
        }
        public string animal_icon
        {
            get
            {
                return Animal_icon();
            }
        }
        public string herd_name
        {
            get
            {
                return HerdName();
            }
        }

        private string HerdName()
        {
            using (DataAccess data = new DataAccess())
            {
                return data.GetHerdName(herd_idApp);
            }
        }
        /// <summary>
        /// With CascadeOperation.All, SQLiteNetExtensions cascading reads, inserts and deletes also
        /// act on the related Herd through herd_idApp.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public Herd Herd { get; set; }
        /// <summary>
        /// Weighings are matched by rp_number and owner_idApp rather than by a key; when the query
        /// yields no elements, a fresh empty list is returned in its place.
        /// </summary>
        public List<Weighing> Weighing_history()
        {
            using (DataAccess data = new DataAccess())
            {
                List<Weighing> model = data.GetWeighingsAnimal(rp_number, owner_idApp);
                if (model.Count == 0)
                {
                    model = new List<Weighing>();
                }
                return model;
            }
        }
        /// <summary>
        /// Same lookup-by-rp_number pattern as Weighing_history, for animal events.
        /// </summary>
        public List<AnimalEvent> Events_history()
        {
            using (DataAccess data = new DataAccess())
            {
                List<AnimalEvent> model = data.GetAnimalEventsAnimal(rp_number, owner_idApp);
                if (model.Count == 0)
                {
                    model = new List<AnimalEvent>();
                }
                return model;
            }
        }
        /// <summary>
        /// Same pattern again, for heats.
        /// </summary>
        public List<Heat> Heat_history()
        {
            using (DataAccess data = new DataAccess())
            {
                List<Heat> model = data.GetHeatsAnimal(rp_number, owner_idApp);
                if (model.Count == 0)
                {
                    model = new List<Heat>();
                }
                return model;

            }
        }
        //Retorna si tiene reproducción activa
        public bool exist_breeding()
        {
            using (DataAccess data = new DataAccess())
            {
                // The flag belongs to the herd reached through herd_idApp, not to the animal
                // itself.
                return data.GetHerdExistBreeding(herd_idApp);
            }
        }
        //Retorna el último estado reproductivo
        public string current_breeding_status()
        {
            List<BreedingLog> breedingLogsToRead = new List<BreedingLog>();
            try
            {

                // The cutoff passed to getAnimalBreedingLogs is tomorrow, one day later than the
                // today used by Lactancy.
                var nextDate = DateTime.Today.AddDays(1);
                string current_state = null;

                // male == false skips both males and animals whose sex is null, so both get null
                // back; Lactancy instead tests male != true and does include animals with a null
                // sex.
                if ((male == false) && exist_breeding())
                {
                    //Si es una hembra y tiene reproducción activa busca todos los eventos reproductivos.
                    using (DataAccess _data = new DataAccess())
                    {
                        // Queried by the server ids owner_id and id, not by the local keys that
                        // the history methods use.
                        breedingLogsToRead = _data.getAnimalBreedingLogs(owner_id, id, nextDate, "end_of_lactancy");
                        if ((breedingLogsToRead != null) && (breedingLogsToRead.Count > 0))
                        {
                            //La lista de eventos está ordenada por fecha. El último elemento tiene el estado actual.
                            current_state = breedingLogsToRead.Last().current_state;
                        }
                    }
                }

                return current_state;
            }

            catch (Exception ex)
            {
                string error = ex.Message;
                // throw; rethrows with the original stack trace, so callers see the same
                // exception.
                throw;
            }
        }
        //Retorna si hay alerta por falta de servicio
        public bool pending_service_warning(int warning_days, int warning_limit)
        {
            try
            {
                bool result = false;
                string current_state;
                int days;

                //always warningLimit greater than warningDays
                if (warning_limit == 0)
                {
                    // A limit of 0 means no practical upper bound: it becomes 1000 days.
                    warning_limit = 1000;
                }
                //Si es una hembra y tiene reproducción activa busca estado reproductivo
                //El estado actual tiene que ser distinto al de servicio.
                if ((male == false) && exist_breeding())
                {
                    //Tiene reproducción activa busca estado reproductivo actual
                    current_state = current_breeding_status();
                    //Busca días de lactancia
                    days = Lactancy();
                    // The window includes warning_days and excludes warning_limit, and a null
                    // state from current_breeding_status counts as neither pregnant nor service.
                    // Example: warning_days 60, warning_limit 0 (so 1000), Lactancy 75 and state
                    // "open" give true; the same values with state "service" give false.
                    if ((days >= warning_days) && (days < warning_limit))
                    {
                        //Está dentro del rango de alerta
                        if ((current_state != "pregnant") && (current_state != "service"))
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                // Any exception, including one rethrown by current_breeding_status, turns into
                // false rather than propagating.
                return false;
            }
        }
        /// <summary>
        /// Counts the days from the calving date of the breeding that DataAccess.Lactancy returns
        /// for today and this animal's server id. The result is 0 for males, for herds without
        /// breeding, or when no breeding comes back. Since today is midnight and .Days truncates, a
        /// calving at noon five days ago gives 4.
        /// </summary>
        public int Lactancy()
        {
            int result = 0;
            var nextDate = DateTime.Today;
            if ((male != true) && exist_breeding())
            {
                using (DataAccess _data = new DataAccess())
                {
                    Breeding breeding = _data.Lactancy(nextDate, id);
                    if (breeding == null)
                    {
                        return 0;
                    }
                    DateTime calving_at = breeding.calving_at;
                    result = (nextDate - calving_at).Days;
                }
            }
            return result;
        }
        public string text_lactancy
        {
            // Uses Global.globalCurrentUser's language, so that user must already be set; an empty
            // translation falls back to the English text.
            get
            {
                string result = string.Empty;
                using (DataAccess _data = new DataAccess())
                {
                    result = _data.GetTranslationText(Global.globalCurrentUser.language, "breedings.messages.days_in_milk");
                }
                if (result == string.Empty)
                {
                    result = "days in milk";
                }
                return result;
            }
        }
        public string text_add_service
        {
            // Same lookup-and-fallback pattern as text_lactancy, with its own translation key.
            get
            {
                string result = string.Empty;
                using (DataAccess _data = new DataAccess())
                {
                    result = _data.GetTranslationText(Global.globalCurrentUser.language, "breedings.actins.new");
                }
                if (result == string.Empty)
                {
                    result = "Add a new Insemination Service record";
                }
                return result;
            }
        }
        /// <summary>
        /// When no heat is found, a new Heat with default values (idApp 0) is returned instead of
        /// null.
        /// </summary>
        public Heat Last_heat()
        {
            using (DataAccess data = new DataAccess())
            {
                Heat model = data.GetLastHeat(rp_number, owner_idApp);
                if (model == null)
                {
                    model = new Heat();
                }
                return model;
            }
        }
        /// <summary>
        /// Joins "animal", species_type and the herd's icon text; for example, species "cow" with
        /// herd icon "black" gives "animalcowblack". On any exception, the exception's message is
        /// returned in place of the name.
        /// </summary>
        private string Animal_icon()
        {
            using (DataAccess data = new DataAccess())
            {
                try
                {
                    var result = string.Empty;
                    string chill = data.GetHerdIcon(herd_idApp);

                    return "animal" + species_type + chill;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }

            }
        }
        /// <summary>
        /// Wrapper holding a single Animal in a property named animal.
        /// </summary>
        public class RootObject
        {
            public Animal animal { get; set; }
        }
        /// <summary>
        /// Passes the given user key straight to DataAccess.CantAnimalsFarm; nothing on this animal
        /// is used.
        /// </summary>
        public int Cant_animals_farm(int currentUserIdApp)
        {
            using (DataAccess data = new DataAccess())
            {
                return data.CantAnimalsFarm(currentUserIdApp);
            }
        }
        /// <summary>
        /// Only to_discard true yields the image name; false and null both yield an empty string.
        /// </summary>
        private string To_discard_icon()
        {
            var result = "";
            if (to_discard == true)
            {
                result = "to_discard.png";
            }
            return result;
        }
        /// <summary>
        /// Hands the whole animal to the query, so it can use any of its fields.
        /// </summary>
        private double LastProduction()
        {
            using (DataAccess data = new DataAccess())
            {
                return data.AnimalLastProduction(this);
            }
        }
    }


}
