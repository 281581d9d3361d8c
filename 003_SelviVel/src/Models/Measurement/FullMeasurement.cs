using System;
using SelviVel.Dictionaries;
using SelviVel.InternalLogic;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.Measurement
{
    /// <summary>
    /// Event Type 1
    /// Sometimes called LaunchData,
    /// consists of sub classes.
    /// </summary>
    [Handles("Measurement", "Golf", "Measurement")]
    public class FullMeasurement : FlightData
    {
        ///<summary>
        ///Information about the club head trajectory during the recorded 0.5s.
        ///The first 0.25s is prior contact, contact and after contact.
        ///The later 0.25s is predictive.
        ///No club trajectory delivered if ballstatus does not equal 'Success'.
        ///</summary>
        public ClubTrajectory[] ClubTrajectory { get; set; }

        /// <summary>
        ///  Information about the golf ball's trajectory during the recorded 0.5s.
        ///The first 0.25s is actual.
        ///The later 0.25s is predictive.
        ///No ball trajectory delivered if Kind does not equal 'Normal'.
        /// </summary>
        public BallTrajectory[] BallTrajectory { get; set; }
    }
}
