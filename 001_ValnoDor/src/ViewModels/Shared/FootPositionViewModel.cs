/*
 * Shows centre-of-pressure (CoP) data for two feet. It keeps raw left, right and total CoP traces,
 * maps them to canvas pixels, and draws the current left, right and total CoP dots plus a dashed
 * line joining the left and right dots. Raw points stay in the *Origin collections and go through
 * _getTotalX, _getLeftX, _getRightX and _getTotalY, which depend on Width, Height, Distance and
 * the foot widths, so Rescale and the view's SizeChanged handler rebuild the pixel traces when
 * those change. The expected flow is: set the traces, place the dots with SetLeft and SetRight,
 * then call UpdateTotal to redraw the canvas, which exists only once the view is attached. Toggle
 * methods flip display flags, swap ON/OFF pictogram paths and report changes through optional
 * callbacks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Caliburn.Micro;
using ValnoDor.Models;
using ValnoDor.Models.Helpers;
using ValnoDor.Views.Shared;

namespace ValnoDor.ViewModels.Shared
{
    public class FootPositionViewModel : CoreViewModel
    {
        public FootPositionViewModel(double distance = 5, bool reversePlates = false) : base(false)
        {
            // The canvas is only known once a view is attached, so SetLeft, SetRight and
            // UpdateTotal need this handler to have run first; a size change re-maps all three
            // traces to the new pixel space.
            this.ViewAttached += (s, e) =>
            {
                this._canvas = (this.GetView() as FootPositionView).TotalCoPCanvas;
                (this.GetView() as FootPositionView).SizeChanged += (s1, e1) =>
                {
                    SetCoPTraces();
                };
            };
            _reversePlates = reversePlates;
            // CalcDistance keeps the passed gap and feeds the plate offsets used by FeetDistanceX.
            // The on-screen gap below starts at 5 whatever is passed, and Rescale later scales it
            // by the foot scale.
            CalcDistance = distance;
            distance = 5;
            _distance = distance;
            _initalDistance = distance;
            LeftCoP = new Point();
            RightCoP = new Point();
            // LineValues needs exactly two points, because UpdateTotal and LineOfPressureAngle
            // index [0] and [1].
            LineValues = new PointCollection(new Point[2]);
            var leftFootColor = System.Windows.Media.Color.FromRgb(132, 163, 191);
            var leftPressureColor = System.Windows.Media.Color.FromRgb(48, 130, 189);
            var rightFootColor = System.Windows.Media.Color.FromRgb(184, 121, 120);
            var rightPressureColor = System.Windows.Media.Color.FromRgb(179, 72, 72);
            LeftFoot = new SingleFoot2dViewModel(leftFootColor, true, _reversePlates);
            LeftFoot.Pressure.Color = new SolidColorBrush(leftPressureColor);
            RightFoot = new SingleFoot2dViewModel(rightFootColor, false, _reversePlates);
            RightFoot.Pressure.Color = new SolidColorBrush(rightPressureColor);

            // Height follows the left foot's drawn height, and _getTotalY scales every vertical
            // CoP coordinate by it.
            LeftFoot.OnHeightChange += height =>
            {
                Height = height;
                NotifyOfPropertyChange("Height");
            };
            var colorL = System.Windows.Media.Color.FromRgb(20, 112, 183);
            var colorR = System.Windows.Media.Color.FromRgb(228, 35, 32);
            // The dot fills are brightened versions of the left and right trace colours, so a dot
            // stands out against its own trace.
            _leftFill = new SolidColorBrush(ColorHelpers.GetBrighterColor(colorL));
            _rightFill = new SolidColorBrush(ColorHelpers.GetBrighterColor(colorR));
            DistanceUnitName =
                UnitCoefficientDictionary.GetUnitShortName(User.Settings.ChartsUnits.DistanceUnit);
        }

        public string DistanceUnitName { get; set; }

        /// <summary>
        /// Assigning through the setters also empties the raw *Origin collections and raises change
        /// notifications, so a later resize has nothing to re-map.
        /// </summary>
        public void ClearTraces()
        {
            CoPTrace = new PointCollection();
            CoPTraceLeft = new PointCollection();
            CoPTraceRight = new PointCollection();
        }

        private Brush _totalCopDotColor = new SolidColorBrush(Color.FromRgb(252, 192, 12));
        private double _initalDistance;
        private double _distance;
        private Canvas _canvas;

        private bool _reversePlates;

        private Polyline _copLine;
        private Ellipse _leftCop;
        private Ellipse _rightCop;
        private Ellipse _totalCop;
        private Brush _leftFill;
        private Brush _rightFill;
        /// <summary>
        /// These hold the last raw dot coordinates so UpdateTotal can re-place the dots after the
        /// pixel mapping changes; 0 serves as the "not yet set" value.
        /// </summary>
        private double _lastXCoordinateRightDot = 0;
        private double _lastYCoordinateRightDot = 0;
        private double _lastXCoordinateLeftDot = 0;
        private double _lastYCoordinateLeftDot = 0;

        public Point LeftCoP { get; private set; }
        public Point RightCoP { get; private set; }
        public Point TotalCoP { get; private set; }

        private Brush _leftTraceColor = new SolidColorBrush(Color.FromRgb(20, 112, 183));
        private Brush _rightTraceColor = new SolidColorBrush(Color.FromRgb(228, 35, 32));

        public Brush LeftTraceColor => _leftTraceColor;
        public Brush RightTraceColor => _rightTraceColor;

        /// <summary>
        /// Converts a raw left CoP to pixels and builds its ellipse on the canvas thread, but does
        /// not add it to the canvas; UpdateTotal does that. The 10-pixel dot is centred by
        /// offsetting its margin by 5 in each direction.
        /// </summary>
        public void SetLeft(double xCoordinate, double yCoordinate)
        {
            _lastXCoordinateLeftDot = xCoordinate;
            _lastYCoordinateLeftDot = yCoordinate;
            LeftCoP = new Point(_getLeftX(xCoordinate), _getTotalY(yCoordinate));
            _canvas.Dispatcher.Invoke(() => _leftCop = new Ellipse()
            {
                Stroke = this.LeftTraceColor,
                StrokeThickness = 1,
                Fill = _leftFill,
                Width = 10,
                Height = 10,
                Margin = new Thickness(LeftCoP.X - 5, LeftCoP.Y - 5, 0, 0),
            });
        }

        /// <summary>
        /// Mirror of SetLeft for the right foot, using _getRightX so the point lands inside the
        /// right footprint.
        /// </summary>
        public void SetRight(double xCoordinate, double yCoordinate)
        {
            _lastXCoordinateRightDot = xCoordinate;
            _lastYCoordinateRightDot = yCoordinate;
            RightCoP = new Point(_getRightX(xCoordinate), _getTotalY(yCoordinate));
            _canvas.Dispatcher.Invoke(() => _rightCop = new Ellipse()
            {
                Stroke = this.RightTraceColor,
                StrokeThickness = 1,
                Fill = _rightFill,
                Width = 10,
                Height = 10,
                Margin = new Thickness(RightCoP.X - 5, RightCoP.Y - 5, 0, 0),
            });
        }

        private SolidColorBrush _copLineBrush = new SolidColorBrush(Color.FromRgb(6, 150, 58));
        private DoubleCollection _copLineDashArray = new DoubleCollection(new[] { 4.0, 2.0 });

        /// <summary>
        /// Rebuilds the whole canvas. The total trace must be non-empty, because Last() throws
        /// otherwise, which is why Rescale and the toggle methods check Count first.
        /// </summary>
        public void UpdateTotal()
        {
            // Re-places both dots from their stored raw values so they follow a new scale. This
            // step is skipped while the left Y is still 0.
            if (_lastYCoordinateLeftDot != 0)
            {
                SetRight(_lastXCoordinateRightDot, _lastYCoordinateRightDot);
                SetLeft(_lastXCoordinateLeftDot,  _lastYCoordinateLeftDot);
            }
            LineValues[0] = new Point(LeftCoP.X, LeftCoP.Y);
            LineValues[1] = new Point(RightCoP.X, RightCoP.Y);
            // The total dot sits on the newest point of the pixel-space total trace.
            TotalCoP = _coPTrace.Last();
            // Clearing removes the previous line and dots, so only the shapes whose flags are on
            // are added back below.
            _canvas.Children.Clear();
            if (CopLineEnabled)
            {
                _copLine = new Polyline()
                {
                    Stroke = _copLineBrush,
                    StrokeThickness = 2,
                    StrokeDashArray = _copLineDashArray,
                    Points = LineValues,
                };
                _canvas.Children.Add(_copLine);
            }
            if (TotalDotEnabled)
            {
                _totalCop = new Ellipse()
                {
                    Width = 8,
                    Height = 8,
                    Stroke = _totalCopDotColor,
                    Fill = _totalCopDotColor,
                    Margin = new Thickness(TotalCoP.X - 4, TotalCoP.Y - 4, 0, 0),
                };
                _canvas.Children.Add(_totalCop);
            }
            if (LeftDotEnabled)
            {
                _canvas.Children.Add(_leftCop);
            }

            // Same rule as the left dot: the right ellipse from SetRight is added only while its
            // flag is on.
            if (_rightDotEnabled)
            {
                _canvas.Children.Add(_rightCop);
            }

            NotifyOfPropertyChange("LineValues");
            // LineOfPressureAngle is derived from LineValues, so it is notified together with it.
            NotifyOfPropertyChange("LineOfPressureAngle");
        }

        /// <summary>
        /// The available width is the view width minus 280. Each foot is rescaled to half of it
        /// minus the gap, and Width is then reset to two foot widths plus the gap. The gap itself
        /// is scaled only afterwards, so this pass uses the old gap; the traces and dots are then
        /// re-mapped to the new sizes. The view must be attached, because First() throws on an
        /// empty Views.
        /// </summary>
        public void Rescale()
        {
            Width = (this.Views.First().Value as FootPositionView).ActualWidth - 280;
            var w = Width / 2 - Distance; 
            LeftFoot.Rescale(w);
            RightFoot.Rescale(w);
            Width = 2 * LeftFoot.Width + Distance;
            Distance = _initalDistance * LeftFoot.FootScale;
            SetCoPTraces();
            NotifyOfPropertyChange("Width");
            if (_coPTrace != null && _coPTrace.Count > 0)
            {
                UpdateTotal();
            }
        }

        /// <summary>
        /// Maps a raw total-CoP x from [TotalXMin, TotalXMax] to [0, Width]. With the gap at 5 the
        /// range is ±502.5, so x = 0 gives 502.5·Width/1005 = Width/2, and x = −502.5 gives 0.
        /// </summary>
        private double _getTotalX(double x)
        {
            return (TotalXMax + x) * Width / (TotalXMax - TotalXMin);
        }

        /// <summary>
        /// Flips y so positive values go up: with Height 600, y = 300 gives 0 (top), y = 0 gives
        /// 300 and y = −300 gives 600.
        /// </summary>
        private double _getTotalY(double y)
        {
            return Height / 2 + -y * Height / (TotalYMax - TotalYMin);
        }

        /// <summary>
        /// Centres x on the left foot, which sits left of the middle by half the gap and half a
        /// foot width. With Width 600, Distance 5 and a foot width of 200, x = 0 gives 300 − 2.5 −
        /// 100 = 197.5, and x = 100 adds 100·200/502.5 ≈ 39.8.
        /// </summary>
        private double _getLeftX(double x)
        {
            return Width / 2 - Distance / 2 - LeftFoot.Width / 2 + x * LeftFoot.Width / TotalXMax;
        }

        /// <summary>
        /// Same as _getLeftX mirrored to the right of the middle, so x = 0 lands on the centre of
        /// the right foot.
        /// </summary>
        private double _getRightX(double x)
        {
            return Width / 2 + Distance / 2 + RightFoot.Width / 2 + x * RightFoot.Width / TotalXMax;
        }

        /// <summary>
        /// Vertical offset between the feet in the chosen distance unit, as an absolute value
        /// rounded to one decimal.
        /// </summary>
        public double FeetDistanceY =>
            Math.Round((Math.Abs(
                            UnitCoefficientDictionary.DistanceUnitCoefficient[User.Settings.ChartsUnits.DistanceUnit] *
                            (RightFoot.Y - LeftFoot.Y))), 1);

        /// <summary>
        /// Each foot's X is shifted by its plate offset before subtracting, so both feet share one
        /// frame. For example, with a plate size of 500 and a CalcDistance of 10, the offsets are
        /// −255 and +255; two feet at X = 0 are 510 apart before the unit coefficient is applied.
        /// </summary>
        public double FeetDistanceX => Math.Round((Math.Abs(
            UnitCoefficientDictionary.DistanceUnitCoefficient[User.Settings.ChartsUnits.DistanceUnit] *
            ((CalcRightOffset + RightFoot.X) - (CalcLeftOffset + LeftFoot.X)))), 1);


        /// <summary>
        /// With reversed plates the angle is turned by 180° and kept at two decimals; otherwise it
        /// is negated at one decimal. For example, 10 becomes 190 (reversed) or −10 (normal).
        /// </summary>
        public double LeftFootAngle
        {
            get
            {
                if (_reversePlates)
                {
                    return Math.Round(LeftFoot.Angle + 180, 2);
                }
                return -Math.Round(LeftFoot.Angle, 1);
            }
        }

        /// <summary>
        /// The right angle mirrors the left one: it is negated only in the reversed case, so 10
        /// becomes −190 (reversed) or stays 10 (normal).
        /// </summary>
        public double RightFootAngle
        {
            get
            {
                if (_reversePlates)
                    return -Math.Round(RightFoot.Angle + 180, 2);
                return Math.Round(RightFoot.Angle, 1);
            }
        }

        /// <summary>
        /// Angle of the line from the left dot to the right dot in degrees, in screen axes where y
        /// grows downward. For example, left (100, 200) and right (300, 150) give atan2(−50, 200) ≈
        /// −14.04.
        /// </summary>
        public double LineOfPressureAngle
        {
            get
            {
                var dx = (LineValues[1].X - LineValues[0].X);
                var dy = (LineValues[1].Y - LineValues[0].Y);
                var angle = Math.Atan2(dy, dx);
                angle = angle * 180 / Math.PI;
                return Math.Round(angle, 2);
            }
        }

        public VerticalProgressBarViewModel LeftPressure => LeftFoot.Pressure;
        public VerticalProgressBarViewModel RightPressure => RightFoot.Pressure;
        /// <summary>
        /// Each footprint gets half the gap as an outer margin, so together they are Distance
        /// apart.
        /// </summary>
        public Thickness LeftFootMargin => new Thickness(0, 0, Distance / 2, 0);
        public Thickness RightFootMargin => new Thickness(Distance / 2, 0, 0, 0);
        public SingleFoot2dViewModel LeftFoot { get; set; }
        public SingleFoot2dViewModel RightFoot { get; set; }
        public double Width { get; internal set; }
        public double Height { get; internal set; }

        /// <summary>
        /// The total x range grows with the gap: 5 gives −502.5 to 502.5. _getLeftX and _getRightX
        /// also use TotalXMax as the half-range for per-foot x.
        /// </summary>
        public double TotalXMin => -500 - _distance / 2 ;
        public double TotalXMax => 500 + _distance / 2 ;
        public double TotalYMin => -300;
        public double TotalYMax => 300;

        public double LeftOffset => -250 - _distance / 2;
        public double RightOffset => 250 + _distance / 2;

        /// <summary>
        /// Left plate offset: minus half the plate size minus half the calculation gap. For the
        /// Kistler9260AA3 type the plate's Y size is used as its width.
        /// </summary>
        public double CalcLeftOffset
        {
            get
            {
                ForcePlateTypeHelper.GetSize(User.Settings.ForcePlateType, out var sizeX, out var sizeY);
                var sz = (User.Settings.ForcePlateType == ForcePlateType.Kistler9260AA3 ? sizeY : sizeX);
                return -sz / 2 - CalcDistance / 2; 
            }
        }


        public double CalcRightOffset
        {
            get
            {
                ForcePlateTypeHelper.GetSize(User.Settings.ForcePlateType, out var sizeX, out var sizeY);
                var sz = (User.Settings.ForcePlateType == ForcePlateType.Kistler9260AA3 ? sizeY : sizeX);
                return sz/2 + CalcDistance / 2;
            }
        }

        private bool _isSynchronizeButtonVisible = true;

        public bool IsSynchronizeButtonVisible
        {
            get { return _isSynchronizeButtonVisible; }
            set
            {
                _isSynchronizeButtonVisible = value;
                // Only the derived Visibility is notified, which is what the view reads.
                NotifyOfPropertyChange(() => SynchronizeButtonVisibility);
            }
        }

        public Visibility SynchronizeButtonVisibility
        {
            get { return IsSynchronizeButtonVisible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public double Distance
        {
            get { return _distance; }
            // The footprint margins derive from the gap, so they are notified with it. The setter
            // does not re-map the traces; Rescale does that after changing Distance.
            set
            {
                _distance = value;
                NotifyOfPropertyChange("Distance");
                NotifyOfPropertyChange("LeftFootMargin");
                NotifyOfPropertyChange("RightFootMargin");
            }
        }

        /// <summary>
        /// The pixel-space traces are bound by the view, while the *Origin collections keep the raw
        /// values so SetCoPTraces can rebuild the pixel ones after any size change.
        /// </summary>
        private PointCollection _coPTrace = new PointCollection();
        private PointCollection _coPTraceLeft = new PointCollection();
        private PointCollection _coPTraceRight = new PointCollection();
        private PointCollection _coPTraceOrigin = new PointCollection();
        private PointCollection _coPTraceLeftOrigin = new PointCollection();
        private PointCollection _coPTraceRightOrigin = new PointCollection();

        public PointCollection CoPTraceLeftOrigin => _coPTraceLeftOrigin;
        public PointCollection CoPTraceRightOrigin => _coPTraceRightOrigin;
        public PointCollection CoPTraceOrigin => _coPTraceOrigin;

        public PointCollection CoPTrace
        {
            get
            {
                return _coPTrace;
            }
            // Keeps the raw points, then builds the pixel collection on the UI thread.
            // PointCollection is a dispatcher-bound Freezable, so it is created there for the
            // bindings to use; Invoke runs synchronously, so the notification sees the new
            // collection.
            set
            {
                _coPTraceOrigin = value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _coPTrace = new PointCollection(value.Select(x => new Point(_getTotalX(x.X), _getTotalY(x.Y))));
                });
                NotifyOfPropertyChange("CoPTrace");
            }
        }

        public PointCollection CoPTraceLeft
        {
            get
            {
                return _coPTraceLeft;
            }
            // Same pattern as CoPTrace, but x goes through the left-foot mapping.
            set
            {
                _coPTraceLeftOrigin = value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _coPTraceLeft = new PointCollection(value.Select(x => new Point(_getLeftX(x.X), _getTotalY(x.Y))));
                });
                NotifyOfPropertyChange("CoPTraceLeft");
            }
        }


        public PointCollection CoPTraceRight
        {
            get
            {
                return _coPTraceRight;
            }
            // Same pattern as CoPTrace, but x goes through the right-foot mapping.
            set
            {
                _coPTraceRightOrigin = value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _coPTraceRight = new PointCollection(value.Select(x => new Point(_getRightX(x.X), _getTotalY(x.Y))));
                });
                NotifyOfPropertyChange("CoPTraceRight");
            }
        }

        /// <summary>
        /// Re-maps all three raw traces with the current sizes without replacing the raw data; both
        /// the view's SizeChanged handler and Rescale call it.
        /// </summary>
        private void SetCoPTraces()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _coPTrace = new PointCollection(_coPTraceOrigin.Select(x => new Point(_getTotalX(x.X), _getTotalY(x.Y))));
                _coPTraceRight = new PointCollection(_coPTraceRightOrigin.Select(x => new Point(_getRightX(x.X), _getTotalY(x.Y))));
                _coPTraceLeft = new PointCollection(_coPTraceLeftOrigin.Select(x => new Point(_getLeftX(x.X), _getTotalY(x.Y))));
            });
            NotifyOfPropertyChange("CoPTrace");
            NotifyOfPropertyChange("CoPTraceLeft");
            NotifyOfPropertyChange("CoPTraceRight");
        }

        public PointCollection LineValues = new PointCollection();

        /// <summary>
        /// Optional callbacks, each invoked with the new value when its matching flag setter runs;
        /// a null callback is skipped.
        /// </summary>
        public Action<bool> LeftEnabledChanged { get; set; }
        public Action<bool> LeftDotEnabledChanged { get; set; }

        public Action<bool> RightEnabledChanged { get; set; }
        public Action<bool> RightDotEnabledChanged { get; set; }

        public Action<bool> TotalEnabledChanged { get; set; }
        public Action<bool> TotalDotEnabledChanged { get; set; }

        public Action<bool> CopLineEnabledChanged { get; set; }

        public Action<bool> FootprintEnabledChanged { get; set; }

        public Action<bool> FeetOutlineEnabledChanged { get; set; }

        private bool _leftEnabled = true;
        public bool LeftEnabled
        {
            get { return _leftEnabled; }
            set
            {
                _leftEnabled = value;
                NotifyOfPropertyChange("LeftEnabled");
                NotifyOfPropertyChange(() => LeftImage);
                this.LeftEnabledChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// The setter only changes the flag; the dot appears or disappears on the next UpdateTotal,
        /// which LeftDot triggers.
        /// </summary>
        private bool _leftDotEnabled = true;
        public bool LeftDotEnabled
        {
            get { return _leftDotEnabled; }
            set
            {
                _leftDotEnabled = value;
                NotifyOfPropertyChange("LeftDotEnabled");
                NotifyOfPropertyChange(() => LeftDotImage);
                this.LeftDotEnabledChanged?.Invoke(value);
            }
        }

        private bool _rightEnabled = true;
        public bool RightEnabled
        {
            get { return _rightEnabled; }
            set
            {
                _rightEnabled = value;
                NotifyOfPropertyChange("RightEnabled");
                NotifyOfPropertyChange(() => RightImage);
                this.RightEnabledChanged?.Invoke(value);
            }
        }

        private bool _rightDotEnabled = true;

        public bool RightDotEnabled
        {
            get { return _rightDotEnabled; }
            set
            {
                _rightDotEnabled = value;
                NotifyOfPropertyChange("RightDotEnabled");
                NotifyOfPropertyChange(() => RightDotImage);
                this.RightDotEnabledChanged?.Invoke(value);
            }
        }

        private bool _totalEnabled = true;
        public bool TotalEnabled
        {
            get { return _totalEnabled; }
            set
            {
                _totalEnabled = value;
                NotifyOfPropertyChange("TotalEnabled");
                NotifyOfPropertyChange(() => TotalImage);
                this.TotalEnabledChanged?.Invoke(value);
            }
        }

        private bool _totalDotEnabled = true;
        public bool TotalDotEnabled
        {
            get { return _totalDotEnabled; }
            set
            {
                _totalDotEnabled = value;
                NotifyOfPropertyChange("TotalDotEnabled");
                NotifyOfPropertyChange(() => TotalDotImage);
                this.TotalDotEnabledChanged?.Invoke(value);
            }
        }

        private bool _footprintEnabled = true;
        public bool FootprintEnabled
        {
            get { return _footprintEnabled; }
            set
            {
                _footprintEnabled = value;
                NotifyOfPropertyChange(() => FootprintEnabled);
                NotifyOfPropertyChange(() => FootprintImage);
                this.FootprintEnabledChanged?.Invoke(value);
            }
        }

        private bool _feetOutlineEnabled = true;
        public bool FeetOutlineEnabled
        {
            get { return _feetOutlineEnabled; }
            set
            {
                _feetOutlineEnabled = value;
                NotifyOfPropertyChange(() => FeetOutlineEnabled);
                NotifyOfPropertyChange(() => FeetOutlineImage);
                this.FeetOutlineEnabledChanged?.Invoke(value);
            }
        }

        private bool _copLineEnabled = true;
        public bool CopLineEnabled
        {
            get { return _copLineEnabled; }
            set
            {
                _copLineEnabled = value;
                NotifyOfPropertyChange(() => CopLineEnabled);
                NotifyOfPropertyChange(() => CopLineImage);
                this.CopLineEnabledChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// The paths come in ON/OFF pairs: an even index is the ON image and the next odd index is
        /// OFF. The image properties below rely on this order and these positions.
        /// </summary>
        public string[] ImageSources { get; } =
        {
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-curves-Left-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-curves-Left-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-curves-Right-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-curves-Right-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-curves-Total-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-curves-Total-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-COP-dot-left-curves-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-dot-left-curves-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-dot-right-curves-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-dot-right-curves-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-dot-total-curves-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings curves/Affichage-CoP-dot-total-curves-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-COP-trace-left-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-CoP-trace-left-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-CoP-trace-right-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-CoP-trace-right-OFF.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-CoP-trace-total-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-CoP-trace-total-OFF.png",
            @"/Resources/feet_trace_outlined.png",
            @"/Resources/feet_trace_gray.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-CoP-Line-ON.png",
            @"/Resources/pictogram/Settings pictogram/settings plates/Affichage-CoP-Line-OFF.png",
            @"/Resources/Feet_Outline_dark.png",
            @"/Resources/Feet_Outline_light_inactive.png",
        };

        public string LeftImage => LeftEnabled ? ImageSources[0] : ImageSources[1];
        public string RightImage => RightEnabled ? ImageSources[2] : ImageSources[3];
        public string TotalImage => TotalEnabled ? ImageSources[4] : ImageSources[5];

        public string LeftDotImage => LeftDotEnabled ? ImageSources[6] : ImageSources[7];
        public string RightDotImage => RightDotEnabled ? ImageSources[8] : ImageSources[9];
        public string TotalDotImage => TotalDotEnabled ? ImageSources[10] : ImageSources[11];

        public string LeftTraceImage => _traceLeftEnabled ? ImageSources[12] : ImageSources[13];
        public string RightTraceImage => _traceRightEnabled ? ImageSources[14] : ImageSources[15];
        public string TotalTraceImage => _traceTotalEnabled ? ImageSources[16] : ImageSources[17];
        public string FootprintImage => _footprintEnabled ? ImageSources[18] : ImageSources[19];
        public string CopLineImage => _copLineEnabled ? ImageSources[20] : ImageSources[21];
        public string FeetOutlineImage => _feetOutlineEnabled ? ImageSources[22] : ImageSources[23];

        /// <summary>
        /// Shares _copLineEnabled with CopLineEnabled, but this setter does not invoke
        /// CopLineEnabledChanged. Any value other than Visible turns the flag off, and the getter
        /// then reports Collapsed.
        /// </summary>
        public Visibility CopLineVisibility
        {
            get => _copLineEnabled ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _copLineEnabled = value == Visibility.Visible;
                NotifyOfPropertyChange(() => CopLineVisibility);
                NotifyOfPropertyChange(() => CopLineImage);
                
            }
        }

        /// <summary>
        /// Shares _footprintEnabled with FootprintEnabled, but this setter does not invoke
        /// FootprintEnabledChanged.
        /// </summary>
        public Visibility FootprintVisibility
        {
            get => _footprintEnabled ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _footprintEnabled = value == Visibility.Visible;
                NotifyOfPropertyChange(() => FootprintVisibility);
                NotifyOfPropertyChange(() => FootprintImage);
            }
        }

        public Visibility FeetOutlineVisibility
        {
            get => _feetOutlineEnabled ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _feetOutlineEnabled = value == Visibility.Visible;
                NotifyOfPropertyChange(() => FeetOutlineVisibility);
                NotifyOfPropertyChange(() => FeetOutlineImage);
            }
        }

        /// <summary>
        /// Trace flags exist only through the Visibility properties below; no bool property or
        /// callback is attached to them.
        /// </summary>
        private bool _traceLeftEnabled = true;
        private bool _traceRightEnabled = true;
        private bool _traceTotalEnabled = true;


        public Visibility TraceLeftVisibility
        {
            get => _traceLeftEnabled ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _traceLeftEnabled = value == Visibility.Visible;
                NotifyOfPropertyChange(() => TraceLeftVisibility);
                NotifyOfPropertyChange(() => LeftTraceImage);
            }
        }

        public Visibility TraceRightVisibility
        {
            get => _traceRightEnabled ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _traceRightEnabled = value == Visibility.Visible;
                NotifyOfPropertyChange(() => TraceRightVisibility);
                NotifyOfPropertyChange(() => RightTraceImage);
            }
        }

        public Visibility TraceTotalVisibility
        {
            get => _traceTotalEnabled ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _traceTotalEnabled = value == Visibility.Visible;
                NotifyOfPropertyChange(() => TraceTotalVisibility);
                NotifyOfPropertyChange(() => TotalTraceImage);
            }
        }

        public double CalcDistance { get; private set; }

        /// <summary>
        /// Left, Right and Total only flip flags and fire callbacks; they do not touch the canvas.
        /// </summary>
        public void Left()
        {
            LeftEnabled = !LeftEnabled;
        }

        public void Right()
        {
            RightEnabled = !RightEnabled;
        }

        public void Total()
        {
            TotalEnabled = !TotalEnabled;
        }

        /// <summary>
        /// Hides the existing ellipse right away, then redraws if a total trace exists. The redraw
        /// also drops the dot from the canvas while its flag is off.
        /// </summary>
        public void LeftDot()
        {
            LeftDotEnabled = !LeftDotEnabled;
            if (_leftCop != null)
                _leftCop.Visibility = LeftDotEnabled ? Visibility.Visible : Visibility.Hidden;
            if (_coPTrace.Count > 0)
            {
                UpdateTotal();
            }
        }

        public void RightDot()
        {
            RightDotEnabled = !RightDotEnabled;
            if (_rightCop != null)
                _rightCop.Visibility = RightDotEnabled ? Visibility.Visible : Visibility.Hidden;
            if (_coPTrace.Count > 0)
            {
                UpdateTotal();
            }
        }

        public void TotalDot()
        {
            TotalDotEnabled = !TotalDotEnabled;
            if (_totalCop != null)
                _totalCop.Visibility = TotalDotEnabled ? Visibility.Visible : Visibility.Hidden;
            if (_coPTrace.Count > 0)
            {
                UpdateTotal();
            }
        }

        /// <summary>
        /// The setter treats Hidden as off, so the Visibility getter reports Collapsed afterwards,
        /// not Hidden.
        /// </summary>
        public void LeftTrace()
        {
            this.TraceLeftVisibility = !_traceLeftEnabled ? Visibility.Visible : Visibility.Hidden;
        }

        public void RightTrace()
        {
            this.TraceRightVisibility = !_traceRightEnabled ? Visibility.Visible : Visibility.Hidden;
        }

        public void TotalTrace()
        {
            this.TraceTotalVisibility = !_traceTotalEnabled ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// The setter flips the flag first, and the existing polyline's visibility then follows the
        /// new value. A redraw adds a fresh line only while the flag is on.
        /// </summary>
        public void CopLine()
        {
            this.CopLineVisibility = !_copLineEnabled ? Visibility.Visible : Visibility.Hidden;
            if(_copLine != null)
                _copLine.Visibility = _copLineEnabled ? Visibility.Visible : Visibility.Hidden;
            if (_coPTrace.Count > 0)
            {
                UpdateTotal();
            }
        }

        /// <summary>
        /// The feet receive the value the getter reports, which is Collapsed when the footprint is
        /// turned off.
        /// </summary>
        public void Footprint()
        {
            this.FootprintVisibility = !_footprintEnabled ? Visibility.Visible : Visibility.Hidden;
            LeftFoot.Visibility = this.FootprintVisibility;
            RightFoot.Visibility = this.FootprintVisibility;
        }
        
        public void FeetOutline()
        {
            this.FeetOutlineVisibility = !_feetOutlineEnabled ? Visibility.Visible : Visibility.Hidden;
            LeftFoot.OutlineVisibility = this.FeetOutlineVisibility;
            RightFoot.OutlineVisibility = this.FeetOutlineVisibility;
        }

        /// <summary>
        /// Places both feet from the given positions and angles, then notifies the distance and
        /// angle values derived from them.
        /// </summary>
        public void SynchronizeFeet(double lX, double lY, double rX, double rY, double leftAngle, double rightAngle)
        {
            this.LeftFoot.SetFoot(lX, lY, leftAngle);
            this.RightFoot.SetFoot(rX, rY, rightAngle);
            NotifyOfPropertyChange("LeftFoot");
            NotifyOfPropertyChange("FeetDistanceY");
            NotifyOfPropertyChange("FeetDistanceX");
            NotifyOfPropertyChange("LeftFootAngle");
            NotifyOfPropertyChange("RightFootAngle");
        }
    }
}
