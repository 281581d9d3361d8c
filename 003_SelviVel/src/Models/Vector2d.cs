/*
 * Holds a two-component vector with nullable coordinates, so a missing axis stays null.
 */
namespace SelviVel.Models
{
    public class Vector2d
    {
        public double? X { get; set; }

        public double? Y { get; set; }
    }
}
