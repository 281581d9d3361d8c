/*
 * Keeps one camera display image and switches between two sources: a WPF WriteableBitmap filled
 * from pixel arrays, or a ready BitmapFrame passed to SetImage. Raw frames go through the Imager,
 * whose colour order follows the camera-input mirroring settings, and are then written into the
 * bitmap on its dispatcher. The constructor reads the current user settings and subscribes to
 * their change event, so the flip properties and the Imager format follow later changes. Dispose
 * undoes that subscription, stops the Synchronizer and releases the Imager.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Basler.Pylon;
using ValnoDor.ApplicationLogic;
using ValnoDor.DataProvider;
using ValnoDor.Imaging;
using ValnoDor.Models.Entities;
using ValnoDor.Views;
using System;

namespace ValnoDor.ViewModels
{
    public class CameraViewModel : CoreViewModel
    {
        /// <summary>
        /// Bytes per row of the Rgb24 bitmap; every WritePixels call and every frame from
        /// Imager.ConvertFrame must use this row length.
        /// </summary>
        public readonly int TargetStride;

        private WriteableBitmap _writeableBitmap;
        private string _markerLabel;
        private bool _isMarkerLabelVisible;
        private bool _flipHorizontally;
        private bool _flipVertically;
        private bool _isWriteable;
        private Int32Rect _rect;
        private ImageSource _img;
        private string _colorEllipse;

        

        /// <summary>
        /// The getter returns whichever source the last Set call filled: the bitmap after
        /// SetRawPixels, SetPixels or construction, and _img after SetImage.
        /// </summary>
        public ImageSource Img
        {
            get
            {
                return _isWriteable ? _writeableBitmap : _img;
            }
            private set
            {
                _img = value;
            }
        }

        public SolidColorBrush ColorEllipse { get; set; }

        /// <summary>
        /// The brush is built on the CameraView's dispatcher, so it belongs to the UI thread that
        /// renders it. If no CameraView is attached, only the string changes, but the ColorEllipse
        /// change is still announced.
        /// </summary>
        public string ColorEllipseString
        {
            get { return _colorEllipse; }
            set
            {
                _colorEllipse = value;

                (GetView() as CameraView)?.Dispatcher.Invoke(() => {
                    ColorEllipse = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_colorEllipse));
                });

                NotifyOfPropertyChange(()=>ColorEllipse);
            }
        }

        /// <summary>
        /// LiveViewModel sets this timer's callback to pass each raw frame to its owner's
        /// SetRawPixels.
        /// </summary>
        public Timer<byte[], CameraViewModel> Synchronizer { get; set; }

        protected internal Imager Imager { get; private set; }

        public bool FlipHorizontally
        {
            get
            {
                return _flipHorizontally;
            }
            set
            {
                _flipHorizontally = value;
                NotifyOfPropertyChange();
            }
        }

        public bool FlipVertically
        {
            get
            {
                return _flipVertically;
            }
            set
            {
                _flipVertically = value;
                NotifyOfPropertyChange();
            }
        }

        public BaslerDataProvider<CameraViewModel> Camera { get; private set; }

        public readonly CameraBuffer CameraBuffer = new CameraBuffer(800);


        /// <summary>
        /// Width and Height are overwritten by the constructor arguments, so these initial values
        /// only matter as parameter defaults.
        /// </summary>
        public readonly int Width = 800;

        public readonly int Height = 400;

        public readonly int DPI = 96;

        public readonly int BPPSource = 8;

        public readonly int BPPTarget = 24;


        /// <summary>
        /// The Imager is created before SetPixelFormat runs, because that method writes to it. The
        /// bitmap, stride and rectangle use the Width and Height assigned from the parameters.
        /// </summary>
        public CameraViewModel(Imager imager, bool initCamera = false, String serialNumber = null, int width = 800, int height = 400)
        {
            FlipHorizontally = User.Settings.ReverseVideoHorizontally;
            FlipVertically = User.Settings.ReverseVideoVertically;

            User.Settings.CameraSettingsChanged += Settings_CameraSettingsChanged;

            // The default Imager converts frames of 816 by 410 into frames of width by height,
            // matching the sizes passed to BaslerDataProvider below.
            Imager = imager ?? new Imager(816, 410, width, height);

            SetPixelFormat(User.Settings.ReverseCameraInputHorizontally, User.Settings.ReverseCameraInputVertically);

            Width = width;

            Height = height;


            Synchronizer = new Timer<byte[], CameraViewModel>(this, 40);

            if (initCamera)
            {
                Camera = new BaslerDataProvider<CameraViewModel>(this, serialNumber, 816, 410);
            }

            // For Width 800: (800 * 24 + 23) & ~23 gives 19200, and 19200 / 8 gives 2400 bytes per
            // row, which is three bytes per pixel.
            TargetStride = ((Width * BPPTarget + BPPTarget - 1) & ~(BPPTarget - 1)) / 8;

            // The full black frame is TargetStride * Height bytes, 2400 * 400 = 960000 at the
            // default size. It is written once so the bitmap starts black.
            var black = new byte[TargetStride * Height];

            for (var i = TargetStride * Height - 1; i >= 0; i--)
            {
                black[i] = 0x00;
            }

            _writeableBitmap = new WriteableBitmap(
                    Width, Height,
                    DPI, DPI,
                    PixelFormats.Rgb24, null);

            _rect = new Int32Rect(0, 0, Width, Height);

            _writeableBitmap.WritePixels(_rect, black, TargetStride, 0);

            _isWriteable = true;

        }

        /// <summary>
        /// Each flip property is set only when it differs, so unchanged values raise no
        /// notification. The input format is reapplied every time.
        /// </summary>
        private void Settings_CameraSettingsChanged(object sender, NewCameraSettings settings)
        {
            if (FlipVertically != settings.ReverseVideoVertically)
            {
                FlipVertically = settings.ReverseVideoVertically;
            }

            if (FlipHorizontally != settings.ReverseVideoHorizontally)
            {
                FlipHorizontally = settings.ReverseVideoHorizontally;
            }

            SetPixelFormat(settings.ReverseCameraInputHorizontally, settings.ReverseCameraInputVertically);
        }

        /// <summary>
        /// Mirroring the camera input changes which colour order the Imager must assume: no flip
        /// gives BG, horizontal only gives GB, vertical only gives GR, and both give RG. The four
        /// branches cover every combination.
        /// </summary>
        private void SetPixelFormat(bool flippedX, bool flippedY)
        {
            if (flippedX && !flippedY)
            {
                Imager.PixelDataFormat = PixelDataFormat.GB;
            }
            else if (!flippedX && !flippedY)
            {
                Imager.PixelDataFormat = PixelDataFormat.BG;
            }
            else if (!flippedX && flippedY)
            {
                Imager.PixelDataFormat = PixelDataFormat.GR;
            }
            else if (flippedX && flippedY)
            {
                Imager.PixelDataFormat = PixelDataFormat.RG;
            }
        }

        public void SetMarker(string label, bool show = true)
        {
            ColorEllipseString = MarkersLogic.GetMarkerColor(label);
            MarkerLabel = label;
            IsMarkerLabelVisible = show;
        }

        public string MarkerLabel
        {
            get { return _markerLabel; }
            set
            {
                _markerLabel = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsMarkerLabelVisible
        {
            get { return _isMarkerLabelVisible; }
            set
            {
                _isMarkerLabelVisible = value;
                NotifyOfPropertyChange();
            }
        }

        public CameraViewModel(int width, int height) : this(null, false, null, width, height)
        {
            
        }
        
        /// <summary>
        /// Img is assigned on the application dispatcher, but _isWriteable is cleared afterwards on
        /// the calling thread, so the getter returns the frame once the notification fires.
        /// </summary>
        public void SetImage(BitmapFrame bitmap)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Img = bitmap;
            });

            _isWriteable = false;
            NotifyOfPropertyChange(() => Img);
        }

        /// <summary>
        /// The converted array must be TargetStride * Height bytes long, or WritePixels fails for
        /// the full-size _rect.
        /// </summary>
        public void SetRawPixels(byte[] pixels)
        {
            var converted = Imager.ConvertFrame(pixels);

            _writeableBitmap.Dispatcher.Invoke(() =>
            {
                _writeableBitmap.WritePixels(_rect, converted, TargetStride, 0);
            });

            _isWriteable = true;
            NotifyOfPropertyChange(() => Img);
        }

        /// <summary>
        /// Unlike SetRawPixels, this method does no conversion, so the caller must supply Rgb24
        /// data with TargetStride bytes per row.
        /// </summary>
        public void SetPixels(byte[] pixels)
        {
            _writeableBitmap.Dispatcher.Invoke(() =>
            {
                _writeableBitmap.WritePixels(_rect, pixels, TargetStride, 0);
            });

            _isWriteable = true;

            NotifyOfPropertyChange(() => Img);
        }

        /// <summary>
        /// Removing the settings handler drops the reference the settings event holds to this
        /// instance. After this call, Synchronizer and Imager are null.
        /// </summary>
        public void Dispose()
        {
            User.Settings.CameraSettingsChanged -= Settings_CameraSettingsChanged;

            Synchronizer?.Stop();
            Synchronizer = null;

            Imager?.Dispose();
            CameraBuffer?.Clear();
            Imager = null;
        }
    }
}
