/*
 * Attribute for fields or properties that tags them with a LaunchDataUnitType, fixed when the
 * attribute is constructed.
 */
using System;
using SelviVel.Dictionaries;

namespace SelviVel.InternalLogic.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    internal class UnitTypeAttribute : Attribute
    {
        public UnitTypeAttribute(LaunchDataUnitType unitType)
        {
            UnitType = unitType;
        }

        public LaunchDataUnitType UnitType { get; }
    }
}
