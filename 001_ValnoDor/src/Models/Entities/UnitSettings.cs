/*
 * Force and distance unit choices stored one-to-one with LocalSettings. Id is not
 * database-generated but is the foreign key, so each row takes the Id of its LocalSettings.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ValnoDor.Models.Entities
{
    public class UnitSettings : LocalSettingsBase
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey("LocalSettings")]
        public int Id { get; set; }

        #region Navigation Properties
        public virtual LocalSettings LocalSettings { get; set; }
        #endregion

        #region Properties
        public ForceUnit ForceUnit { get; set; }
        public DistanceUnit DistanceUnit { get; set; }
        #endregion
    }
}
