/*
 * Gives the validity of each licensed measurement mode. The JSON keys contain dots, as in
 * Golf.Outdoor, and dots are not allowed in C# identifiers. JsonProperty therefore maps each key
 * to a property without dots. A key missing from the JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace SelviVel.Models
{
    public class LicensedMeasurementModes
    {
        [JsonProperty(PropertyName = "Golf.Outdoor")]
        public IsValidInfo GolfOutdoor { get; set; }

        [JsonProperty(PropertyName = "Golf.Indoor")]
        public IsValidInfo GolfIndoor { get; set; }

        [JsonProperty(PropertyName = "Golf.Simulator")]
        public IsValidInfo GolfSimulator { get; set; }

        [JsonProperty(PropertyName = "Golf.SimulatorPutting")]
        public IsValidInfo GolfSimulatorPutting { get; set; }

        [JsonProperty(PropertyName = "Golf.PerformancePutting")]
        public IsValidInfo GolfPerformancePutting { get; set; }
        [JsonProperty(PropertyName = "Golf.OutdoorVision")]

        public IsValidInfo GolfOutdoorVision { get; set; }

        [JsonProperty(PropertyName = "Golf.IndoorVision")]
        public IsValidInfo GolfIndoorVision { get; set; }
    }
}
