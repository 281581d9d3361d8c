/*
 * Reads the Unit and UnitType attributes on LaunchDataDisplayUnit members to get a unit's name,
 * coefficient, kind, base flag and next-smaller unit. Convert combines these to rescale a double
 * or decimal between two units of the same kind. Every lookup reflects over the enum field on each
 * call, and each falls back to a fixed default when the attribute is absent.
 */
using System;
using System.Linq;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Dictionaries
{
    public static class LaunchDataExtentions
    {
        /// <summary>
        /// Follows one step of the SmallerUnit chain declared on the attribute, e.g. Meters gives
        /// Centimeters and Yards gives Feet.
        /// </summary>
        public static LaunchDataDisplayUnit GetSmallerUnit(this LaunchDataDisplayUnit unit)
        {
            var enumType = typeof(LaunchDataDisplayUnit);

            var s = enumType.GetField(enumType.GetEnumName(unit)).GetCustomAttributes(true).OfType<UnitAttribute>().SingleOrDefault()?.SmallerUnit;
            var smallerUnit = s != null ? (LaunchDataDisplayUnit?)s : null;

            // A SmallerUnit equal to MetersPerSecond (underlying value 0) is treated the same as
            // none, and the unit itself is returned.
            if (smallerUnit == null || smallerUnit == LaunchDataDisplayUnit.MetersPerSecond)
            {
                return unit;
            }

            return smallerUnit.Value;
        }

        /// <summary>
        /// Returns false when the member has no Unit attribute.
        /// </summary>
        public static bool IsBaseUnit(this LaunchDataDisplayUnit unit)
        {
            var enumType = typeof(LaunchDataDisplayUnit);

            return enumType.GetField(enumType.GetEnumName(unit)).GetCustomAttributes(true).OfType<UnitAttribute>().SingleOrDefault()?.IsBaseUnit ?? false;
        }

        /// <summary>
        /// Falls back to the enum member name when no Unit attribute is present.
        /// </summary>
        public static string GetName(this LaunchDataDisplayUnit unit)
        {
            var enumType = typeof(LaunchDataDisplayUnit);

            return enumType.GetField(enumType.GetEnumName(unit)).GetCustomAttributes(true).OfType<UnitAttribute>().SingleOrDefault()?.Name ?? unit.ToString();
        }

        /// <summary>
        /// The coefficient is how many of this unit make one base unit of its kind; mph declares
        /// 2.23693629, meaning 1 m/s equals about 2.237 mph. It is 1 when no attribute is found.
        /// </summary>
        public static double GetCoefficient(this LaunchDataDisplayUnit unit)
        {
            var enumType = typeof(LaunchDataDisplayUnit);

            return enumType.GetField(enumType.GetEnumName(unit)).GetCustomAttributes(true).OfType<UnitAttribute>().SingleOrDefault()?.Coefficient ?? 1;
        }

        /// <summary>
        /// Members without a UnitType attribute count as Other.
        /// </summary>
        public static LaunchDataUnitType GetUnitType(this LaunchDataDisplayUnit unit)
        {
            var enumType = typeof(LaunchDataDisplayUnit);

            return enumType.GetField(enumType.GetEnumName(unit)).GetCustomAttributes(true).OfType<UnitTypeAttribute>().SingleOrDefault()?.UnitType ?? LaunchDataUnitType.Other;
        }

        public static bool IsSameUnitType(this LaunchDataDisplayUnit unit1, LaunchDataDisplayUnit unit2)
        {
            return unit1.GetUnitType() == unit2.GetUnitType();
        }

        /// <summary>
        /// Maps by member name, which works because every LaunchDataBaseUnit name also exists in
        /// LaunchDataDisplayUnit.
        /// </summary>
        internal static LaunchDataDisplayUnit ToDisplayUnit(this LaunchDataBaseUnit baseUnit)
        {
            return (LaunchDataDisplayUnit)Enum.Parse(typeof(LaunchDataDisplayUnit), baseUnit.ToString());
        }

        /// <summary>
        /// Goes through the base unit: the value is multiplied by the target's coefficient and, for
        /// a non-base source, divided by the source's. For example, 10 m/s to mph gives 10 ×
        /// 2.23693629 ≈ 22.37. If Feet is not a base unit, 30 ft to Yards gives 30 × 1.0936133 /
        /// 3.2808399 ≈ 10.
        /// </summary>
        public static double? Convert(this LaunchDataDisplayUnit sourceUnit, LaunchDataDisplayUnit targetUnit, double? value)
        {
            // Null input and same-unit conversions are returned unchanged, without any attribute
            // lookup.
            if (value == null || value == double.NaN || sourceUnit == targetUnit)
            {
                return value;
            }

            // Only units of the same LaunchDataUnitType can be converted; for example, Meters to
            // Degrees throws.
            if (!IsSameUnitType(sourceUnit, targetUnit))
            {
                throw new System.InvalidOperationException($"Cannot convert {sourceUnit.GetUnitType()} to {targetUnit.GetUnitType()}");
            }

            var coefficient = targetUnit.GetCoefficient();
            if (!sourceUnit.IsBaseUnit())
            {
                coefficient /= sourceUnit.GetCoefficient();
            }
            else
            {
                coefficient *= sourceUnit.GetCoefficient();
            }

            return value * coefficient;
        }

        /// <summary>
        /// Same algorithm as the double overload, with each double coefficient cast to decimal
        /// before multiplying.
        /// </summary>
        public static decimal? Convert(this LaunchDataDisplayUnit sourceUnit, LaunchDataDisplayUnit targetUnit, decimal? value)
        {
            if (value == null || sourceUnit == targetUnit)
            {
                return value;
            }

            if (!IsSameUnitType(sourceUnit, targetUnit))
            {
                throw new System.InvalidOperationException($"Cannot convert {sourceUnit.GetUnitType()} to {targetUnit.GetUnitType()}");
            }

            var coefficient = (decimal)targetUnit.GetCoefficient();
            if (!sourceUnit.IsBaseUnit())
            {
                coefficient /= (decimal)sourceUnit.GetCoefficient();
            }
            else
            {
                coefficient *= (decimal)sourceUnit.GetCoefficient();
            }            

            return value * coefficient;
        }
    }
}
