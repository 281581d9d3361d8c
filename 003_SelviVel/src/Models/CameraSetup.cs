/*
 * Builds the object tree for camera setup. CameraSetup groups the camera, snapshot and video clip
 * settings. Camera nests the active profile, a capturing flag, exposure settings and a
 * calibration. The calibration splits into intrinsic and extrinsic parameters, each with a
 * definition and creator string. CameraInfo events carry this tree as their InfoData.
 */
namespace SelviVel.Models
{
    #region Camera Setup
    /// <summary>
    /// This is the root of the tree. Each branch is a reference type, so it stays null unless it is
    /// set.
    /// </summary>
    public class CameraSetup
    {
        public Camera Camera { get; set; }

        public Snapshots Snapshots { get; set; }

        public VideoClipRecording VideoClipRecording { get; set; }
    }

    public class Camera
    {
        public string ActiveProfile { get; set; }

        public bool IsCapturing { get; set; }

        public GeneralSettings GeneralSettings { get; set; }

        public Calibration Calibration { get; set; }
    }

    public class GeneralSettings
    {
        public int AutoExposureBias { get; set; }

        public string AutoExposureMethod { get; set; }
    }

    public class Calibration
    {
        public string Model { get; set; }

        public CalibrationParameters Parameters { get; set; }
    }

    public class CalibrationParameters
    {
        public Intrinsic Intrinsic { get; set; }

        public Extrinsic Extrinsic { get; set; }
    }

    /// <summary>
    /// Intrinsic values use double arrays, unlike the float arrays of CameraParameters, so the two
    /// shapes are not interchangeable without converting. BaseSize is a separate width and height
    /// pair.
    /// </summary>
    public class Intrinsic
    {
        public string Definition { get; set; }

        public string Creator { get; set; }

        public BaseSize BaseSize { get; set; }

        public double[] FocalLength { get; set; }

        public double[] PrincipalPoint { get; set; }

        public double[] DistortionParameters { get; set; }
    }

    public class BaseSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Extrinsic
    {
        public string Definition { get; set; }

        public string Creator { get; set; }

        public double[] Rotation { get; set; }

        public double[] Translation { get; set; }
    }

    public class Snapshots
    {
        public bool IsEnabled { get; set; }

        public int Quality { get; set; }
    }

    /// <summary>
    /// Preroll and Postrecording are nullable, so an absent value stays distinct from zero. Both
    /// frame rates are kept as strings, not numbers.
    /// </summary>
    public class VideoClipRecording
    {
        public bool IsEnabled { get; set; }

        public bool AutoTriggeredClips { get; set; }

        public double? Preroll { get; set; }

        public double? Postrecording { get; set; }

        public string RecordingFramerate { get; set; }

        public string PlaybackFramerate { get; set; }
    }
    #endregion

}
