/*
 * Pairs a calibration model name with its numeric camera parameters.
 */
namespace SelviVel.Models
{
    public class CameraCalibration
    {
        public CameraParameters Parameters { get; set; }

        public string Model { get; set; }
    }
}
