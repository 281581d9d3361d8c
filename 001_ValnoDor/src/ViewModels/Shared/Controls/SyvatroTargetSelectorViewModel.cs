/*
 * Shows a launch-monitor camera snapshot, lets the user click or drag a target point on it, draws
 * a tee-area outline over it and sends the chosen target and measurement mode to the launch
 * monitor. Attaching the view hooks the mouse handlers and requests a snapshot. Each received
 * snapshot replaces the image and, once per control size, projects fixed 3D tee-area corners into
 * normalized image positions that SetOptimalTeeArea scales onto the control. Clicks are stored
 * normalized in the session, converted to control and image pixels by SetPosition, and pushed out
 * by ApplySetPoint. Mode changes send both the target and the mode, each through TryApply's
 * delayed, cancellable retry loop.
 */
using ValnoDor.Views.Shared.Controls;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.IO;
using System.Threading.Tasks;
using SelviVel;
using ValnoDor.Models.Helpers;
using SelviVel.Models;
using IA=ValnoDor.Imaging;
using ValnoDor.ApplicationLogic.Helpers;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class SyvatroTargetSelectorViewModel : CoreViewModel
    {
        private ImageSource _image;
        private byte[] _imageBytes;
        private Image _imageControl;
        private double _imagePosX;
        private double _imagePosY;
        private bool _isPointSelected;
        private bool _applyingInProgress;
        private bool _gotArea;
        private Point _prevPos;
        private bool _isIndoor;
        private bool _isOutdoor;
        private bool _isPutting;
        /// <summary>
        /// GetTeeArea overwrites these corners with fractions of the camera frame, and
        /// SetOptimalTeeArea multiplies them by the control size; the Max set is drawn outdoors and
        /// the Optimal set for indoor and putting.
        /// </summary>
        private Point _teeAreaMaxLeftDown = new Point(169, 323.66);
        private Point _teeAreaMaxLeftUp = new Point(383.13, 319.74);
        private Point _teeAreaMaxRightUp = new Point(370.28, 291.69);
        private Point _teeAreaMaxRightDown = new Point(160.1, 295.6);
        private Point _teeAreaOptimalLeftDown = new Point(244.38, 319.03);
        private Point _teeAreaOptimalLeftUp = new Point(305.57, 317.96);
        private Point _teeAreaOptimalRightUp = new Point(288.07, 298.76);
        private Point _teeAreaOptimalRightDown = new Point(246.97, 299.51);

        /// <summary>
        /// Image units per control pixel, from Image.Height / ActualHeight; a 960-high image in a
        /// 300-high control gives 3.2.
        /// </summary>
        private double _ratio;
        private ContentControl _view;
        private Window _fullScreenWindow;
        private ContentControl _originalParent;
        private int _currentDisplay;
        /// <summary>
        /// Target and mode requests use separate sources, so a new target request cancels only a
        /// pending target request and never a pending mode request.
        /// </summary>
        private CancellationTokenSource _targetCts = new CancellationTokenSource();
        private CancellationTokenSource _modeCts = new CancellationTokenSource();
        private bool _errorOccurred;
        /// <summary>
        /// Camera frame size, used for the black placeholder and to normalize the projected
        /// tee-area pixels.
        /// </summary>
        private double _camWidth = 1280;
        private double _camHeight = 960;

        public bool ErrorOccured
        {
            get => _errorOccurred;
            private set
            {
                _errorOccurred = value;
                NotifyOfPropertyChange(() => ErrorOccured);
            }
        }

        /// <summary>
        /// Acts only on a real change; setting it true clears the other two flags, and all three
        /// are notified before the target and mode are re-sent.
        /// </summary>
        public bool IsIndoor
        {
            get => _isIndoor;
            set
            {
                if (_isIndoor != value)
                {
                    _isIndoor = value;
                  

                    _isOutdoor = !value;
                    _isPutting = !value;

                    NotifyOfPropertyChange(() => IsPutting);
                    NotifyOfPropertyChange(() => IsIndoor);
                    NotifyOfPropertyChange(() => IsOutdoor);

                    ApplySetPoint();
                    ApplyMode();

                }
            }
        }
        public bool IsOutdoor
        {
            get => _isOutdoor;
            set
            {
                if (_isOutdoor != value)
                {
                    _isOutdoor = value;
        
                    _isIndoor = !value;
                    _isPutting = !value;

                    NotifyOfPropertyChange(() => IsPutting);
                    NotifyOfPropertyChange(() => IsIndoor);
                    NotifyOfPropertyChange(() => IsOutdoor);

                    ApplySetPoint();
                    ApplyMode();
                }
            }
        }

        /// <summary>
        /// Unlike IsIndoor and IsOutdoor there is no change check, so every assignment re-sends
        /// both the target and the mode.
        /// </summary>
        public bool IsPutting
        {
            get => _isPutting;
            set
            {
                _isPutting = value;

                _isIndoor = !value;
                _isOutdoor = !value;
             
                NotifyOfPropertyChange(() => IsPutting);
                NotifyOfPropertyChange(() => IsIndoor);
                NotifyOfPropertyChange(() => IsOutdoor);

                ApplySetPoint();
                ApplyMode();
            }
        }

        /// <summary>
        /// Fields are set directly here instead of through the properties, so construction sends no
        /// target or mode request; the session flag picks indoor over the outdoor default.
        /// </summary>
        public SyvatroTargetSelectorViewModel() : base(subscribe: true)
        {
            _isOutdoor = true;
            if (IsSyvatroSetToIndoor)
            {
                _isIndoor = true;
                _isOutdoor = false;
            }
            InitBlackImage();
            SetOptimalTeeArea();
            LaunchMonitor.SnapshotReceived += LaunchMonitor_SnapshotReceived;
            // Unsubscribing on deactivation stops later snapshots from updating this instance.
            AttemptingDeactivation += (s, e) => LaunchMonitor.SnapshotReceived -= LaunchMonitor_SnapshotReceived;
            ViewAttached += (s, e) =>
            {
                _view = e.View as ContentControl;
                var view = e.View as SyvatroTargetSelectorView;
                _imageControl = view.Img;

                _imageControl.MouseMove += MouseMoved;
                _imageControl.MouseLeftButtonDown += ImageClicked;
                // Before the control has a size there is no ratio; its first size change places
                // the stored target then.
                if (SelectedSyvatroTarget.HasValue && _imageControl.ActualHeight > 0)
                {
                    _ratio = Image.Height / _imageControl.ActualHeight;
                    SetPosition(SelectedSyvatroTarget.Value);
                }

                // A resize drops _gotArea so the next snapshot recomputes the tee area, recomputes
                // the ratio, and re-places the stored target, which also re-sends it to the launch
                // monitor.
                _imageControl.SizeChanged += (_, __) =>
                {
                    _gotArea = false;
                    _ratio = Image.Height / _imageControl.ActualHeight;
                    if (SelectedSyvatroTarget.HasValue)
                    {
                        SetPosition(SelectedSyvatroTarget.Value);
                    }

                    SetOptimalTeeArea();
                };

                var canvas = view.Canvas;

                // Canvas clicks go through the same handlers; positions are still measured against
                // _imageControl.
                canvas.MouseLeftButtonDown += ImageClicked;
                canvas.MouseMove += MouseMoved;

                // The image arrives later through SnapshotReceived, not from this call.
                GetSnapshot();
            };
        }

        /// <summary>
        /// Moves the same view instance between its original ContentControl host and a borderless
        /// window on the selected display; the old host's Content is cleared first because an
        /// element can sit in only one parent.
        /// </summary>
        public void ToggleFullscreen()
        {
            if (_fullScreenWindow == null)
            {
                _originalParent = (ContentControl)_view.Parent;
                _originalParent.Content = null;
                _fullScreenWindow = new Window
                {
                    Content = _view,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize
                };
                _fullScreenWindow.Loaded += (s, e) =>
                {
                    _fullScreenWindow.WindowState = WindowState.Maximized;
                };
                _fullScreenWindow.PreviewKeyDown += (s, e) =>
                {
                    if (e.Key == Key.Escape)
                    {
                        ToggleFullscreen();
                        e.Handled = true;
                    }

                    if (e.Key == Key.OemPlus || e.Key == Key.Add)
                    {
                        // Plus cycles displays: with three monitors, index 2 wraps to 0, and
                        // closing then reopening puts the window on the new display.
                        if (System.Windows.Forms.SystemInformation.MonitorCount > 1)
                        {
                            _currentDisplay++;
                            if (_currentDisplay >= System.Windows.Forms.SystemInformation.MonitorCount)
                            {
                                _currentDisplay = 0;
                            }
                            ToggleFullscreen();
                            ToggleFullscreen();
                        }
                    }
                };
                // The window is sized to the chosen screen's bounds before Show, and Loaded then
                // maximizes it.
                System.Drawing.Rectangle rect = System.Windows.Forms.Screen.AllScreens[_currentDisplay].Bounds;
                _fullScreenWindow.Left = rect.Left;
                _fullScreenWindow.Top = rect.Top;
                _fullScreenWindow.Width = rect.Width;
                _fullScreenWindow.Height = rect.Height;
                _fullScreenWindow.Show();
            }
            else
            {
                (_view.Parent as Window).Content = null;
                _fullScreenWindow.Close();
                _fullScreenWindow = null;
                _originalParent.Content = _view;
            }
            NotifyOfPropertyChange(() => IsFullscreen);
        }

        private void LaunchMonitor_SnapshotReceived(object sender, SelviVel.Models.CameraSnapshotTagged e)
        {     
            // Each snapshot replaces the image; the tee area is only recomputed after a resize has
            // cleared _gotArea.
            ImageBytes = e.ImageData;
            GetTeeArea();
        }

        private void InitBlackImage()
        {
            // BlackWhite uses one bit per pixel, so a 1280-pixel row is 160 bytes, and 960 rows of
            // zeroed bytes give an all-black frame.
            _image = BitmapSource.Create((int)_camWidth, (int)_camHeight, 96, 96, PixelFormats.BlackWhite, null, Array.CreateInstance(typeof(byte), (int)_camHeight * 160), 160);
        }

        public bool ApplyingInProgress
        {
            get => _applyingInProgress;
            set
            {
                // Starting a new apply clears the error left by an earlier failed one.
                if (value)
                {
                    ErrorOccured = false;
                }

                _applyingInProgress = value;
                NotifyOfPropertyChange(() => ApplyingInProgress);
            }
        }

        /// <summary>
        /// Converts the selected image pixel to 3D with 100 when outdoor and 5 otherwise, then sets
        /// the target with that same value, a fixed -0.18 and the converted Z; a null-or-zero
        /// conversion or a false reply throws, so TryApply counts the attempt as failed.
        /// </summary>
        private void ApplySetPoint()
        {
            ApplyingInProgress = true;
            _targetCts.Cancel();
            _targetCts = new CancellationTokenSource();
            TryApply(_targetCts, async () =>
            {
                var res = await LaunchMonitor.ConvertPixelPositionTo3dRcs(SelectedPosX, SelectedPosY, IsOutdoor ? 100 : 5);

                if (res.IsNullsOrZeros())
                {
                    throw new Exception();
                }

                if (!await LaunchMonitor.SetTargetPosition(IsOutdoor ? 100 : 5, -0.18, res.Z ?? 0))
                {
                    throw new Exception();
                }
            }, "Setting target failed. Please try again");
        }

        /// <summary>
        /// Indoor is checked before putting, and outdoor is used when neither flag is set.
        /// </summary>
        private void ApplyMode()
        {
            ApplyingInProgress = true;
            _modeCts.Cancel();
            _modeCts = new CancellationTokenSource();
            TryApply(_modeCts, async () =>
            {
                if (!await LaunchMonitor.SetMode(IsIndoor ? SelviVel.Dictionaries.MeasurementMode.Indoor : IsPutting ? SelviVel.Dictionaries.MeasurementMode.PerformancePutting : SelviVel.Dictionaries.MeasurementMode.Outdoor))
                {
                    throw new Exception();
                }
            }, "Setting mode failed. Please try again");
        }

        /// <summary>
        /// The 300 ms delay uses the token, so a newer request cancelling it makes the delay end as
        /// cancelled and OnlyOnRanToCompletion skips the whole body; rapid changes collapse to the
        /// last one. Up to five attempts then run 100 ms apart, so a request that keeps failing
        /// shows its message after roughly 700 ms plus the call times.
        /// </summary>
        private void TryApply(CancellationTokenSource token, Func<Task> method, string message)
        {
            Task.Delay(300, token.Token).ContinueWith(async _ =>
            {
                bool success = false;

                for (int i = 0; i < 5 && !token.IsCancellationRequested; i++)
                {
                    if (i > 0)
                    {
                        await Task.Delay(100);
                    }
                    // The NotOnFaulted continuation runs only when method completes without
                    // throwing; it records success and cancels the token, which ends the loop.
                    var task = Task.Run(method).ContinueWith(__ =>
                    {
                        success = true;
                        token.Cancel();
                        ApplyingInProgress = false;
                    }, TaskContinuationOptions.NotOnFaulted);
                    // When method throws, the continuation is cancelled, but WhenAny still
                    // completes, so the loop moves on to the next attempt.
                    await Task.WhenAny(task);

                }
                // A newer request cancels this token; it then reports its own result.
                if (!success && !token.IsCancellationRequested)
                {
                    ErrorOccured = true;
                    ApplyingInProgress = false;
                    MessageBox.Show(message);
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }


        public ImageSource Image 
        { 
            get => _image; 
            protected set
            {
                _image = value;
                NotifyOfPropertyChange(() => Image);
            }
        }

        private void SetOptimalTeeArea()
        {
            // Points is an auto-property, so the explicit notification below is what makes the
            // view redraw the new collection.
            Points?.Clear();
            Points = new PointCollection(5);
            // Five points with the first corner repeated, so the outline closes back on its start.
            var corners = new PointCollection
            {
                IsOutdoor ? _teeAreaMaxLeftDown : _teeAreaOptimalLeftDown,
                IsOutdoor ? _teeAreaMaxLeftUp : _teeAreaOptimalLeftUp,
                IsOutdoor ? _teeAreaMaxRightUp : _teeAreaOptimalRightUp,
                IsOutdoor ? _teeAreaMaxRightDown : _teeAreaOptimalRightDown,
                IsOutdoor ? _teeAreaMaxLeftDown : _teeAreaOptimalLeftDown
            };
            foreach (var corner in corners)
            {
                // Multiplication binds before ??, so with no attached control each point becomes
                // (1, 1) rather than the raw corner.
                Points.Add(new Point(corner.X * _imageControl?.ActualWidth ?? 1, corner.Y * _imageControl?.ActualHeight ?? 1));
            }
            NotifyOfPropertyChange(() => Points);
        }

        /// <summary>
        /// Projects fixed 3D corners to camera pixels: the max box runs from 2.2 to 4 on the first
        /// axis and widens from ±0.5 to ±0.9 on the third, and the optimal box runs from 2.3 to 3.4
        /// at ±0.15.
        /// </summary>
        private async void GetTeeArea()
        {
            if (_gotArea)
            {
                return;
            }
            var boxMaxBottomLeft = await LaunchMonitor.Convert3dRcsToPixelPosition(2.2, -0.18, -0.5);
            var boxMaxTopLeft = await LaunchMonitor.Convert3dRcsToPixelPosition(4, -0.18, -0.9);
            var boxMaxBottomRight = await LaunchMonitor.Convert3dRcsToPixelPosition(2.2, -0.18, 0.5);
            var boxMaxTopRight = await LaunchMonitor.Convert3dRcsToPixelPosition(4, -0.18, 0.9);
            _teeAreaMaxLeftDown = boxMaxBottomLeft.ToPoint();
            _teeAreaMaxLeftUp = boxMaxTopLeft.ToPoint();
            _teeAreaMaxRightUp = boxMaxTopRight.ToPoint();
            _teeAreaMaxRightDown = boxMaxBottomRight.ToPoint();
            var boxOptimalBottomLeft = await LaunchMonitor.Convert3dRcsToPixelPosition(2.3, -0.18, -0.15);
            var boxOptimalTopLeft = await LaunchMonitor.Convert3dRcsToPixelPosition(3.4, -0.18, -0.15);
            var boxOptimalBottomRight = await LaunchMonitor.Convert3dRcsToPixelPosition(2.3, -0.18, 0.15);
            var boxOptimalTopRight = await LaunchMonitor.Convert3dRcsToPixelPosition(3.4, -0.18, 0.15);
            _teeAreaOptimalLeftDown = boxOptimalBottomLeft.ToPoint();
            _teeAreaOptimalLeftUp = boxOptimalTopLeft.ToPoint();
            _teeAreaOptimalRightUp = boxOptimalTopRight.ToPoint();
            _teeAreaOptimalRightDown = boxOptimalBottomRight.ToPoint();

            // Normalizing by the camera size makes the corners size-independent; pixel x 640 in a
            // 1280-wide frame becomes 0.5.
            _teeAreaOptimalLeftDown.X /= _camWidth;
            _teeAreaOptimalLeftUp.X /= _camWidth;
            _teeAreaOptimalRightUp.X /= _camWidth;
            _teeAreaOptimalRightDown.X /= _camWidth;
            _teeAreaMaxLeftDown.X /= _camWidth;
            _teeAreaMaxLeftUp.X /= _camWidth;
            _teeAreaMaxRightUp.X /= _camWidth;
            _teeAreaMaxRightDown.X /= _camWidth;

            _teeAreaOptimalLeftDown.Y /= _camHeight;
            _teeAreaOptimalLeftUp.Y /= _camHeight;
            _teeAreaOptimalRightUp.Y /= _camHeight;
            _teeAreaOptimalRightDown.Y /= _camHeight;
            _teeAreaMaxLeftDown.Y /= _camHeight;
            _teeAreaMaxLeftUp.Y /= _camHeight;
            _teeAreaMaxRightUp.Y /= _camHeight;
            _teeAreaMaxRightDown.Y /= _camHeight;

            _gotArea = true;
            SetOptimalTeeArea();
        }

        public PointCollection Points { get; set; }

        public byte[] ImageBytes
        {
            get => _imageBytes;
            set
            {
                _imageBytes = value;

                // Width and height come from the decoded data, and the change notification from
                // Image updates the view.
                Image = BitmapFrame.Create(new MemoryStream(_imageBytes));
            }
        }

        /// <summary>
        /// Handles both clicks and drags; MouseMoved forwards drag events here.
        /// </summary>
        private void ImageClicked(object sender, MouseEventArgs e)
        {
            var posInControl = e.GetPosition(_imageControl);

            // Clicks outside the control bounds are ignored, but the outline is still redrawn
            // below.
            if (posInControl.X >= 0 && posInControl.X <= _imageControl.ActualWidth &&
                posInControl.Y >= 0 && posInControl.Y <= _imageControl.ActualHeight)
            {
                // Stored as fractions so the target survives resizes and fullscreen; a click at
                // (200, 150) in a 400×300 control stores (0.5, 0.5).
                posInControl.X /= _imageControl.ActualWidth;
                posInControl.Y /= _imageControl.ActualHeight;
                SelectedSyvatroTarget = posInControl;
                SetPosition(posInControl);
            }
            SetOptimalTeeArea();
        }

        /// <summary>
        /// Expects a normalized point; ImagePos holds control pixels for the marker and SelectedPos
        /// holds image units for the launch monitor.
        /// </summary>
        private void SetPosition(Point pos)
        {
            // The height ratio is applied to both axes; continuing the example, (0.5, 0.5) gives
            // control (200, 150) and, with ratio 3.2, image (640, 480).
            ImagePosX = pos.X = pos.X * _imageControl.ActualWidth;
            ImagePosY = pos.Y = pos.Y * _imageControl.ActualHeight;
            SelectedPosX = pos.X * _ratio;
            SelectedPosY = pos.Y * _ratio;
            IsPointSelected = true;
            ApplySetPoint();
        }

        private void MouseMoved(object sender, MouseEventArgs e)
        {
            var posInControl = e.GetPosition(_imageControl);
            // Only moves with the left button held and a new position count, so each new drag
            // position selects and sends a target once.
            if (e.LeftButton == MouseButtonState.Pressed && _prevPos != posInControl)
            {
                _prevPos = posInControl;
                ImageClicked(sender, e);
            }
        }

        public bool IsPointSelected
        {
            get => _isPointSelected;
            protected set
            {
                _isPointSelected = value;
                NotifyOfPropertyChange(() => IsPointSelected);
            }
        }

        public double SelectedPosX { get; protected set; }

        public double SelectedPosY { get; protected set; }

        public double ImagePosX
        {
            get => _imagePosX;
            protected set
            {
                _imagePosX = value;
                NotifyOfPropertyChange(() => ImagePosX);
            }
        }

        public double ImagePosY
        {
            get => _imagePosY;
            protected set
            {
                _imagePosY = value;
                NotifyOfPropertyChange(() => ImagePosY);
            }
        }

        public Point? SelectedSyvatroTarget
        {
            // Held in Session under a fixed key as the normalized point, so the constructor and
            // view attach can restore it.
            get => GetFromSession("SelectedSyvatroTarget") as Point?;
            set => Session["SelectedSyvatroTarget"] = value;
        }
        public bool IsSyvatroSetToIndoor
        {
            // Reads as false when the key is missing or not a bool.
            get => GetFromSession("IsSyvatroSetToIndoor") as bool? ?? false;
            set => Session["IsSyvatroSetToIndoor"] = value;
        }

        public bool IsFullscreen => _fullScreenWindow != null;

        /// <summary>
        /// Also stores the indoor choice in the session, where the constructor reads it.
        /// </summary>
        public void SetIndoor()
        {
            IsIndoor = true;
            IsSyvatroSetToIndoor = true;
            SetOptimalTeeArea();
        }
        public void SetOutdoor()
        {
            IsOutdoor = true;
            IsSyvatroSetToIndoor = false;
            SetOptimalTeeArea();

        }
        public void SetPutting()
        {
            // The stored indoor flag is left unchanged here.
            IsPutting = true;
            SetOptimalTeeArea();
        }

        public void GetSnapshot()
        {
            // The snapshot comes back later through SnapshotReceived.
            LaunchMonitor.GetSnapshot();
        }
    }
}
