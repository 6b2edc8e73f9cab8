/*
 * Stores one weight reading for an animal in SQLite and links it to its owning User through the
 * owner_idApp foreign key. Computed properties create a new DataAccess object on every read.
 * icon_animal_app looks up the animal by rp_number and owner_idApp. The four label properties
 * fetch translated captions for the owner's current language and fall back to fixed English text.
 * Binding these properties in a list therefore runs one lookup per row for each property read.
 */
namespace SyreLin
{
    using Newtonsoft.Json;
    using SQLite.Net.Attributes;
    using SQLiteNetExtensions.Attributes;
    using System;

    public class Weighing
    {
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public int owner_id { get; set; }
        public string comments { get; set; }
        public string hour { get; set; }
        public double weight { get; set; }
        public int herd_id { get; set; }
        public int animal_id { get; set; }
        public string charging_method { get; set; }
        public DateTime dated_at { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }
        public DateTime updated_at { get; set; }
        public string icon_animal { get; set; }
        public string rp_number { get; set; }
        /// <summary>
        /// Any exception returns an empty string instead of an icon. This covers a failed lookup
        /// and also a null animal, because reading animal_icon from null throws.
        /// </summary>
        public string icon_animal_app
        {
            get
            {
                using (DataAccess db = new DataAccess())
                {
                    try
                    {
                        return db.GetAnimalByRpNumber(rp_number, this.owner_idApp).animal_icon;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
        }

        public string labelDatedAt
        {
            get
            {
                return LabelDatedAt();
            }
        }

        public string labelHour
        {
            get
            {
                return LabelHour();
            }
        }

        public string labelWeight
        {
            get
            {
                return LabelWeight();
            }
        }

        public string labelWeightGain
        {
            get
            {
                return LabelWeightGain();
            }
        }

        /// <summary>
        /// The language is resolved from owner_id, not from the local owner_idApp that
        /// icon_animal_app uses.
        /// </summary>
        private string LabelDatedAt()
        {
            using (DataAccess db = new DataAccess())
            {
                string label = db.GetTranslationText(db.getLanguageCurrent(this.owner_id), "weighings.dated_at");
                
                // The English fallback applies only when the result equals string.Empty. A null
                // translation is returned unchanged.
                if (label == string.Empty)
                {
                    label = "Date";
                }

                return label;
            }
        }

        private string LabelHour()
        {
            using (DataAccess db = new DataAccess())
            {
                string label = db.GetTranslationText(db.getLanguageCurrent(this.owner_id), "weighings.hour");
                
                if (label == string.Empty)
                {
                    label = "Hour of weighing";
                }
                
                return label;
            }
        }

        private string LabelWeight()
        {
            using (DataAccess db = new DataAccess())
            {
                string label = db.GetTranslationText(db.getLanguageCurrent(this.owner_id), "weighings.weight");
                
                if (label == string.Empty)
                {
                    label = "weight";
                }

                return label;
            }
        }

        /// <summary>
        /// Reads the "weighings.body_weight_gain" key, with "Daily gain" as the fallback text.
        /// </summary>
        private string LabelWeightGain()
        {
            using (DataAccess db = new DataAccess())
            {
                string label = db.GetTranslationText(db.getLanguageCurrent(this.owner_id), "weighings.body_weight_gain");
                
                if (label == string.Empty)
                {
                    label = "Daily gain";
                }
                
                return label;
            }
        }

        /// <summary>
        /// Holds the User.idApp value of the owner. User.ListWeighing depends on this column to
        /// find and cascade its weighings.
        /// </summary>
        [ForeignKey(typeof(User))]
        public int owner_idApp { get; set; }

        /// <summary>
        /// Filled only by the extension's with-children reads; after a plain query it stays null.
        /// </summary>
        [ManyToOne]
        public User User { get; set; }

        /// <summary>
        /// A wrapper holding a single weighing.
        /// </summary>
        public class RootObject
        {
            public Weighing weighing { get; set; }
        }
    }
}
