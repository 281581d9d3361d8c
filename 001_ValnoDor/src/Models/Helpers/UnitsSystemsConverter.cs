/*
 * Converts heights and weights between metric values (centimeters, kilograms) and display units,
 * and builds lazily cached tables of height labels. The instance methods fill their dictionary on
 * the first call and return that same dictionary afterwards; the static methods convert or format
 * single values with invariant culture, so decimals use a period whatever the current culture.
 */
using ValnoDor.Models.Entities;
using System;
using System.Collections.Generic;

namespace ValnoDor.Models.Helpers
{
    public class UnitsSystemsConverter
    {
        private readonly Dictionary<double, string> _heightImperial = new Dictionary<double, string>();
        private readonly Dictionary<double, string> _heightMetric = new Dictionary<double, string>();

        public Dictionary<double, string> GetImperialHeights()
        {
            // An empty dictionary marks the table as unbuilt. Steps of 1.27 cm (half an inch) from
            // 129.54 cm (51 in) while below 250 cm give 95 entries; keys are rounded to two
            // decimals because repeated addition drifts.
            if (_heightImperial.Count == 0)
                for (var i = 129.54d; i < 250d; i += 1.27d)
                    _heightImperial.Add(Math.Round(i, 2), GetHeightString(i, DistanceUnit.Inches) ?? "");

            return _heightImperial;
        }

        public Dictionary<double, string> GetMetricHeights()
        {
            // Whole centimeters from 130 to 249, 120 entries.
            if (_heightMetric.Count == 0)
                for (var i = 130; i < 250; i++) _heightMetric.Add(i, GetHeightString(i, DistanceUnit.Centimeters) ?? "");

            return _heightMetric;
        }

        public static string GetHeightString(double valueInCm, DistanceUnit targetUnit)
        {
            switch (targetUnit)
            {
                case DistanceUnit.Centimeters:
                    return FormattableString.Invariant($"{valueInCm} {targetUnit.GetDescription()}");
                case DistanceUnit.Inches:
                    var inches = 2.54;
                    var feet = inches * 12;

                    // Splits into whole feet of 30.48 cm and leftover inches to one decimal: 180
                    // cm gives 5 ft with 27.6 cm left, shown as 5′ 10.9″.
                    var ft = (int)(valueInCm / feet);
                    var inc = Math.Round(valueInCm % feet / inches, 1);
                    return FormattableString.Invariant($"{ft}′ {inc}″");
                case DistanceUnit.Millimeters:
                    // Input is centimeters, so millimeters multiply by 10.
                    return FormattableString.Invariant($"{valueInCm * 10} {targetUnit.GetDescription()}");
                default:
                    return FormattableString.Invariant($"{valueInCm} {targetUnit.GetDescription()}");
            }
        }

        public static string GetWeightString(double valueInKg, ForceUnit targetUnit)
        {
            switch (targetUnit)
            {
                case ForceUnit.Kilograms:
                    return FormattableString.Invariant($"{valueInKg} {targetUnit.GetDescription()}");
                case ForceUnit.Newtons:
                    // Unlike GetWeight, the pound value here is not rounded.
                    return FormattableString.Invariant($"{valueInKg * 9.81} {targetUnit.GetDescription()}");
                case ForceUnit.Pounds:
                    return FormattableString.Invariant($"{valueInKg * 2.20462262} {targetUnit.GetDescription()}");
                default:
                    return FormattableString.Invariant($"{valueInKg} {targetUnit.GetDescription()}");
            }
        }

        public static double GetWeight(double valueInKg, ForceUnit targetUnit)
        {
            switch (targetUnit)
            {
                case ForceUnit.Kilograms:
                    return valueInKg;
                case ForceUnit.Newtons:
                    return valueInKg * 9.81;
                case ForceUnit.Pounds:
                    // Only pounds are rounded, to two decimals: 70 kg gives 154.32 lb and about
                    // 686.7 N.
                    return Math.Round(valueInKg * 2.20462262, 2);
                default:
                    return valueInKg;
            }
        }

        public static double GetMetricHeight(double value, DistanceUnit sourceUnit)
        {
            switch (sourceUnit)
            {
                case DistanceUnit.Centimeters:
                    return value;
                case DistanceUnit.Inches:
                    // Returns centimeters, the unit GetHeightString expects.
                    return value * 2.54;
                case DistanceUnit.Millimeters:
                    return value / 10;
                default:
                    return value;
            }
        }

        public static double GetMetricWeight(double value, ForceUnit sourceUnit)
        {
            switch (sourceUnit)
            {
                case ForceUnit.Kilograms:
                    return value;
                case ForceUnit.Newtons:
                    return value / 9.81;
                case ForceUnit.Pounds:
                    // Rounded to two decimals, so 154.32 lb comes back as 70 kg.
                    return Math.Round(value / 2.20462262, 2);
                default:
                    return value;
            }
        }
    }
}
