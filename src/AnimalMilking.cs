/*
 * Holds one milking session: start and end times, float conductivity, temperature and volume
 * readings, an eartag string and an integer meter.
 */
using System;

namespace SyreLin
{
    public class AnimalMilking
    {
        public DateTime date_start_at { get; set; }
        public DateTime date_end_at { get; set; }
        public float conductivity { get; set; }
        public float temperature { get; set; }
        public float volume { get; set; }
        public string eartag { get; set; }
        public int meter { get; set; }
    }
}
