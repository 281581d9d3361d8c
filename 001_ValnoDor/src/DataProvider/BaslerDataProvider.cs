/*
 * Opens a Basler GigE camera, configures its region, packet timing, free-run rate, timestamp
 * chunks, pixel format and exposure, and forwards each grabbed image through ImageGrabbed together
 * with a caller-supplied object. The constructor finds and configures the camera, then subscribes
 * to the stream grabber and to the current user's camera-setting changes. Start begins grabbing
 * and applies image flipping. Close undoes both subscriptions, stops grabbing and closes the
 * camera, so calls are expected in the order constructor, Start, Close.
 */
using Basler.Pylon;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic;
using System;
using System.Linq;

namespace ValnoDor.DataProvider
{
    /// <summary>
    /// T is any object the caller chooses; it is handed back unchanged with every grabbed image, so
    /// one handler can tell several providers apart.
    /// </summary>
    public class BaslerDataProvider<T>
    {
        #region Properties
        private Camera _camera;
        public Action<ImageGrabbedEventArgs, T> ImageGrabbed { get; set; }
        private readonly T _obj;

        /// <summary>
        /// These are defaults only; the constructor overwrites both readonly fields with its width
        /// and height arguments before writing them to the camera.
        /// </summary>
        public readonly int Width = 816;
        public readonly int Height = 410;
        #endregion
        #region Constructor
        public BaslerDataProvider(T obj, string serialNumber = null, int width = 816, int height = 410)
        {
            var user = IoC.Get<AuthenticatableUser>();

            // Find Camera
            FindCamera(serialNumber);

            // Update Vars
            _obj = obj;
            Width = width;
            Height = height;

            // Open Camera
            _camera.CameraOpened += Configuration.AcquireContinuous;
            // The handler is attached before Open so that the library's continuous-acquisition
            // configuration runs as part of opening.
            _camera.Open();

            user.Settings
                .CameraSettingsChanged += CameraSettingsChanged;

            // Set camera options...
            // Set the center
            _camera.Parameters[PLGigECamera.CenterY].SetValue(true);
            _camera.Parameters[PLGigECamera.CenterX].SetValue(true);

            // Region of interest
            _camera.Parameters[PLGigECamera.Width].SetValue(Width);
            _camera.Parameters[PLGigECamera.Height].SetValue(Height);

            // Set camera spec
            _camera.Parameters[PLGigECamera.GevSCPSPacketSize].SetValue(4000);
            _camera.Parameters[PLGigECamera.GevSCPD].SetValue(1);

            // Set the standby frequency
            _camera.Parameters[PLGigECamera.SyncFreeRunTimerEnable].SetValue(true);
            _camera.Parameters[PLGigECamera.SyncFreeRunTimerTriggerRateAbs].SetValue(200);
            // The free-run timer values written above take effect only once this update command is
            // executed.
            _camera.Parameters[PLGigECamera.SyncFreeRunTimerUpdate].Execute();

            // Chunk mode attaches the camera timestamp to each image. Start resets that counter.
            // ChunkEnable applies to the selected chunk, so the timestamp is selected first.
            _camera.Parameters[PLGigECamera.ChunkModeActive].SetValue(true);
            _camera.Parameters[PLGigECamera.ChunkSelector].SetValue(PLGigECamera.ChunkSelector.Timestamp);
            _camera.Parameters[PLGigECamera.ChunkEnable].SetValue(true);

            // Set camera format.
            _camera.Parameters[PLGigECamera.PixelFormat].TrySetValue(PLCamera.PixelFormat.BayerBG8);

            // Set the exposure time.
            _camera.Parameters[PLGigECamera.ExposureTimeRaw].SetValue(4900);

            // Subscribe to events
            _camera.StreamGrabber.ImageGrabbed += StreamGrabber_ImageGrabbed;
        }

        /// <summary>
        /// A given serial number is used directly, without checking that the device is reachable.
        /// Otherwise the first GigE device reporting Ok accessibility is chosen, and failure throws
        /// a message that tells devices seen but busy apart from no devices at all.
        /// </summary>
        private void FindCamera(string serialNumber)
        {
            if (!string.IsNullOrWhiteSpace(serialNumber))
            {
                _camera = new Camera(serialNumber);
                return;
            }

            var availableDevices = CameraFinder.Enumerate(DeviceType.GigE);
            var camera = availableDevices.FirstOrDefault(x => CameraFinder.GetDeviceAccessibilityInfo(x) == DeviceAccessibilityInfo.Ok);
            if (camera == null)
            {
                if (availableDevices.Count > 0)
                {
                    throw new Exception($"{availableDevices.Count} camera(s) found but none was reachable. \n" +
                                        $"Close any other application that might use the camera. \n" +
                                        $"Disconnect and reconnect camera again and wait about 20 seconds before next attempt.");
                }
                throw new Exception("No matching camera found");
            }
            _camera = new Camera(camera.GetValueOrDefault("SerialNumber", null));
        }
        #endregion

        /// <summary>
        /// Runs when the user's settings change. It is ignored for null settings or a closed
        /// camera, and both flip flags are rewritten when either one differs from the camera.
        /// </summary>
        private void CameraSettingsChanged(object sender, Models.Entities.NewCameraSettings settings)
        {
            if (settings == null || !_camera.IsOpen) return;

            if (_camera.Parameters[PLGigECamera.ReverseX].GetValue() != settings.ReverseCameraInputHorizontally ||
                _camera.Parameters[PLGigECamera.ReverseY].GetValue() != settings.ReverseCameraInputVertically)
            {
                _camera.Parameters[PLGigECamera.ReverseX].SetValue(settings.ReverseCameraInputHorizontally);
                _camera.Parameters[PLGigECamera.ReverseY].SetValue(settings.ReverseCameraInputVertically);
            }
        }

        private void StreamGrabber_ImageGrabbed(object sender, ImageGrabbedEventArgs e) => ImageGrabbed?.Invoke(e, _obj);

        /// <summary>
        /// The grab handler is detached first so no image is forwarded while grabbing stops; the
        /// grabber is stopped before the camera is closed.
        /// </summary>
        public void Close()
        {
            _camera.StreamGrabber.ImageGrabbed -= StreamGrabber_ImageGrabbed;

            IoC.Get<AuthenticatableUser>()
               .Settings
               .CameraSettingsChanged -= CameraSettingsChanged;

            // Stop imaging
            _camera.StreamGrabber.Stop();

            // Close
            _camera.Close();
        }

        public void Start()
        {
            // Because the grab loop is provided by the stream grabber, ImageGrabbed fires on the
            // grabber's own thread rather than on the caller's thread.
            _camera.StreamGrabber.Start(GrabStrategy.LatestImages, GrabLoop.ProvidedByStreamGrabber);

            // Trigger chunk information - activate for both boards
            _camera.Parameters[PLGigECamera.GevTimestampControlLatchReset].Execute();

            var user = IoC.Get<AuthenticatableUser>();

            // Set reverse orientation
            _camera.Parameters[PLGigECamera.ReverseY].SetValue(user.Settings.ReverseCameraInputVertically);
            _camera.Parameters[PLGigECamera.ReverseX].SetValue(user.Settings.ReverseCameraInputHorizontally);
        }
    }
}
