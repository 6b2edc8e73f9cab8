/*
 * Plain record for a country stored locally through SQLite attributes, plus a nested wrapper.
 */
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using System;
using Plugin.Connectivity;

namespace SyreLin
{
    public class Country
    {

        /// <summary>
        /// idApp is the local auto-numbered key; id is a separate value with no key attribute.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int idApp { get; set; }
        public int id { get; set; }
        public string currency_code { get; set; }
        public string timezone { get; set; }
        public string name { get; set; }
        public string currency_name { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime createdAtApp { get; set; }


        /// <summary>
        /// Wrapper holding one Country in its country property.
        /// </summary>
        public class RootObject
        {
            public Country country { get; set; }

        }

    }
}
