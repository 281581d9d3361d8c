/*
 * Holds camera calibration numbers as float arrays, one array per parameter group. Creator is a
 * string array. The code sets no length for any array.
 */
namespace SelviVel.Models
{
    public class CameraParameters
    {
        public float[] FocalLength { get; set; }

        public string[] Creator { get; set; }

        public float[] PrincipalPoint { get; set; }

        public float[] Translation { get; set; }

        public float[] Rotation { get; set; }

        public float[] DistortionParameters { get; set; }
    }
}
