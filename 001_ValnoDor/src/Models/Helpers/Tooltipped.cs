/*
 * Wraps a value with optional tooltip text; equality uses both, ordering uses only the value.
 */
using System;
using System.Collections.Generic;

namespace ValnoDor.Models.Helpers
{
    public class Tooltipped<T1> : ITooltipped<T1>, IComparable<T1>, IComparable
    {
        public Tooltipped(T1 value)
        {
            Value = value;
        }

        public Tooltipped(T1 value, string toolTip)
        {
            Value = value;
            Tooltip = toolTip;
        }

        public T1 Value { get; set; }
        public string Tooltip { get; set; }

        public int CompareTo(T1 other)
        {
            // A null Value, or one not implementing IComparable, throws NullReferenceException
            // here.
            return (Value as IComparable).CompareTo(other);
        }

        public int CompareTo(object obj)
        {
            // Anything not of type T1, including another Tooltipped<T1>, is compared as
            // default(T1).
            return CompareTo((obj is T1 ? (T1)obj : default));
        }

        public override bool Equals(object obj)
        {
            // Two wrappers with the same value but different tooltips are not equal.
            return obj is Tooltipped<T1> tooltipped &&
                   EqualityComparer<T1>.Default.Equals(Value, tooltipped.Value) &&
                   Tooltip == tooltipped.Tooltip;
        }

        public override int GetHashCode()
        {
            // Combines the same two members that Equals checks, so equal wrappers hash alike.
            var hashCode = -1674448566;
            hashCode = hashCode * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(Value);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Tooltip);
            return hashCode;
        }
    }
}
