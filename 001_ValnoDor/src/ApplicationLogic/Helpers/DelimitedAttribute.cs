/*
 * Declares a property attribute that carries a delimiter string and an item type.
 */
using System;

namespace ValnoDor.ApplicationLogic.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DelimitedAttribute : Attribute
    {
        public string Delimiter { get; set; }
        public Type ItemType { get; set; }
    }
}
