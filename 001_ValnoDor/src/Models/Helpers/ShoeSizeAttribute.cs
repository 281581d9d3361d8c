/*
 * Attaches one size in each of the EU, US and UK systems to an enum field, once per field and not
 * inherited.
 */
using System;

namespace ValnoDor.Models.Helpers
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class ShoeSizeAttribute : Attribute
    {
        public ShoeSizeAttribute(double eU, double uS, double uK)
        {
            EU = eU;
            US = uS;
            UK = uK;
        }

        public double EU { get; }
        public double US { get; }
        public double UK { get; }
    }
}
