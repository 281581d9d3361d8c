using Newtonsoft.Json;

namespace SelviVel.Models.Measurement
{
    public class CameraConfiguration
    {
        /// <summary>
        /// Vibration free. In radians. Calculated only once.
        /// From @docs: ± 20 mdeg.
        /// </summary>
        public double[] TiltPanRoll { get; set; }

        /// <summary>
        /// Combination of camera orientation and SetupSpec.ReferenceDistance.
        /// From @docs: tee to NWPS RCS -origo distance. Sign convention: origin is towards positive, from inverted system origin to tee is negative. Calculated only once.
        /// Translation not calibrated during the session.
        /// </summary>
        public double[] Translation { get; set; }
    }
}
