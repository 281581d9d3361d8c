/*
 * Distance units whose Description attributes hold the short labels cm, in and mm, numbered 0, 1,
 * 2 in declared order.
 */
using System.ComponentModel;

namespace ValnoDor.Models.Entities
{
    public enum DistanceUnit
    {
        [Description("cm")]
        Centimeters,

        [Description("in")]
        Inches,

        [Description("mm")]
        Millimeters
    }
}
