/*
 * Converts laterality between the entity and API enums. Every value other than Left maps to Right,
 * including undefined numbers.
 */
using ValnoDor.Models.Entities;

namespace ValnoDor.Models.CALDAVIKApi
{
    public static class LeftRightExt
    {
        public static LeftRightCore ToCore(this LeftRight leftRight)
        {
            switch (leftRight)
            {
                case LeftRight.Left:
                    return LeftRightCore.Left;
                default:
                    return LeftRightCore.Right;
            }
        }

        public static LeftRight ToBase(this LeftRightCore leftRight)
        {
            switch (leftRight)
            {
                case LeftRightCore.Left:
                    return LeftRight.Left;
                default:
                    return LeftRight.Right;
            }
        }
    }
}
