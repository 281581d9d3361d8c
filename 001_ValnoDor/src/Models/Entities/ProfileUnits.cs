/*
 * UnitSettings plus a shoe-size unit, used for profile values.
 */
namespace ValnoDor.Models.Entities
{
    public class ProfileUnits : UnitSettings
    {
        #region Properties
        public ShoeSizeUnit ShoeSizeUnit { get; set; }
        #endregion
    }
}
