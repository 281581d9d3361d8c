/*
 * Field attribute that holds a unit name and a coefficient. The one-argument constructor marks a
 * base unit and keeps the coefficient at 1; the other sets the coefficient and leaves IsBaseUnit
 * false.
 */
using System;

namespace SelviVel.InternalLogic.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class UnitAttribute : Attribute
    {
        public UnitAttribute(string name)
        {
            Name = name;
            IsBaseUnit = true;
        }

        public UnitAttribute(string name, double coefficient)
        {
            Name = name;
            Coefficient = coefficient;
        }

        public string Name { get; }
        public double Coefficient { get; } = 1;
        public bool IsBaseUnit { get; }
        public int SmallerUnit { get; set; }
    }
}
