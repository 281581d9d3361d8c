/*
 * Holds the measurement setup: measuring flag, optional mode, start and target positions, landing
 * and extrapolation heights, conditions, and file-saving flags. The Handles attribute tags it with
 * Setup.
 */
using SelviVel.Dictionaries;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models
{
    [Handles("Setup")]
    public class SetupStatus
    {
        public bool IsMeasuring { get; set; }

        public MeasurementMode? MeasurementMode { get; set; }

        public Vector3d StartPosition { get; set; }

        public Vector3d TargetPosition { get; set; }

        public double? LandingHeight { get; set; }

        public double? ExtrapolationHeight { get; set; }

        public Conditions Conditions { get; set; }

        public bool SaveDataFiles { get; set; }

        public bool ExportXmlFiles { get; set; }
    }
}
