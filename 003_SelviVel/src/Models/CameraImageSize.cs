/*
 * Holds the width and height of an image as reported by the camera.
 */
namespace SelviVel.Models
{
    public class CameraImageSize
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
