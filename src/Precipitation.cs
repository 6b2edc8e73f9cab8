/*
 * Local SQLite model for one precipitation reading, linked to its owning User through owner_idApp.
 * Its type and unit are stored as strings drawn from the nested enums. A private property resolves
 * the type's display text through DataAccess each time it is read.
 */
using System;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class Precipitation
    {

        /// <summary>
        /// idApp is the local auto-increment key; id is a separate plain column, not a key here.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int idApp { get; set; }
        public int id { get; set; }
        public int owner_id { get; set; }
        public double value { get; set; }

        public string precipitations_type { get; set; }
        /// <summary>
        /// Enum names are the allowed precipitations_type strings and also the last part of their
        /// translation keys.
        /// </summary>
        public enum Precipitations_type { rain, snow, ice_pellets, hail, snow_shower, diamond_dust, freeze };

        string precipitationType
        {
            get
            {
                return PrecipitationType();
            }
        }

        /// <summary>
        /// Opens a new DataAccess on every call and looks up the key ending in the stored code,
        /// such as rain, in the owner's language. An empty result falls back to the raw code.
        /// </summary>
        private string PrecipitationType()
        {
            using (var dataAccess = new DataAccess())
            {
                string language = dataAccess.getLanguageCurrent(owner_id);

                string text = dataAccess.GetTranslationText(language, "activerecord.attributes.precipitation/precipitations_types." + precipitations_type);

                if (text == string.Empty)
                {
                    text = precipitations_type;
                }

                return text;
            }
        }

        public string measurement_unit { get; set; }
        public enum Measurement_unit { mm, cm};

        public string comments { get; set; }
        public DateTime dated_at { get; set; }

        public DateTime createdAtApp { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Foreign key for the ManyToOne User below; it is kept apart from owner_id.
        /// </summary>
        [ForeignKey(typeof(User))]
        public int owner_idApp { get; set; }

        [ManyToOne]
        public User User { get; set; }

        public class RootObject
        {
            public Precipitation precipitation { get; set; }
        }
    }
}
