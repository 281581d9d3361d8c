using SelviVel.Dictionaries;

namespace SelviVel.Models.Measurement
{
    public class BallTrajectory
    {
        ///<summary>
        ///  Marks the trajectory as either actual or predictive (dashed), based on kind.
        ///See BallTrajectoryKind.cs
        ///</summary>
        public BallTrajectoryKind Kind { get; set; }

        ///<summary>
        ///  Horizontal direction of golf ball relative to landing area.
        ///N-beam is negative, P3-beam is positive.
        ///From @docs: in RCS, can translate to Metric space.
        ///</summary>
        public double[] XFit { get; set; }

        ///<summary>
        ///Depth axis. Covers the horizontal position from tee [0,0,0] to target [178,0,0].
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
        ///</summary>
        public double[] SpinRateFit { get; set; }

        ///<summary>
        ///Removed by the service.
        ///</summary>
        public double[] TimeInterval { get; set; }

        ///<summary>
        ///Removed by the service.
        ///</summary>
        public double[] MeasuredTimeInterval { get; set; }

        ///<summary>
        ///Removed by the service.
        ///</summary>
        public double[] ValidTimeInterval { get; set; }
    }
}
