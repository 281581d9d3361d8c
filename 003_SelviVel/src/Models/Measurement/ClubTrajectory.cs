using SelviVel.Dictionaries;

namespace SelviVel.Models.Measurement
{
    public class ClubTrajectory
    {
        ///<summary>
        ///Marks the trajectory as either actual, predictive (dashed) or interpolative (dotted), based on kind.
        ///See ClubTrajectoryKind.cs
        ///</summary>
        public ClubTrajectoryKind Kind { get; set; }
        ///<summary>
        ///Horizontal direction of club head relative to landing area.
        ///N-beam is negative, P3-beam is positive.
        ///From @docs: in RCS, can translate to Metric space.
        ///</summary>
        public double[] XFit { get; set; }
        ///<summary>
        ///Depth axis of club head.
        ///From @docs: in RCS, can translate to Metric space.
        ///</summary>
        public double[] YFit { get; set; }
        ///<summary>
        ///Height above the ground, where ground is located at zero.
        ///From @docs: in RCS, can translate to Metric space.
        ///</summary>
        public double[] ZFit { get; set; }
        ///<summary>
        ///Removed by the service.
        ///(Same value as in fullmeasurement.BallTrajectory.TimeInterval).
        ///</summary>
        public double[] TimeInterval { get; set; }
    }
}
