/*
 * Holds one golf launch measurement as nullable decimal properties. It uses attribute reflection
 * to find each value's display name, base unit and string format, and to convert the value into
 * requested display units. Properties tagged with LaunchDataAttribute form the reportable set.
 * GetNames lists their display names. GetValues picks from them by display name, resolves one
 * display unit per unit type, converts each value, and flags it when its property name appears in
 * ReducedAccuracy. NameOf, UnitOf and ValueOf reach the same private helpers from a lambda such as
 * x => x.Carry. Curve is derived on each read from Carry, CarrySide and LaunchDirection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using SelviVel.Dictionaries;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.Measurement
{
    [Handles("Measurement", "Golf", "LaunchData")]
    [Handles("Measurement", "Golf", "PreLaunchData")]
    public class LaunchData
    {
        public Guid Id { get; set; }
        public DateTime Time { get; set; }
        public string Kind { get; set; }
        public decimal[] TeePosition { get; set; }

        /// <summary>
        /// This property has a UnitType but no LaunchDataAttribute, so GetValues and GetNames skip
        /// it. The same holds for Side through Tempo below.
        /// </summary>
        [UnitType(LaunchDataUnitType.Laterality)]
        public RightLeft? PlayerDexterity { get; set; }

        #region launch data fields
        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Attack angle", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? AttackAngle { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Launch direction", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? LaunchDirection { get; set; }

        [UnitType(LaunchDataUnitType.Velocity)]
        [LaunchData("Ball speed", LaunchDataBaseUnit.MetersPerSecond, StringFormat = "0.0")]
        public decimal? BallSpeed { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Club path", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? ClubPath { get; set; }

        [UnitType(LaunchDataUnitType.Velocity)]
        [LaunchData("Club speed", LaunchDataBaseUnit.MetersPerSecond, StringFormat = "0.0")]
        public decimal? ClubSpeed { get; set; }

        /// <summary>
        /// The two format sections print positive values with the first suffix and negative values
        /// with the second, without a minus sign. The side properties below use R and L in the same
        /// way.
        /// </summary>
        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Low point", LaunchDataBaseUnit.Meters, StringFormat = "0.0A;0.0B")]
        public decimal? LowPoint { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Dynamic loft", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? DynamicLoft { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Dynamic lie", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? DynamicLie { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Face angle", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? FaceAngle { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Face to path", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? FaceToPath { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Launch angle", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? LaunchAngle { get; set; }

        [UnitType(LaunchDataUnitType.Factor)]
        [LaunchData("Smash factor", LaunchDataBaseUnit.None, StringFormat = "0.00")]
        public decimal? SmashFactor { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Spin axis", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? SpinAxis { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Spin loft", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? SpinLoft { get; set; }

        [UnitType(LaunchDataUnitType.AngularVelocity)]
        [LaunchData("Spin rate", LaunchDataBaseUnit.RevolutionsPerMinute, StringFormat = "0")]
        public decimal? SpinRate { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Swing direction", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? SwingDirection { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Swing plane", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? SwingPlane { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Impact height", LaunchDataBaseUnit.Meters, StringFormat = "0.0")]
        public decimal? ImpactHeight { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Impact offset", LaunchDataBaseUnit.Meters, StringFormat = "0.0")]
        public decimal? ImpactOffset { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Max height", LaunchDataBaseUnit.Meters, StringFormat = "0.0")]
        public decimal? MaxHeight { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Carry", LaunchDataBaseUnit.Meters, StringFormat = "0.0")]
        public decimal? Carry { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Total", LaunchDataBaseUnit.Meters, StringFormat = "0.0")]
        public decimal? Total { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Carry side", LaunchDataBaseUnit.Meters, StringFormat = "0.0R;0.0L")]
        public decimal? CarrySide { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        public decimal? Side { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        public decimal? SkidDistance { get; set; }

        [UnitType(LaunchDataUnitType.Velocity)]
        public decimal? RollSpeed { get; set; }

        [UnitType(LaunchDataUnitType.Factor)]
        public decimal? RollPercentage { get; set; }

        [UnitType(LaunchDataUnitType.Velocity)]
        public decimal? SpeedDrop { get; set; }

        /// <summary>
        /// This is the only object-typed value. It has no LaunchDataAttribute, so the decimal-based
        /// conversion helpers are never reached through GetValues.
        /// </summary>
        [UnitType(LaunchDataUnitType.None)]
        public object EffectiveStimp { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Total side", LaunchDataBaseUnit.Meters, StringFormat = "0.0R;0.0L")]
        public decimal? TotalSide { get; set; }

        [UnitType(LaunchDataUnitType.Angle)]
        [LaunchData("Landing angle", LaunchDataBaseUnit.Degrees, StringFormat = "0.0")]
        public decimal? LandingAngle { get; set; }

        [UnitType(LaunchDataUnitType.Time)]
        [LaunchData("Hang time", LaunchDataBaseUnit.Seconds, StringFormat = "0.00")]
        public decimal? HangTime { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Last data", LaunchDataBaseUnit.Meters, StringFormat = "0.0")]
        public decimal? LastData { get; set; }

        [UnitType(LaunchDataUnitType.Time)]
        public decimal? BackswingTime { get; set; }

        [UnitType(LaunchDataUnitType.Time)]
        public decimal? ForwardswingTime { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        public decimal? StrokeLength { get; set; }

        [UnitType(LaunchDataUnitType.None)]
        public decimal? Tempo { get; set; }

        [UnitType(LaunchDataUnitType.Length)]
        [LaunchData("Curve", LaunchDataBaseUnit.Meters, StringFormat = "0.0R;0.0L")]
        public decimal? Curve
        {
            // Curve has only a getter and no setter, so it is always derived from current values.
            // alpha is the angle of the landing point off the straight line, and carry is the
            // straight-line distance to it. The result is the signed perpendicular distance of the
            // landing point from the launch-direction line, with the sign flipped.
            get
            {
                if (CarrySide == null || Carry == null || LaunchDirection == null) return null;
                double alpha = Math.Atan2((double)CarrySide, (double)Carry);
                double carrysidesq = (double)Carry * (double)Carry + (double)CarrySide * (double)CarrySide;
                double carry = Math.Sqrt(carrysidesq);
                // Example: Carry 100, CarrySide 10 and LaunchDirection 0 give alpha ≈ 0.0997 rad
                // and a distance ≈ 100.5. sin(−0.0997) × 100.5 ≈ −10.0, which is negated to 10.0
                // and printed as "10.0R".
                var ret = Math.Sin((double)LaunchDirection * Math.PI / 180 - alpha) * carry * -1;
                return (decimal)ret;
            }
        }
        #endregion

        /// <summary>
        /// Holds C# property names, not display names, matched exactly by both IsReducedAccuracy
        /// overloads. A null array means no value is flagged.
        /// </summary>
        public string[] ReducedAccuracy { get; set; }

        /// <summary>
        /// The selector body must be a property access, optionally wrapped in one conversion. Any
        /// other shape leaves member null, and reading its name throws.
        /// </summary>
        public bool IsReducedAccuracy(Expression<Func<LaunchData, int>> selector)
        {
            // No property is an int, so the selector's member sits under a cast
            MemberExpression member = ((selector.Body as UnaryExpression)?.Operand ?? selector.Body) as MemberExpression;
            var name = member.Member.Name;
            var any = ReducedAccuracy;
            if (any == null) return false;
            return any.Contains(name);
        }

        public bool IsReducedAccuracy(string propName)
        {
            var any = ReducedAccuracy;
            if (any == null) return false;
            return any.Contains(propName);
        }


        #region Support methods

        /// <summary>
        /// Returns the LaunchDataAttribute display name, or the property name when the attribute is
        /// absent. The lambda body must be a bare member access, because a conversion around it
        /// leaves member null.
        /// </summary>
        public static string NameOf<Tkey>(Expression<Func<LaunchData, Tkey>> launchDataProperty)
        {
            MemberExpression member = launchDataProperty.Body as MemberExpression;
            return _nameOf(member.Member);
        }

        /// <summary>
        /// Properties without LaunchDataAttribute report LaunchDataDisplayUnit.None.
        /// </summary>
        public static LaunchDataDisplayUnit UnitOf<Tkey>(Expression<Func<LaunchData, Tkey>> launchDataProperty)
        {
            MemberExpression member = launchDataProperty.Body as MemberExpression;
            return _unitOf(member.Member);
        }

        /// <summary>
        /// Converts to exactly the given unit. It returns null when the property value is null or
        /// is not a decimal, and throws when a value exists but the property has no
        /// LaunchDataAttribute.
        /// </summary>
        public decimal? ValueOf<Tkey>(Expression<Func<LaunchData, Tkey>> launchDataProperty, LaunchDataDisplayUnit unit)
        {
            MemberExpression member = launchDataProperty.Body as MemberExpression;
            return _valueOf(unit, member.Member);
        }

        /// <summary>
        /// Does the same conversion, but may step the unit down to smaller units while the result
        /// is below 1 in magnitude. The chosen unit is written back to the caller's variable.
        /// </summary>
        public decimal? ValueOf<Tkey>(Expression<Func<LaunchData, Tkey>> launchDataProperty, ref LaunchDataDisplayUnit unit)
        {
            MemberExpression member = launchDataProperty.Body as MemberExpression;
            return _valueOf(ref unit, member.Member);
        }

        public List<MeasurementDataValue> GetValues(string[] valueNames, LaunchDataDisplayUnit[] displayUnits,
            bool adaptUnits = true)
        {
            // Distinct only catches repeated units. If two different units share a unit type,
            // ToDictionary below throws on the duplicate key instead.
            if (displayUnits.Length != displayUnits.Distinct().Count())
                throw new InvalidOperationException("Cannot use more than one unit for a value");
            var overrides = displayUnits.ToDictionary(key => key.GetUnitType(), value => value);
            // Starts from the display form of every base unit, keyed by unit type, then lets each
            // caller unit replace the entry for its type. This changes every property whose base
            // unit has that type, and leaves the other types at their defaults.
            var defaults = ((LaunchDataBaseUnit[])Enum.GetValues(typeof(LaunchDataBaseUnit))).Select(unit => unit.ToDisplayUnit()).ToDictionary(key => key.GetUnitType(), val => val);
            foreach (var item in overrides)
            {
                defaults[item.Key] = item.Value;
            }
            // Requested names are matched against display names, not property names. Unknown names
            // are ignored. Results come out in reflection property order, not in valueNames order.
            return typeof(LaunchData).GetProperties().Where(prop => prop.IsDefined(typeof(LaunchDataAttribute), true)).Where(prop => valueNames.Any(name =>
            {
                return name == prop.GetCustomAttribute<LaunchDataAttribute>().Name;
            })).Select(prop => {
                var unit = defaults[_unitOf(prop).GetUnitType()];
                var name = _nameOf(prop);
                // With adaptUnits set, _valueOf may replace unit with a smaller one, so the Unit
                // reported can differ from the one resolved above.
                var value = adaptUnits ? _valueOf(ref unit, prop) : _valueOf(unit, prop);
                return new MeasurementDataValue
                {
                    Name = name,
                    Unit = unit,
                    Value = value,
                    StringFormat = _format(prop),
                    IsReducedAccuracy = IsReducedAccuracy(prop.Name)
                };
            }).ToList();
        }

        /// <summary>
        /// Returns the same display names that GetValues matches against, including the derived
        /// Curve.
        /// </summary>
        public static List<string> GetNames()
        {
            return typeof(LaunchData).GetProperties().Where(prop => prop.IsDefined(typeof(LaunchDataAttribute), true)).Select(prop => prop.GetCustomAttribute<LaunchDataAttribute>().Name).ToList();
        }

        private static string _format(MemberInfo member)
        {
            // Returns null when the member has no LaunchDataAttribute, and otherwise the
            // attribute's StringFormat, which may itself be unset.
            return (member.GetCustomAttributes(typeof(LaunchDataAttribute), true)?.FirstOrDefault() as LaunchDataAttribute)?.StringFormat;
        }

        private static string _nameOf(MemberInfo member)
        {
            var launchAttr = member.GetCustomAttributes(typeof(LaunchDataAttribute), true)?.FirstOrDefault() as LaunchDataAttribute;
            return launchAttr?.Name ?? member.Name;
        }

        private static LaunchDataDisplayUnit _unitOf(MemberInfo member)
        {
            var launchAttr = member.GetCustomAttributes(typeof(LaunchDataAttribute), true)?.FirstOrDefault() as LaunchDataAttribute;
            if (launchAttr == null)
                return LaunchDataDisplayUnit.None;
            return launchAttr.Unit.ToDisplayUnit();
        }

        private decimal? _valueOf(LaunchDataDisplayUnit unit, MemberInfo member)
        {
            var launchAttr = member.GetCustomAttributes(typeof(LaunchDataAttribute), true)?.FirstOrDefault() as LaunchDataAttribute;
            // Reads the property by its name. "as decimal?" gives null both for a null value and
            // for a non-decimal property, and both return before the attribute check, so they
            // never throw.
            decimal? dataValue = typeof(LaunchData).GetProperty(member.Name).GetValue(this) as decimal?;
            if (dataValue == null) return null;
            if (launchAttr == null)
                throw new InvalidOperationException("Cannot convert " + member.Name + " value to " + unit);
            // Converts from the attribute's base unit, taken in its display-unit form, to the
            // requested unit.
            return launchAttr.Unit.ToDisplayUnit().Convert(unit, dataValue.Value);
        }

        private decimal? _valueOf(ref LaunchDataDisplayUnit unit, MemberInfo member)
        {
            var launchAttr = member.GetCustomAttributes(typeof(LaunchDataAttribute), true)?.FirstOrDefault() as LaunchDataAttribute;
            decimal? dataValue = typeof(LaunchData).GetProperty(member.Name).GetValue(this) as decimal?;
            if (dataValue == null) return null;
            if (launchAttr == null)
                throw new InvalidOperationException("Cannot convert " + member.Name + " value to " + unit);
            var ret = launchAttr.Unit.ToDisplayUnit().Convert(unit, dataValue.Value);
            if (ret == null) return null;
            // A zero or very small value keeps stepping down until GetSmallerUnit returns its own
            // input, meaning no smaller unit is left.
            while (Math.Abs(ret.Value) < 1 && unit.GetSmallerUnit() != unit)
            {
                unit = unit.GetSmallerUnit();
                // Each step reconverts the original stored value rather than rescaling ret, so
                // rounding does not compound across steps.
                ret = launchAttr.Unit.ToDisplayUnit().Convert(unit, dataValue.Value);
            }
            return ret;
        }

        #endregion
    }
}
