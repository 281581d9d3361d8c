/*
 * Enumerates force plate models. Each member carries a DefaultValue model code and a
 * ForcePlateSize attribute giving plate size and sensor spacing. IsTypeGroup is set exactly on the
 * members whose names end in an underscore. Code reading these attributes by reflection can derive
 * a plate's geometry from the chosen enum value.
 */
using System.ComponentModel;

namespace ValnoDor.Models
{
    public enum ForcePlateType
    {
        /// <summary>
        /// Size minus sensor spacing is 500 - 420 = 80 on X and 600 - 520 = 80 on Y.
        /// </summary>
        [DefaultValue("9260AA6")]
        [ForcePlateSize(SizeX = 500, SizeY = 600, SensorSpacingX = 420, SensorSpacingY = 520)]
        Kistler9260AA6,

        /// <summary>
        /// Same X as the model above, but Y is 298.5 with spacing 218.5, so the Y difference stays
        /// 80.
        /// </summary>
        [DefaultValue("9260AA3")]
        [ForcePlateSize(SizeX = 500, SizeY = 298.500, SensorSpacingX = 420, SensorSpacingY = 218.500)]
        Kistler9260AA3,

        [DefaultValue("9281EA")]
        [ForcePlateSize(SizeX = 600, SizeY = 400, SensorSpacingX = 400, SensorSpacingY = 240, IsTypeGroup = true)]
        Kistler9281E_,

        [DefaultValue("9285BA")]
        [ForcePlateSize(SizeX = 600, SizeY = 400, SensorSpacingX = 400, SensorSpacingY = 240, IsTypeGroup = true)]
        Kistler9285BA_,

        [DefaultValue("9286B")]
        [ForcePlateSize(SizeX = 600, SizeY = 400, SensorSpacingX = 550, SensorSpacingY = 350, IsTypeGroup = true)]
        Kistler9286B_,

        [DefaultValue("Z20565")]
        [ForcePlateSize(SizeX = 900, SizeY = 600, SensorSpacingX = 700, SensorSpacingY = 420)]    //NOTE: duplicate
        KistlerZ20565,

        /// <summary>
        /// Its geometry matches KistlerZ20565 exactly, differing only in IsTypeGroup, so size alone
        /// cannot tell the two apart.
        /// </summary>
        [DefaultValue("9287CA")]
        [ForcePlateSize(SizeX = 900, SizeY = 600, SensorSpacingX = 700, SensorSpacingY = 420, IsTypeGroup = true)]   //NOTE: duplicate
        Kistler9287C_,

        /// <summary>
        /// Its geometry is identical to Kistler9281E_ and Kistler9285BA_.
        /// </summary>
        [DefaultValue("9253B11")]
        [ForcePlateSize(SizeX = 600, SizeY = 400, SensorSpacingX = 400, SensorSpacingY = 240, IsTypeGroup = true)]   //NOTE: duplicate
        Kistler9253B_
    }
}
