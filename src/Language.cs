/*
 * Local SQLite table storing language code strings under an auto-increment key.
 */
using SQLite.Net.Attributes;

namespace SyreLin
{
    public class Language
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string code { get; set; }
    }
}
