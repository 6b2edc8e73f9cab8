/*
 * Maps a local row holding one animal's readings within an animal control, linked to its
 * AnimalControl through the local key animal_control_idApp. Besides the stored readings, it offers
 * display-only properties: an icon name resolved from the herd with fallbacks, and caption strings
 * built from the readings. rp_number and the icon fallback read the basic_ fields set on the
 * object.
 */
using System;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;
using SQLite.Net;

namespace SyreLin
{
    public class ControlDetail
    {
        [PrimaryKey, AutoIncrement]
        public int idApp { get; set; }
        public int id { get; set; }
        public int owner_id { get; set; }
        public int owner_idApp { get; set; }
        public float protein { get; set; }
        public float weight { get; set; }
        public float fat { get; set; }
        public float value_3 { get; set; }
        public float value_2 { get; set; }
        public float value_1 { get; set; }
        public float total_value { get; set; }
        public int herd_id { get; set; }
        public string charging_method { get; set; }
        public float scc { get; set; }
        public int animal_id { get; set; }
        public DateTime createdAtApp { get; set; }
        public DateTime updatedAtApp { get; set; }
        public DateTime updated_at { get; set; }
        public int animal_control_id { get; set; }
        /// <summary>
        /// Foreign key to the local AnimalControl row; animal_control_id above holds the server
        /// key.
        /// </summary>
        [ForeignKey(typeof(AnimalControl))]
        public int animal_control_idApp { get; set; }
        public string animal_icon
        {
            get
            {
                return Animal_icon();
            }
        }
        public string basic_animal_icon { get; set; }
        /// <summary>
        /// Read-only view of basic_rp_number; the value is set through basic_rp_number.
        /// </summary>
        public string rp_number
        {
            get
            {
                return basic_rp_number;
            }
        }
        public string basic_rp_number { get; set; }
        public string labelData1
        {
            get
            {
                return LabelData1();
            }
        }
        public string labelData2
        {
            get
            {
                return LabelData2();
            }
        }
        public string labelData3
        {
            get
            {
                return LabelData3();
            }
        }
        public string labelTotalValue
        {
            get
            {
                return LabelTotalValue();
            }
        }
        [ManyToOne]
        public AnimalControl AnimalControl { get; set; }
        /// <summary>
        /// Takes the herd icon for the server herd_id. If that is empty, it uses basic_animal_icon,
        /// and if that is null too, the fixed black cow image. An empty, non-null basic_animal_icon
        /// is returned as it is.
        /// </summary>
        private string Animal_icon()
        {
            using (DataAccess data = new DataAccess())
            {
                string animalIcon = data.GetHerdIconValbetra(herd_id);
                if (animalIcon == string.Empty)
                {
                    //Check if whether animal in basic info had the icon value already;
                    if (basic_animal_icon == null)
                    {
                        return "animalcowblack.png";
                    }
                    else
                    {
                        return basic_animal_icon;
                    }
                }
                else
                {
                    return animalIcon;
                }
            }

        }
        /// <summary>
        /// Example: value_1 3.5, value_2 4 and value_3 2.1 give "(1): 3.5 - (2): 4 - (3): 2.1";
        /// float.ToString follows the current culture, so the decimal separator may be a comma.
        /// </summary>
        private string LabelData1()
        {
            return "(1): " + value_1.ToString() + " - " +
                    "(2): " + value_2.ToString() + " - " +
                    "(3): " + value_3.ToString();
        }
        /// <summary>
        /// These captions are fixed Spanish text, not looked up in the translation table the way
        /// the labels in Heat and Herd are.
        /// </summary>
        private string LabelData2()
        {
            return "SCC: " + scc.ToString() + " -  " +
                    "Grasa: " + fat.ToString();
        }
        private string LabelData3()
        {
            return "Proteinas: " + protein.ToString() + " - " +
                    "Peso: " + weight.ToString();
        }
        private string LabelTotalValue()
        {
            return "Ordeñe total: " + total_value.ToString();
        }
        /// <summary>
        /// Wrapper holding a single ControlDetail in a property named control_detail.
        /// </summary>
        public class RootObject
        {
            public ControlDetail control_detail { get; set; }
        }
    }
}
