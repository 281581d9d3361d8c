/*
 * Declares a generic class restricted to value types, with no members.
 */
namespace ValnoDor.ApplicationLogic.Helpers
{
    public class DelimitedValue<T> where T:struct
    {
    }
}
