/*
 * Local SQLite table holding farm profile text under an auto-increment key.
 */
namespace SyreLin
{
    public class FarmProfile
    {

        [SQLite.Net.Attributes.AutoIncrement, SQLite.Net.Attributes.PrimaryKey]
        public int id { get; set; }

        public string farm_profile { get; set; }
    }
}
