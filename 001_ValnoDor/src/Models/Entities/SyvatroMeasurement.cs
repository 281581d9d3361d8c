/*
 * Stores one measurement set of launch, club, flight and stroke values, optionally linked to a
 * Capture. Every value is a nullable decimal, so a missing reading stays null rather than becoming
 * 0. AsLaunchData converts the whole entity into the SelviVel LaunchData type in one call.
 */
using ValnoDor.ApplicationLogic.Mapping;
using System;
using SelviVel.Models.Measurement;

namespace ValnoDor.Models.Entities
{
    public class SyvatroMeasurement : EntityBase
    {
        #region Navigation Properties
        /// <summary>
        /// Nullable, so a measurement can exist without a capture.
        /// </summary>
        public int? CaptureId { get; set; }
        /// <summary>
        /// Virtual so Entity Framework can replace it with a lazy-loading proxy.
        /// </summary>
        public virtual Capture Capture { get; set; }
        #endregion

        #region Properties
        public DateTime? Time { get; set; }
        public decimal? AttackAngle { get; set; }
        public decimal? LaunchDirection { get; set; }
        public decimal? BallSpeed { get; set; }
        public decimal? ClubPath { get; set; }
        public decimal? ClubSpeed { get; set; }
        public decimal? DynamicLoft { get; set; }
        public decimal? DynamicLie { get; set; }
        public decimal? FaceAngle { get; set; }
        public decimal? FaceToPath { get; set; }
        public decimal? LaunchAngle { get; set; }
        public decimal? SmashFactor { get; set; }
        public decimal? SpinAxis { get; set; }
        public decimal? SpinLoft { get; set; }
        public decimal? SpinRate { get; set; }
        public decimal? SwingDirection { get; set; }
        public decimal? SwingPlane { get; set; }
        public decimal? ImpactHeight { get; set; }
        public decimal? ImpactOffset { get; set; }
        public decimal? MaxHeight { get; set; }
        public decimal? Carry { get; set; }
        public decimal? Total { get; set; }
        public decimal? CarrySide { get; set; }
        public decimal? Side { get; set; }
        public decimal? SkidDistance { get; set; }
        public decimal? RollSpeed { get; set; }
        public decimal? RollPercentage { get; set; }
        public decimal? SpeedDrop { get; set; }
        public decimal? TotalSide { get; set; }
        public decimal? LandingAngle { get; set; }
        public decimal? HangTime { get; set; }
        /// <summary>
        /// Like every value here, null means no reading was recorded.
        /// </summary>
        public decimal? LastData { get; set; }
        public decimal? BackswingTime { get; set; }
        public decimal? ForwardswingTime { get; set; }
        public decimal? LowPoint { get; set; }
        public decimal? StrokeLength { get; set; }
        public decimal? Tempo { get; set; }
        #endregion

        /// <summary>
        /// ExtendedMapper does the conversion to the SelviVel LaunchData type, so it decides
        /// how each property here is carried over.
        /// </summary>
        public LaunchData AsLaunchData() => ExtendedMapper.Map<SyvatroMeasurement, LaunchData>(this);
    }
}
