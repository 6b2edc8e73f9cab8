/*
 * Maps a locally stored herd with its settings, its animals and its owning user, and derives
 * display strings from them. Image names are put together from herd_class and herd_icon, and flag
 * icons appear only when their feature is switched on. The animal count prefers the local database
 * and falls back to basicCantAnimals. The count and label properties open a DataAccess on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;
using SQLite.Net;

namespace SyreLin
{
    public class Herd
    {
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public int owner_id { get; set; }
        [ForeignKey(typeof(User))]
        public int owner_idApp { get; set; }
        public double weight_warning_rate { get; set; }
        public int weight_warning_days { get; set; }
        public int move_after { get; set; }
        public string herd_class { get; set; }
        public bool exist_breeding { get; set; }
        public bool weight_management { get; set; }
        public int? farm_id { get; set; }
        public int weight_move_before { get; set; }
        public string herd_icon { get; set; }
        public bool dairy_herd { get; set; }
        public bool active_animals { get; set; }
        public int weight_move_after { get; set; }
        public int? weaning_alert { get; set; }
        public int production_warning { get; set; }
        public int move_before { get; set; }
        public string description { get; set; }
        public bool exist_animal_control { get; set; }
        public string basicCantAnimals { get; set; }
        public DateTime createdAtApp { get; set; }
        public HerdDetail herdDetail;

        /// <summary>
        /// Backing value for updatedAtApp; null until something assigns that property.
        /// </summary>
        private DateTime? UpdatedAtApp;
        /// <summary>
        /// Until set, reads return the server's updated_at. For example, a herd with updated_at
        /// filled in and no local timestamp reports that server time.
        /// </summary>
        public DateTime updatedAtApp
        {
            get
            {
                if (!UpdatedAtApp.HasValue)
                {
                    return updated_at;
                }
                else
                {
                    return UpdatedAtApp.Value;
                }
            }
            set
            {
                UpdatedAtApp = value;
            }
        }


        public DateTime updated_at { get; set; }

        /// <summary>
        /// Filled through Animal.herd_idApp, the foreign key on the animal side; cascade All lets
        /// SQLiteNetExtensions read, insert and delete the animals together with the herd.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Animal> ListAnimals { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public User User { get; set; }

        /// <summary>
        /// Named sets for class and icon colour; the herd_class and herd_icon fields are plain
        /// strings and are not typed to these enums.
        /// </summary>
        public enum Herd_class
        {
            cow,
            zebu,
            buffalo,
            goat,
            sheep,
            llama,
            alpaca,
            vicuna,
            dromedary,
            camel
        };
        public enum Herd_icon
        {
            black,
            blue,
            green,
            grey,
            orange,
            red,
            yellow
        };

        public string icon
        {
            get
            {
                return Icon();
            }
        }
        public string icon50
        {
            get
            {
                return Icon50();
            }
        }
        public string icon100
        {
            get
            {
                return Icon100();
            }
        }
        public string icon_weight
        {
            get
            {
                return Icon_weight();
            }
        }
        public string icon_milk
        {
            get
            {
                return Icon_milk();
            }
        }
        public string cantAnimals
        {
            get
            {
                return CantAnimals();
            }
        }
        public string labelAnimal
        {
            get
            {
                return LabelAnimal();
            }
        }
        /// <summary>
        /// Same scheme as Animal's icon. Example: herd_class "goat" and herd_icon "red" give
        /// "animalgoatred" here, "animalgoatred50.png" from Icon50 and "animalgoatred100.png" from
        /// Icon100; only those two carry the extension.
        /// </summary>
        private string Icon()
        {
            string result = "animal" + herd_class + herd_icon;
            return result;
        }
        private string Icon50()
        {
            string result = "animal" + herd_class + herd_icon + "50.png";
            return result;
        }
        private string Icon100()
        {
            string result = "animal" + herd_class + herd_icon + "100.png";
            return result;
        }
        /// <summary>
        /// Empty unless weight management is on, so the weighing image shows only for such herds.
        /// </summary>
        private string Icon_weight()
        {
            string result = "";
            if (weight_management == true)
            {
                result = "weighing.png";
            }
            return result;
        }
        private string Icon_milk()
        {
            string result = string.Empty;
            if (exist_animal_control == true)
            {
                result = "dairy.png";
            }
            return result;
        }
        /// <summary>
        /// Builds "&lt;count&gt; &lt;label&gt;", for example "12 animals", where the label is the
        /// translated caption from LabelAnimal.
        /// </summary>
        private string CantAnimals()
        {
            string result = string.Empty;
            using (DataAccess _data = new DataAccess())
            {
                // idApp 0 means the herd has no local row, so only basicCantAnimals is used; if
                // that is null, the text starts with a space before the label.
                if (this.idApp == 0)
                {
                    result = basicCantAnimals + " " + labelAnimal;
                }
                else
                {
                    // A local count of 0 is read as having no local data, so basicCantAnimals is
                    // parsed instead, and Int32.Parse throws if it is not a whole number. Example:
                    // local count 0 and basicCantAnimals "12" give "12 animals".
                    int countAnimals = _data.HerdIndex_CantAnimals(this.idApp);
                    if (countAnimals == 0)
                    {
                        if (basicCantAnimals == null)
                        {
                            countAnimals = 0;
                        }
                        else
                        {
                            countAnimals = Int32.Parse(basicCantAnimals);
                        }

                    }
                    // labelAnimal opens its own DataAccess while _data is still open.
                    result = countAnimals.ToString() + " " + labelAnimal;

                }

            }
            return result;
        }
        /// <summary>
        /// Caption in the language found for the server owner_id, or the English "animals" when no
        /// translation exists.
        /// </summary>
        private string LabelAnimal()
        {
            using (DataAccess _data = new DataAccess())
            {
                string text = _data.GetTranslationText(_data.getLanguageCurrent(owner_id), "animals.menu_item");
                if (text == string.Empty)
                {
                    text = "animals";
                }
                return text;
            }
        }
        /// <summary>
        /// Wrapper holding a single Herd in a property named herd.
        /// </summary>
        public class RootObject
        {
            public Herd herd { get; set; }
        }
    }
}
