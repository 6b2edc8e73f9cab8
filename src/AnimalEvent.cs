/*
 * Holds one animal health event as a SQLite row, with a local auto-increment key next to a
 * separate id and an owner link through owner_idApp. Three read-only properties give display text:
 * each getter opens its own DataAccess, finds the language for owner_id, looks up a translation
 * key and falls back to fixed English text, or to the raw event_type, when the lookup returns an
 * empty string.
 */
using System;
using SQLite.Net.Attributes;
using Plugin.Connectivity;

namespace SyreLin
{
    public class AnimalEvent
    {
        /// <summary>
        /// idApp is generated locally on insert, while id is kept apart and is not set by anything
        /// in this class.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int idApp { get; set; }
        public int id { get; set; }
        public int? days { get; set; }
        public string comments { get; set; }
        public string treatment { get; set; }
        public int owner_id { get; set; }
        public enum Event_type
        {
            medication, vaccination, accident, other
        }
        /// <summary>
        /// The type is held as a plain string rather than as Event_type, and EventType() builds a
        /// translation key from that string.
        /// </summary>
        public string event_type { get; set; }
        public int animal_id { get; set; }
        public string event_name { get; set; }
        public string in_charge { get; set; }
        public DateTime end_date { get; set; }
        public DateTime date { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }
        public DateTime updated_at { get; set; }
        public string rp_number { get; set; }

        public string labelButtonAnimalEventsText
        {
            get
            {
                return LabelButtonAnimalEventsText();
            }
        }

        public string eventType
        {
            get
            {
                return EventType();
            }
        }

        public string labelNew
        {
            get
            {
                return LabelNew();
            }
        }

        private string LabelButtonAnimalEventsText()
        {
            // A new DataAccess is opened and disposed on every property read, so each read of a
            // label repeats both lookups.
            using (DataAccess dataAccess = new DataAccess())
            {
                string lang = dataAccess.getLanguageCurrent(owner_id);
                string lbl = dataAccess.GetTranslationText(lang, "breedings.index.details");
                if (lbl == String.Empty)
                    lbl = "view details";
                return lbl;
            }
        }

        private string EventType()
        {
            using (DataAccess dataAccess = new DataAccess())
            {
                string lang = dataAccess.getLanguageCurrent(owner_id);
                // With event_type "vaccination" the key ends in "event_types.vaccination", and
                // when no translation exists the label falls back to "vaccination"; a null
                // event_type gives a key ending in "event_types." and a null fallback.
                string lbl = dataAccess.GetTranslationText(lang, "activerecord.attributes.animal_event/event_types." + event_type);
                if (lbl == String.Empty)
                    lbl = event_type;
                return lbl;
            }
        }

        private string LabelNew()
        {
            using (DataAccess dataAccess = new DataAccess())
            {
                string lang = dataAccess.getLanguageCurrent(owner_id);
                string lbl = dataAccess.GetTranslationText(lang, "animal_events.actions.create");
                if (lbl == String.Empty)
                    lbl = "Create Health Event";
                return lbl;
            }
        }

        /// <summary>
        /// SQLiteNetExtensions resolves User through owner_idApp, the owner's local key, not
        /// through owner_id.
        /// </summary>
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(User))]
        public int owner_idApp { get; set; }
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public User User { get; set; }
        public AnimalEvent()
        {
        }

        /// <summary>
        /// Wraps a single event under the member name animal_event.
        /// </summary>
        public class RootObject
        {
            public AnimalEvent animal_event { get; set; }
        }


    }
}
