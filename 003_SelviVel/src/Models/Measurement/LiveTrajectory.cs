/*
 * Holds a sampled trajectory as an array of PositionList entries, each pairing a time with a
 * position vector.
 */
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.Measurement
{
    [Handles("LiveTrajectory")]
    public class LiveTrajectory
    {
        public PositionList[] PositionList { get; set; }

    }

    public class PositionList
    {
        public double Time { get; set; }
        public double[] Position { get; set; }

    }
}
