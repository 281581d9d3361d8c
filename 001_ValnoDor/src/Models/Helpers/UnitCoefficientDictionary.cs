/*
 * Static tables of factors converting from newtons and from millimeters to other units, plus
 * short-name and applicability helpers.
 */
using ValnoDor.Models.Chart;
using ValnoDor.Models.Entities;
using System.Collections.Generic;

namespace ValnoDor.Models.Helpers
{
    public static class UnitCoefficientDictionary
    {
        /// <summary>
        /// Multiply a newton value by these: 100 N gives about 10.19 kg or 22.48 lb; Percents maps
        /// to 1, leaving the value unchanged.
        /// </summary>
        public static Dictionary<ForceUnit, double> ForceUnitCoefficient { get; } = new Dictionary<ForceUnit, double>
        {
            { ForceUnit.Kilograms, 0.1019367991845056 },
            { ForceUnit.Newtons, 1 },
            { ForceUnit.Pounds, 0.224808943 },
            { ForceUnit.Percents, 1 }
        };

        /// <summary>
        /// Factors from millimeters: 10 mm gives 1 cm or about 0.39 in.
        /// </summary>
        public static Dictionary<DistanceUnit, double> DistanceUnitCoefficient { get; } = new Dictionary<DistanceUnit, double>
        {
            { DistanceUnit.Centimeters, .1 },
            { DistanceUnit.Inches, 0.0393700787 },
            { DistanceUnit.Millimeters, 1 },
        };

        public static string GetUnitShortName(object unit)
        {
            return Enums.GetDescription(unit);
        }

        /// <summary>
        /// True only for Fx, Fy and Fz.
        /// </summary>
        public static bool ForceUnitCoefficientApplies(Enums.AllTypes type)
        {
            return type == Enums.AllTypes.Fx || type == Enums.AllTypes.Fy || type == Enums.AllTypes.Fz;
        }


    }
}
