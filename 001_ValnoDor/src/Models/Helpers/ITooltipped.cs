/*
 * Pairs a read-only value with tooltip text; T is covariant, so an ITooltipped of a derived type
 * can serve as one of its base type.
 */
namespace ValnoDor.Models.Helpers
{
    public interface ITooltipped<out T>
    {
        T Value { get; }
        string Tooltip { get; }
    }
}
