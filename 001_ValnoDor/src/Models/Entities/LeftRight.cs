/*
 * Local side enum with Unknown 0, Left 1 and Right 2, so its numbers differ from LeftRightCore's
 * Right 0 and Left 1.
 */
namespace ValnoDor.Models.Entities
{
    public enum LeftRight
    {
        Unknown,

        Left,

        Right
    }
}
