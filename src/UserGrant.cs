/*
 * Local SQLite row for a feature permission that links an owner to a recipient with read, write
 * and delete flags; RootObject wraps it under the "user_grant" JSON key.
 */
using System;
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class UserGrant
    {
        /// <summary>
        /// idApp is the local auto-incremented key, kept apart from id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public string feature { get; set; }
        public int owner_id { get; set; }
        public bool delete_permission { get; set; }
        public bool read_permission { get; set; }
        public string recipient_email { get; set; }
        public bool write_permission { get; set; }
        public int? recipient_id { get; set; }
        public string owner_email { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }
        public DateTime updated_at { get; set; }
      

        public class RootObject
        {
            public UserGrant user_grant { get; set; }
        }
    }

   
}
