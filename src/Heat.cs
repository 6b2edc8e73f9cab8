/*
 * Maps a locally stored heat detection, keyed locally by idApp and tied to its owner User through
 * owner_idApp. The animal is identified both by server and local ids and by rp_number. The two
 * label properties fetch translated captions on every read, in the language found for the server
 * owner_id, and fall back to English.
 */
using System;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;
using SQLite.Net;

namespace SyreLin
{
    public class Heat
    {
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public string comments { get; set; }
        public string detected_method { get; set; }
        public int owner_id { get; set; }

        /// <summary>
        /// Foreign key to the owner's local User row, which the User property below resolves;
        /// owner_id keeps the server key.
        /// </summary>
        [ForeignKey(typeof(User))]
        public int owner_idApp { get; set; }
        public int animal_id { get; set; } 
        public int animal_idApp { get; set; }
        public DateTime detected_at { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }
        public DateTime updated_at { get; set; }
        public string animal_icon { get; set; }
        public string rp_number { get; set; }
        [ManyToOne]
        public User User { get; set; }
        public string labelDate
        {
            get
            {
                return LabelDate();
            }
        }
        public string labelComments
        {
            get
            {
                return LabelComments();
            }
        }
        /// <summary>
        /// The language comes from getLanguageCurrent with the server owner_id, not from the global
        /// current user; an empty translation falls back to the English caption.
        /// </summary>
        private string LabelDate()
        {
            using (DataAccess data = new DataAccess())
            {
                string text = data.GetTranslationText(data.getLanguageCurrent(owner_id), "heats.detected_at");
                if (text == string.Empty)
                {
                    text = "Date of detection";
                }
                return text;
            }
        }
        /// <summary>
        /// Same lookup and fallback as LabelDate, for the comments caption.
        /// </summary>
        private string LabelComments()
        {
            using (DataAccess data = new DataAccess())
            {
                string text = data.GetTranslationText(data.getLanguageCurrent(owner_id), "heats.comments");
                if (text == string.Empty)
                {
                    text = "Comments";
                }
                return text;
            }
        }

        /// <summary>
        /// Wrapper holding a single Heat in a property named heat.
        /// </summary>
        public class RootObject
        {
            public Heat heat { get; set; }
        }
    }
}
