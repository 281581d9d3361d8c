/*
 * Converts gender values between the app's entity enum and the API enum. Every value other than
 * Female maps to Male, including undefined numbers.
 */
namespace ValnoDor.Models.CALDAVIKApi
{
    public static class GenderExt
    {
        public static GenderCore ToCore(this Entities.Gender gender)
        {
            switch (gender)
            {
                case Entities.Gender.Female:
                    return GenderCore.Female;
                default:
                    return GenderCore.Male;
            }
        }

        /// <summary>
        /// This normalizes an API value rather than converting it. For example, (GenderCore)7 falls
        /// to the default case and returns Male.
        /// </summary>
        public static GenderCore ToCore(this GenderCore gender)
        {
            switch (gender)
            {
                case GenderCore.Female:
                    return GenderCore.Female;
                default:
                    return GenderCore.Male;
            }
        }

        public static Entities.Gender ToBase(this GenderCore gender)
        {
            switch (gender)
            {
                case GenderCore.Female:
                    return Entities.Gender.Female;
                default:
                    return Entities.Gender.Male;
            }
        }
    }
}
