/*
 * Holds the camera's horizontal and vertical projection angles as floats.
 */
namespace SelviVel.Models
{
    public class CameraProjectionAngles
    {
        public float Horizontal { get; set; }

        public float Vertical { get; set; }
    }
}
