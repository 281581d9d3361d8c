/*
 * Local gender with Unspecified as 0, so default(Gender) is Unspecified; Male is 1 and Female 2,
 * unlike GenderCore.
 */
namespace ValnoDor.Models.Entities
{
    public enum Gender
    {
        Unspecified,

        Male,

        Female
    }
}
