// Stand-in for the Basler pylon camera SDK (assembly Basler.Pylon), which no package registry here
// serves: only the members BaslerDataProvider and LiveCore call. One simulated GigE camera grabs
// synthetic 8-bit Bayer BG frames of a moving pattern at its free-run rate, each with a chunk
// timestamp in 125 MHz ticks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Basler.Pylon
{
    public enum DeviceType { GigE }

    public enum DeviceAccessibilityInfo { Ok, Opened }

    public enum GrabStrategy { LatestImages }

    public enum GrabLoop { ProvidedByStreamGrabber }

    public interface ICameraInfo
    {
        string GetValueOrDefault(string key, string defaultValue);
    }

    internal class CameraInfo : Dictionary<string, string>, ICameraInfo
    {
        public string GetValueOrDefault(string key, string defaultValue)
        {
            return TryGetValue(key, out var value) ? value : defaultValue;
        }
    }

    public static class CameraFinder
    {
        internal const string SerialNumber = "20000001";
        internal static readonly HashSet<string> OpenSerials = new HashSet<string>();

        /// <summary>
        /// This stub ignores the device type and always lists one camera with a fixed serial
        /// number, whereas pylon lists the devices it actually finds.
        /// </summary>
        public static List<ICameraInfo> Enumerate(DeviceType deviceType)
        {
            return new List<ICameraInfo> { new CameraInfo { ["SerialNumber"] = SerialNumber } };
        }

        /// <summary>
        /// Reports Opened only for a serial opened by a Camera in this process. Pylon asks the
        /// device itself, so an open from another process counts there as well.
        /// </summary>
        public static DeviceAccessibilityInfo GetDeviceAccessibilityInfo(ICameraInfo info)
        {
            lock (OpenSerials)
                return OpenSerials.Contains(info.GetValueOrDefault("SerialNumber", null)) ? DeviceAccessibilityInfo.Opened : DeviceAccessibilityInfo.Ok;
        }
    }

    public static class Configuration
    {
        public static void AcquireContinuous(object sender, EventArgs e)
        {
            ((Camera)sender).Parameters[PLCamera.AcquisitionMode].SetValue("Continuous");
        }
    }

    public class ParameterName<T>
    {
        public ParameterName(string name) { Name = name; }

        public string Name { get; }
    }

    public sealed class PixelFormatName : ParameterName<string>
    {
        internal PixelFormatName() : base("PixelFormat") { }

        public string BayerBG8 { get { return "BayerBG8"; } }
    }

    public sealed class ChunkSelectorName : ParameterName<string>
    {
        internal ChunkSelectorName() : base("ChunkSelector") { }

        public string Timestamp { get { return "Timestamp"; } }
    }

    public static class PLCamera
    {
        public static readonly PixelFormatName PixelFormat = new PixelFormatName();
        internal static readonly ParameterName<string> AcquisitionMode = new ParameterName<string>("AcquisitionMode");
    }

    public static class PLGigECamera
    {
        public static readonly ParameterName<bool> CenterX = new ParameterName<bool>("CenterX"), CenterY = new ParameterName<bool>("CenterY"),
            SyncFreeRunTimerEnable = new ParameterName<bool>("SyncFreeRunTimerEnable"), ChunkModeActive = new ParameterName<bool>("ChunkModeActive"),
            ChunkEnable = new ParameterName<bool>("ChunkEnable"), ReverseX = new ParameterName<bool>("ReverseX"), ReverseY = new ParameterName<bool>("ReverseY");
        public static readonly ParameterName<long> Width = new ParameterName<long>("Width"), Height = new ParameterName<long>("Height"),
            GevSCPSPacketSize = new ParameterName<long>("GevSCPSPacketSize"), GevSCPD = new ParameterName<long>("GevSCPD"),
            SyncFreeRunTimerTriggerRateAbs = new ParameterName<long>("SyncFreeRunTimerTriggerRateAbs"), ExposureTimeRaw = new ParameterName<long>("ExposureTimeRaw");
        public static readonly ParameterName<object> SyncFreeRunTimerUpdate = new ParameterName<object>("SyncFreeRunTimerUpdate"),
            GevTimestampControlLatchReset = new ParameterName<object>("GevTimestampControlLatchReset");
        public static readonly ChunkSelectorName ChunkSelector = new ChunkSelectorName();
        public static readonly PixelFormatName PixelFormat = PLCamera.PixelFormat;
    }

    public static class PLGigEChunkData
    {
        public static readonly ParameterName<long> ChunkTimestamp = new ParameterName<long>("ChunkTimestamp");
    }

    public class Parameter<T>
    {
        private T _value;
        private bool _isSet;

        /// <summary>
        /// Raised when a value is written or a command is executed.
        /// </summary>
        internal event Action Changed;

        /// <summary>
        /// Gives default(T), that is false, 0 or null, for a parameter never written here, where
        /// pylon reads the camera's current value.
        /// </summary>
        public T GetValue() { return _value; }

        /// <summary>
        /// Returns defaultValue until the parameter is first written in this stub, while pylon
        /// returns the camera's value whenever the parameter is readable.
        /// </summary>
        public T GetValueOrDefault(T defaultValue) { return _isSet ? _value : defaultValue; }

        /// <summary>
        /// Stores any value and raises Changed, without the range or writability checks that make
        /// pylon's SetValue throw.
        /// </summary>
        public void SetValue(T value)
        {
            _value = value;
            _isSet = true;
            Changed?.Invoke();
        }

        /// <summary>
        /// Always succeeds in this stub, while pylon's TrySetValue returns false when the parameter
        /// cannot be written.
        /// </summary>
        public bool TrySetValue(T value)
        {
            SetValue(value);
            return true;
        }

        public void Execute() { Changed?.Invoke(); }
    }

    public class ParameterCollection
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public Parameter<bool> this[ParameterName<bool> name] { get { return Get(name); } }

        public Parameter<long> this[ParameterName<long> name] { get { return Get(name); } }

        public Parameter<string> this[ParameterName<string> name] { get { return Get(name); } }

        public Parameter<object> this[ParameterName<object> name] { get { return Get(name); } }

        internal Parameter<T> Get<T>(ParameterName<T> name)
        {
            lock (_parameters)
            {
                if (!_parameters.TryGetValue(name.Name, out var parameter))
                    _parameters[name.Name] = parameter = new Parameter<T>();
                return (Parameter<T>)parameter;
            }
        }
    }

    public class GrabResult
    {
        public object PixelData { get; internal set; }

        public ParameterCollection ChunkData { get; } = new ParameterCollection();
    }

    public class ImageGrabbedEventArgs : EventArgs
    {
        public GrabResult GrabResult { get; internal set; }
    }

    public class Camera
    {
        private const int SensorWidth = 1024, SensorHeight = 768;
        private readonly string _serialNumber;
        private readonly Stopwatch _timestampClock = Stopwatch.StartNew();
        private double _frameRate;

        public Camera(string serialNumber)
        {
            _serialNumber = serialNumber;
            StreamGrabber = new StreamGrabber(this);
            // The free-run rate written to SyncFreeRunTimerTriggerRateAbs applies from the update.
            Parameters[PLGigECamera.SyncFreeRunTimerUpdate].Changed += () => _frameRate = Parameters[PLGigECamera.SyncFreeRunTimerTriggerRateAbs].GetValue();
            Parameters[PLGigECamera.GevTimestampControlLatchReset].Changed += () => _timestampClock.Restart();
        }

        public event EventHandler<EventArgs> CameraOpened;

        public bool IsOpen { get; private set; }

        public ParameterCollection Parameters { get; } = new ParameterCollection();

        public StreamGrabber StreamGrabber { get; }

        public void Open()
        {
            lock (CameraFinder.OpenSerials)
                CameraFinder.OpenSerials.Add(_serialNumber);
            IsOpen = true;
            CameraOpened?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            StreamGrabber.Stop();
            IsOpen = false;
            lock (CameraFinder.OpenSerials)
                CameraFinder.OpenSerials.Remove(_serialNumber);
        }

        internal double FrameRate { get { return Parameters[PLGigECamera.SyncFreeRunTimerEnable].GetValue() ? _frameRate : 0; } }

        /// <summary>
        /// Reads out the region of interest of a sensor with a Bayer BG filter (blue on even rows
        /// and columns) over a pattern that drifts with time. ReverseX and ReverseY mirror the
        /// readout, so the Bayer order of the frame changes with them.
        /// </summary>
        internal GrabResult Grab(int frameNumber)
        {
            int width = (int)Parameters[PLGigECamera.Width].GetValueOrDefault(SensorWidth);
            int height = (int)Parameters[PLGigECamera.Height].GetValueOrDefault(SensorHeight);
            int offsetX = Parameters[PLGigECamera.CenterX].GetValue() ? (SensorWidth - width) / 2 : 0;
            int offsetY = Parameters[PLGigECamera.CenterY].GetValue() ? (SensorHeight - height) / 2 : 0;
            bool reverseX = Parameters[PLGigECamera.ReverseX].GetValue(), reverseY = Parameters[PLGigECamera.ReverseY].GetValue();
            var pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                int sy = offsetY + (reverseY ? height - 1 - y : y);
                for (int x = 0; x < width; x++)
                {
                    int sx = offsetX + (reverseX ? width - 1 - x : x);
                    int site = (sy & 1) * 2 + (sx & 1);
                    pixels[y * width + x] = (byte)(site == 0 ? sx + frameNumber * 4 : site == 3 ? sy + frameNumber * 2 : (sx + sy) / 2);
                }
            }

            var result = new GrabResult { PixelData = pixels };
            if (Parameters[PLGigECamera.ChunkModeActive].GetValue() && Parameters[PLGigECamera.ChunkEnable].GetValue()
                && Parameters[PLGigECamera.ChunkSelector].GetValue() == PLGigECamera.ChunkSelector.Timestamp)
                result.ChunkData[PLGigEChunkData.ChunkTimestamp].SetValue((long)(_timestampClock.Elapsed.TotalSeconds * 125000000));
            return result;
        }

        internal bool Continuous { get { return Parameters[PLCamera.AcquisitionMode].GetValue() == "Continuous"; } }
    }

    public class StreamGrabber
    {
        private readonly Camera _camera;
        private Thread _thread;
        private volatile bool _grabbing;

        internal StreamGrabber(Camera camera) { _camera = camera; }

        public event EventHandler<ImageGrabbedEventArgs> ImageGrabbed;

        /// <summary>
        /// Frames are due at the camera's free-run rate. With LatestImages, frames that fell due
        /// while a handler ran are skipped; without continuous acquisition one frame is grabbed.
        /// </summary>
        public void Start(GrabStrategy strategy, GrabLoop grabLoop)
        {
            // Both arguments are ignored in this stub, and the loop always runs on its own
            // background thread.
            _grabbing = true;
            _thread = new Thread(() =>
            {
                var clock = Stopwatch.StartNew();
                int frame = -1;
                while (_grabbing)
                {
                    double rate = _camera.FrameRate;
                    if (rate <= 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    frame = Math.Max(frame + 1, (int)(clock.Elapsed.TotalSeconds * rate));
                    int wait = (int)((frame / rate - clock.Elapsed.TotalSeconds) * 1000);
                    if (wait > 0)
                        Thread.Sleep(wait);
                    if (!_grabbing)
                        break;
                    ImageGrabbed?.Invoke(this, new ImageGrabbedEventArgs { GrabResult = _camera.Grab(frame) });
                    if (!_camera.Continuous)
                        _grabbing = false;
                }
            }) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _grabbing = false;
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
        }
    }
}
