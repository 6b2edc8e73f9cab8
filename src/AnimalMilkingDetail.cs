/*
 * Holds one timestamped sample of float readings, including flow, with no key or persistence
 * attributes.
 */
using System;

namespace SyreLin
{
    public class AnimalMilkingDetail
    {
        public DateTime time_at { get; set; }
        public float conductiviry { get; set; }
        public float temperature { get; set; }
        public float volume { get; set; }
        public float flow { get; set; }
    }
}
