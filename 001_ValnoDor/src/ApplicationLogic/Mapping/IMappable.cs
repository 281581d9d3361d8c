/*
 * Contract for copying a source into a target; target defaults to null, and TSource is
 * contravariant.
 */
namespace ValnoDor.ApplicationLogic.Mapping
{
    public interface IMappable<in TSource, TTarget> where TTarget: class
    {
        void Map(TSource source, TTarget target = null);
    }
}
