/*
 * Holds one user's local application settings: display units, date and time formats, force-plate
 * options, camera and video flips, layouts and the list of shown measurements. The constructor
 * fills starting values, choosing formats by UI culture, and the two launch-data unit setters
 * reject units of the wrong kind. Setters announce nothing; callers invoke a Trigger method
 * afterwards, which either publishes a fixed string through the shared event aggregator or raises
 * CameraSettingsChanged with a mapped copy of the flip flags.
 */
using Caliburn.Micro;
using ValnoDor.ApplicationLogic.Mapping;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using SelviVel.Dictionaries;

namespace ValnoDor.Models.Entities
{
    public class LocalSettings : LocalSettingsBase
    {
        public LocalSettings()
        {
            // Twenty-eight semicolon-separated measurement names, read back as an array through
            // ActiveMeasurementDataSplit.
            ActiveMeasurementData =
                "Carry side;Swing direction;Club path;Impact offset;Swing plane;Spin axis;Launch direction;Face to path;Dynamic lie;Impact height;Club speed;Dynamic loft;Spin rate;Face angle;Max height;Spin loft;Launch angle;Carry;Total;Attack angle;Smash factor;Last data;Ball speed;Total side;Landing angle;Hang time;Curve;Low point";
            // The constructor, not the [DefaultValue] attributes, gives a new instance its
            // starting values; the attributes are metadata only.
            AutoSoftwarePlatesReversal = false;
            AllowSoftwarePlatesReversal = false;
            PlatesDistance = 5;
            OverrideProfileLaterality = false;
            DefaultLaterality = LeftRight.Unknown;
            PlatesDistanceUnit = DistanceUnit.Millimeters;
            ForcePlateType = ForcePlateType.Kistler9260AA6;
            // These assignments run the validating setters below, so a default of the wrong unit
            // kind would make the constructor throw.
            VelocityUnit = LaunchDataDisplayUnit.MilesPerHour;
            LengthUnit = LaunchDataDisplayUnit.Yards;

            // Only an en-US UI culture gets the 12-hour, month-first formats; every other culture,
            // en-GB included, gets 24-hour, day-first.
            if (CultureInfo.CurrentUICulture.Equals(new CultureInfo("en-US")))
            {
                TimeFormat = "h:mm tt";
                DateFormat = "MM/dd/yyyy";
            }
            else
            {
                TimeFormat = "H:mm";
                DateFormat = "dd/MM/yyyy";
            }
        }

        /// <summary>
        /// Backing fields so the unit setters can validate before storing.
        /// </summary>
        private SelviVel.Dictionaries.LaunchDataDisplayUnit _velocityUnit;
        private SelviVel.Dictionaries.LaunchDataDisplayUnit _lengthUnit;
        public string CursorColor { get; set; }
        public virtual User User { get; set; }
        public int UserId { get; set; }
        public string LastSelectedClub { get; set; }
        public string ArchiveLocation { get; set; }

        public SelviVel.Dictionaries.BallType? BallType { get; set; }
        public SelviVel.Dictionaries.ClubType? ClubType { get; set; }

        [DefaultValue("'H:mm'")]
        [Required]
        public string TimeFormat { get; set; }

        [DefaultValue("'dd/MM/yyyy'")]
        [Required]
        public string DateFormat { get; set; }

        /// <summary>
        /// For example "dd/MM/yyyy, H:mm"; a null part joins as empty text.
        /// </summary>
        public string DateTimeFormat => DateFormat + ", " + TimeFormat;
        public bool AllowAutoTrigger { get; set; }

        [DefaultValue(LaunchDataDisplayUnit.MilesPerHour)]
        public LaunchDataDisplayUnit VelocityUnit
        {
            get => _velocityUnit;
            set
            {
                // Any unit whose type is not Velocity throws and leaves the previous value in
                // place.
                if (value.GetUnitType() != LaunchDataUnitType.Velocity)
                    throw new Exception("Cannot convert " + Enum.GetName(typeof(LaunchDataUnitType), value.GetUnitType()) +
                                        " unit to " + Enum.GetName(typeof(LaunchDataUnitType), LaunchDataUnitType.Velocity));

                _velocityUnit = value;
            }
        }

