/*
 * API-side side enum with Right 0 and Left 1; a direct numeric cast to Entities.LeftRight gives
 * wrong sides.
 */
namespace ValnoDor.Models.CALDAVIKApi
{
    public enum LeftRightCore
    {
        Right = 0,
        Left = 1
    }
}
