/*
 * Declares the state and mode values used for device status, tracking and sessions. None sets
 * explicit numbers, so underlying values follow declaration order from 0. MeasurementMode alone
 * carries EnumMember texts for serializers that read them.
 */
using System.Runtime.Serialization;

namespace SelviVel.Dictionaries
{
    public enum BatteryState
    {
        Present,
        TemperatureCritical,
        TemperatureWarning,
        CommunicationError,
        Defective
    }

    public enum BatteryPowerState
    {
        Charging,
        NotCharging,
        Discharging,
        Charged
    }

    /// <summary>
    /// Undefined is the first member and therefore the default value of an unset TrackerState.
    /// </summary>
    public enum TrackerState
    {
        Undefined,
        Idle,
        ClubDetected,
        BallDetected,
        TrackConfirmed,
        TrackLost,
        PostProcessing,
        SaveData,
        TrackComplete,
        TrackAborted,
        Error
    }

    public enum ClubTrajectoryKind
    {
        PreImpact,
        PostImpact
    }

    public enum LevelingState
    {
        Level,
        NotLevel,
        Leveling
    }

    /// <summary>
    /// Each EnumMember text prefixes the member name with "Golf.", e.g. Indoor is written as
    /// "Golf.Indoor".
    /// </summary>
    public enum MeasurementMode
    {
        [EnumMember(Value = "Golf.Indoor")]
        Indoor,
        [EnumMember(Value = "Golf.Outdoor")]
        Outdoor,
        [EnumMember(Value = "Golf.IndoorVision")]
        IndoorVision,
        [EnumMember(Value = "Golf.OutdoorVision")]
        OutdoorVision,
        [EnumMember(Value = "Golf.SimulatorPutting")]
        SimulatorPutting,
        [EnumMember(Value = "Golf.PerformancePutting")]
        PerformancePutting
    }

    public enum SystemState
    {
        Idle,
        Active,
        Measuring,
        Error,
        ActiveError,
        MeasuringError,
        Initializing,
        InitializeFailed,
        FirmwareUpdate,
        Recovery
    }

    public enum SessionToggled
    {
        SessionClosed,
        SessionOpened
    }

    public enum BallTrajectoryKind
    {
        Flight,
        Bounce,
        Roll,
        Skid
    }

    public enum RightLeft
    {
        Right,
        Left
    }
}
