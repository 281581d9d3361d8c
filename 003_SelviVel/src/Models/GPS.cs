/*
 * Holds a GPS reading with nullable position, altitude, PDOP and timestamp. IsFixValid is a plain
 * bool that stays false unless set.
 */
using System;

namespace SelviVel.Models
{
    public class GPS
    {
        public string State { get; set; }

        public DateTime? Timestamp { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? PDOP { get; set; }

        public bool IsFixValid { get; set; }
    }
}