        [DefaultValue(LaunchDataDisplayUnit.Yards)]
        public LaunchDataDisplayUnit LengthUnit
        {
            get => _lengthUnit;
            set
            {
                // Same check as VelocityUnit, but only length units pass.
                if (value.GetUnitType() != LaunchDataUnitType.Length)
                    throw new Exception("Cannot convert " + Enum.GetName(typeof(LaunchDataUnitType), value.GetUnitType()) +
                                        " unit to " + Enum.GetName(typeof(LaunchDataUnitType), LaunchDataUnitType.Length));

                _lengthUnit = value;
            }
        }

        [DefaultValue(5)]
        public double PlatesDistance { get; set; }

        public virtual ProfileUnits ProfileUnits { get; set; }

        [DefaultValue("1")]
        public bool AllowSoftwarePlatesReversal { get; set; }

        [DefaultValue("1")]
        public bool IsOptimalZoneEnabled { get; set; }

        [DefaultValue("1")]
        public bool AutoSoftwarePlatesReversal { get; set; }

        [DefaultValue("0")]
        public bool OverrideProfileLaterality { get; set; }

        [DefaultValue("1")]
        public bool ReverseCameraInputVertically { get; set; }

        [DefaultValue("0")]
        public bool ReverseVideoVertically { get; set; }

        [DefaultValue("0")]
        public bool ReverseCameraInputHorizontally { get; set; }

        [DefaultValue("0")]
        public bool ReverseVideoHorizontally { get; set; }

        [DefaultValue(LeftRight.Left)]
        public LeftRight DefaultLaterality { get; set; }

        [DefaultValue(DistanceUnit.Millimeters)]
        public DistanceUnit PlatesDistanceUnit { get; set; }

        [DefaultValue(ForcePlateType.Kistler9260AA6)]
        public ForcePlateType ForcePlateType { get; set; }

        public virtual ChartsUnits ChartsUnits { get; set; }
        public virtual LiveLayout LiveLayout { get; set; }
        public virtual ReplayLayout ReplayLayout { get; set; }

        [DefaultValue(
            "'Carry side;Swing direction;Club path;Impact offset;Swing plane;Spin axis;Launch direction;Face to path;Dynamic lie;Impact height;Club speed;Dynamic loft;Spin rate;Face angle;Max height;Spin loft;Launch angle;Carry;Total;Attack angle;Smash factor;Last data;Ball speed;Total side;Landing angle;Hang time;Curve;Low point'")]
        public string ActiveMeasurementData { get; set; }

        public string[] ActiveMeasurementDataSplit
        {
            // Null gives an empty array, but an empty string gives one empty entry; each call
            // returns a new array, so edits take effect only when assigned back.
            get => ActiveMeasurementData?.Split(';') ?? new string[] { };
            // Joins with ';'. An empty array gives an empty string, and a null array throws.
            set => ActiveMeasurementData = string.Join(";", value);
        }

        public void TriggerChartUnitSettingsChanged()
        {
            // Publishes a plain string synchronously on the calling thread; subscribers must match
            // this exact text.
            IoC.Get<IEventAggregator>().PublishOnCurrentThread("ChangeChartUnit");
        }

        /// <summary>
        /// Raised only by TriggerCameraSettingsChanged.
        /// </summary>
        public event EventHandler<NewCameraSettings> CameraSettingsChanged;
        public event EventHandler<string> CursorColorChanged;

        /// <summary>
        /// Handlers receive a NewCameraSettings made by Map from this instance, not the
        /// settings object; it maps as LocalSettings, since a loaded instance is a proxy
        /// subclass. Nothing happens when there are no subscribers.
        /// </summary>
        public void TriggerCameraSettingsChanged()
        {
            CameraSettingsChanged?.Invoke(this, this.Map<LocalSettings, NewCameraSettings>());
        }

        public void TriggerCursorColorChanged()
        {
            // Same pattern as TriggerChartUnitSettingsChanged, with its own message text.
            IoC.Get<IEventAggregator>().PublishOnCurrentThread("OnCursorColorChanged");
        }

        public void TriggerOptimalZoneChanged()
        {
            IoC.Get<IEventAggregator>().PublishOnCurrentThread("OptimalZoneChanged");
        }
    }

    /// <summary>
    /// Carries only the four flip flags, with names matching the Reverse properties of
    /// LocalSettings.
    /// </summary>
    public class NewCameraSettings
    {
        public bool ReverseCameraInputVertically { get; set; }
        public bool ReverseVideoVertically { get; set; }
        public bool ReverseCameraInputHorizontally { get; set; }
        public bool ReverseVideoHorizontally { get; set; }
    }
}
