/*
 * Declares the measurement kinds and the units used for launch data. Unit and UnitType attributes
 * carry each unit's short name, conversion coefficient and smaller unit; LaunchDataExtentions
 * reads them at run time to convert and label values.
 */
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Dictionaries
{
    /// <summary>
    /// Conversion is allowed only between display units that share one of these kinds.
    /// </summary>
    public enum LaunchDataUnitType
    {
        Length,
        Velocity,
        Angle,
        AngularVelocity,
        Laterality,
        Time,
        Factor,
        Other,
        None
    }

    /// <summary>
    /// Member names must match LaunchDataDisplayUnit names, because ToDisplayUnit converts by name
    /// through Enum.Parse.
    /// </summary>
    internal enum LaunchDataBaseUnit
    {
        [Unit("m")]
        [UnitType(LaunchDataUnitType.Length)]
        Meters,

        [Unit("m/s")]
        [UnitType(LaunchDataUnitType.Velocity)]
        MetersPerSecond,

        [Unit("deg")]
        [UnitType(LaunchDataUnitType.Angle)]
        Degrees,

        [Unit("rpm")]
        [UnitType(LaunchDataUnitType.AngularVelocity)]
        RevolutionsPerMinute,

        [Unit("s")]
        [UnitType(LaunchDataUnitType.Time)]
        Seconds,

        [UnitType(LaunchDataUnitType.Laterality)]
        Right_Left,

        [UnitType(LaunchDataUnitType.None)]
        None,

        [UnitType(LaunchDataUnitType.Other)]
        Other
    }

    /// <summary>
    /// Coefficients are measured against the kind's base unit: metres per second for velocity and
    /// metres for length. So km/h declares 3.6, and Centimeters declares 100.
    /// </summary>
    public enum LaunchDataDisplayUnit
    {
        // Velocity
        [Unit("m/s")]
        [UnitType(LaunchDataUnitType.Velocity)]
        MetersPerSecond,

        [Unit("mph", 2.23693629)]
        [UnitType(LaunchDataUnitType.Velocity)]
        MilesPerHour,

        [Unit("km/h", 3.6)]
        [UnitType(LaunchDataUnitType.Velocity)]
        KilometersPerHour,

        // Length
        [Unit("m", SmallerUnit = (int)Centimeters)]
        [UnitType(LaunchDataUnitType.Length)]
        Meters,

        /// <summary>
        /// SmallerUnit links Meters to Centimeters and Centimeters to Millimeters, read one step at
        /// a time by GetSmallerUnit.
        /// </summary>
        [Unit("cm", 100, SmallerUnit = (int)Millimeters)]
        [UnitType(LaunchDataUnitType.Length)]
        Centimeters,

        [Unit("mm", 1000)]
        [UnitType(LaunchDataUnitType.Length)]
        Millimeters,

        /// <summary>
        /// The imperial length chain runs Yards to Feet to Inches. Its coefficients are per metre,
        /// e.g. 1 m is about 1.0936 yds.
        /// </summary>
        [Unit("yds", 1.0936133, SmallerUnit = (int)Feet)]
        [UnitType(LaunchDataUnitType.Length)]
        Yards,

        [Unit("ft", 3.2808399, SmallerUnit = (int)Inches)]
        [UnitType(LaunchDataUnitType.Length)]
        Feet,

        [Unit("in", 39.3700787)]
        [UnitType(LaunchDataUnitType.Length)]
        Inches,

        // Angles        
        [UnitType(LaunchDataUnitType.Angle)]
        [Unit("deg")]
        Degrees,

        [UnitType(LaunchDataUnitType.AngularVelocity)]
        [Unit("rpm")]
        RevolutionsPerMinute,

        [UnitType(LaunchDataUnitType.Time)]
        [Unit("s")]
        Seconds,

        /// <summary>
        /// An empty unit name, so GetName returns "" rather than the member name.
        /// </summary>
        [UnitType(LaunchDataUnitType.Laterality)]
        [Unit("")]
        Right_Left,

        [UnitType(LaunchDataUnitType.None)]
        [Unit("-")]
        None,

        [UnitType(LaunchDataUnitType.Other)]
        [Unit("-")]
        Other
    }
}
