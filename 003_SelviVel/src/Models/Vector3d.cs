/*
 * Holds a three-component vector with nullable coordinates, so a missing axis stays null.
 */
namespace SelviVel.Models
{
    public class Vector3d
    {
        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Z { get; set; }
    }
}
