/*
 * Same as EntityBase, except AvailableOnline starts null instead of false.
 */
namespace ValnoDor.Models.Entities
{
    public class LocalSettingsBase : EntityBase
    {
        public LocalSettingsBase()
        {
            AvailableLocal = true;
            AvailableOnline = null;
        }
    }
}
