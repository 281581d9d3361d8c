/*
 * API-side gender with explicit values Male 0 and Female 1; unlike Entities.Gender it has no
 * Unspecified member.
 */
namespace ValnoDor.Models.CALDAVIKApi
{
    public enum GenderCore
    {
        Male = 0,
        Female = 1,
    }
}
