/*
 * Unit systems whose Description labels list their distance and weight units: cm, kg and in, lbs.
 */
using System.ComponentModel;

namespace ValnoDor.Models.Entities
{
    public enum SystemOfUnits
    {
        [Description("cm, kg")]
        Metric,
        [Description("in, lbs")]
        Imperial
    }
}
