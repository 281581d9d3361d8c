/*
 * Holds a license check taken at Timestamp. It covers device time and firmware version validity,
 * usage and maintenance entries with expiration dates, and the licensed features and measurement
 * modes. Nested objects stay null when absent.
 */
using System;
using Newtonsoft.Json;

namespace SelviVel.Models
{
    public class LicenseStatus
    {
        public DateTime Timestamp { get; set; }

        public bool DeviceTimeValid { get; set; }

        public bool FirmwareVersionValid { get; set; }

        public IsValidWithDateInfo DeviceUsage { get; set; }

        public IsValidWithDateInfo HardwareMaintenance { get; set; }

        public IsValidWithDateInfo SoftwareMaintenance { get; set; }

        public LicensedFeatures LicensedFeatures { get; set; }

        public LicensedMeasurementModes LicensedMeasurementModes { get; set; }
    }
}
