/*
 * Gives the validity of each licensed feature, one IsValidInfo per feature.
 */
namespace SelviVel.Models
{
    public class LicensedFeatures
    {
        public IsValidInfo Tps { get; set; }

        public IsValidInfo TpsVideo { get; set; }
    }
}
