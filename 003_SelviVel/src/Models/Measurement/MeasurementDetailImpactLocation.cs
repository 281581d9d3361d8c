/*
 * Groups impact-location measurements with club and camera configuration objects. The measurements
 * are plain nullable doubles with no unit attributes, unlike LaunchData.
 */
using SelviVel.Dictionaries;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.Measurement
{
    [Handles("MeasurementDetail", "ImpactLocation")]
    public class MeasurementDetailImpactLocation
    {
        public MeasurementsDetails Measurements { get; set; }
        public ClubConfiguration ClubConfiguration { get; set; }
        public CameraConfiguration CameraConfiguration { get; set; }
    }

    public class MeasurementsDetails
    {
        public double? ImpactOffset { get; set; }
        public double? ImpactHeight { get; set; }
        public double? DynamicLie { get; set; }
        public double? DynamicLoft { get; set; }
        public double? FaceAngle { get; set; }
        public double[] HoselPoint { get; set; }
        public double? HoselAngle { get; set; }

        /// <summary>
        /// This field is not nullable, so an unset value falls back to the RightLeft enum's zero
        /// value.
        /// </summary>
        public RightLeft Dexterity { get; set; }
    }
}
