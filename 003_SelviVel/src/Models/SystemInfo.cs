/*
 * Identifies the device and its state: name, model, type, serial number, system state, clock and
 * uptime. The radar center height is a string, not a number.
 */
using System;

namespace SelviVel.Models
{
    public class SystemInfo
    {
        public string DeviceName { get; set; }

        public string Model { get; set; }

        public string Type { get; set; }

        public string SerialNumber { get; set; }

        public Dictionaries.SystemState? SystemState { get; set; }

        public DateTime SystemTime { get; set; }

        public double Uptime { get; set; }

        public string RadarCenterHeight { get; set; }
    }
}
