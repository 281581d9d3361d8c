/*
 * Attribute, allowed only on properties, that stores a name and a LaunchDataBaseUnit fixed at
 * construction, plus an optional format string that can be set later.
 */
using System;
using SelviVel.Dictionaries;

namespace SelviVel.InternalLogic.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class LaunchDataAttribute : Attribute
    {
        public LaunchDataAttribute(string name, LaunchDataBaseUnit unit)
        {
            Name = name;
            Unit = unit;
        }

        public string Name { get; }
        public LaunchDataBaseUnit Unit { get; }
        public string StringFormat { get; set; }
    }
}
