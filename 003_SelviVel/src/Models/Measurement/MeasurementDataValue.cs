/*
 * Carries one converted value as built by LaunchData.GetValues: its display name, unit, number
 * format and reduced-accuracy flag.
 */
using SelviVel.Dictionaries;

namespace SelviVel.Models.Measurement
{
    public class MeasurementDataValue
    {
        public LaunchDataDisplayUnit Unit { get; set; }
        /// <summary>
        /// Computed from Unit on each read, so it always matches the current unit.
        /// </summary>
        public string UnitName => Unit.GetName();
        public decimal? Value { get; set; }
        public string Name { get; set; }
        public string StringFormat { get; set; }
        public bool IsReducedAccuracy { get; set; }
    }
}
