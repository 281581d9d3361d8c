/*
 * Holds an optional spin rate and spin axis estimate as nullable doubles without unit attributes.
 */
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.Measurement
{
    [Handles("MeasurementDetail", "SpinEstimate")]
    public class MeasurementDetailSpinEstimation
    {
        public double? SpinRate { get; set; }
        public double? SpinAxis { get; set; }
    }
}
