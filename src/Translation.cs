/*
 * Local SQLite model for one translatable entry. Each locale column holds that locale's wording
 * and is named by a language and region code such as en_US or pt_BR. The entry also carries a
 * hash_code column, a result string and timestamps kept on the device. RootObject wraps one row
 * under a property named translation.
 */
using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class Translation
    {

        /// <summary>
        /// idApp is the local auto-increment key; id is a separate plain column.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int idApp { get; set; }
        public int id { get; set; }

        /// <summary>
        /// Stored as a plain string column beside the locale texts.
        /// </summary>
        public string hash_code { get; set; }

        /// <summary>
        /// Each locale is its own property and column, so supporting another locale means adding a
        /// property in the same language_region naming pattern.
        /// </summary>
        public string es_CO { get; set; }

        public string en_US { get; set; }

        public string es_AR { get; set; }

        public string pt_BR { get; set; }

        public string ar_AA { get; set; }

        public string fr_FR { get; set; }

        public string ru_RU { get; set; }

        public string zh_CN { get; set; }

        public string it_IT { get; set; }

        public string hi_HI { get; set; }

        public string de_DE { get; set; }

        public string tr_TR { get; set; }

        public string bg_BG { get; set; }

        public string ro_RO { get; set; }

        public string uk_UK { get; set; }

        public string id_ID { get; set; }

        public string el_EL { get; set; }

        public string fa_FA { get; set; }

        public string af_AF { get; set; }

        public string nl_NL { get; set; }

        public string he_HE { get; set; }

        public string ms_MY { get; set; }

        public string ur_UR { get; set; }

        public string nb_NB { get; set; }

        public string sw_SW { get; set; }

        public string ml_IN { get; set; }

        public string ta_IN { get; set; }

        public string te_IN { get; set; }

        public string kn_IN { get; set; }

        public string mr_IN { get; set; }

        public string ps_PS { get; set; }

        public string hu_HU { get; set; }

        public string gu_IN { get; set; }

        public string pa_IN { get; set; }

        public string bn_BN { get; set; }

        public string ne_NE { get; set; }

        public string as_IN { get; set; }

        public string or_IN { get; set; }

        public string mn_MN { get; set; }

        /// <summary>
        /// A string column not tied to any locale.
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// Timestamps are set on the device, separate from any server-side values.
        /// </summary>
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }

        public class RootObject
        {
            public Translation translation { get; set; }
        }
    }
}
