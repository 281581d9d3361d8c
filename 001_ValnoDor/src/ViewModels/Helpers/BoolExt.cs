/*
 * Extension method Not returns the negated bool, usable in chained expressions.
 */
namespace ValnoDor.ViewModels
{
    public static class BoolExt
    {
        public static bool Not(this bool value) => !value;
    }
}
