/*
 * Positions, rotates and scales one foot image inside a 2D view, with a vertical pressure bar
 * beneath it. Input coordinates live in a fixed 500 × 600 reference space. SetFoot maps them onto
 * the current Width and Height. ScaleToFit and Rescale resize Width and Height to the view while
 * keeping their ratio. The reverse flag is fixed at construction; it swaps the left and right
 * images and turns the angle by 180 degrees. Width and Height changes are also pushed to optional
 * callbacks.
 */
using Caliburn.Micro;
using ValnoDor.Views.Shared;
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Shared
{
    public class SingleFoot2dViewModel : Screen
    {
        private bool _isLeft = true;
        private double _width = 250;
        /// <summary>
        /// The starting size is half the 500 × 600 reference, which matches the initial FootScale
        /// of 1 (250 / 500 × 2).
        /// </summary>
        private double _height = 300;
        private const double _widthReference = 500;
        private const double _heightReference = 600;
        private readonly bool _reverse;
        private double _x;
        private double _y;
        private double _angle;
        private SolidColorBrush _brush;
        /// <summary>
        /// Image paths are built by appending fixed file names to the "resources" app setting, so
        /// any separator must already be part of the setting.
        /// </summary>
        private string _path = ConfigurationManager.AppSettings["resources"];
        private Color _color;
        private Visibility _visibility;
        private Visibility _outlineVisibility;

        /// <summary>
        /// Height reserved below the foot for the pressure bar; ScaleToFit subtracts it.
        /// </summary>
        public int ProgressBarHeight => 50;
        public double FootScale { get; internal set; } = 1;
        public VerticalProgressBarViewModel Pressure { get; }
        public SolidColorBrush Brush => _brush;
        public Action<double> OnHeightChange { get; set; }
        public Action<double> OnWidthChange { get; set; }

        //Path des images de pieds
        public string FootImagePath { get; internal set; }
        public string FootOutlineImagePath { get; internal set; }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                NotifyOfPropertyChange(() => Visibility);
            }
        }

        public Visibility OutlineVisibility
        {
            get { return _outlineVisibility; }
            set
            {
                _outlineVisibility = value;
                NotifyOfPropertyChange(() => OutlineVisibility);
            }
        }

        public bool IsLeft
        {
            get { return _isLeft; }
            set
            {
                _isLeft = value;
                // With _reverse the visual side is swapped, so IsLeft true loads the right-foot
                // images.
                var isLeft = _reverse ? !value : value;
                FootImagePath = _path + (isLeft ? "left_footprint_small.png" : "right_footprint_small.png");
                FootOutlineImagePath = _path + (isLeft ? "left_foot_outline_small.png" : "right_foot_outline_small.png");
                NotifyOfPropertyChange(() => IsLeft);
                NotifyOfPropertyChange(() => FootImagePath);
                NotifyOfPropertyChange(() => FootOutlineImagePath);
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                NotifyOfPropertyChange(() => Width);
                OnWidthChange?.Invoke(value);
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                NotifyOfPropertyChange(() => Height);
                OnHeightChange?.Invoke(value);
            }
        }

        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                NotifyOfPropertyChange(() => X);
            }
        }

        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                NotifyOfPropertyChange(() => Y);
            }
        }

        public double Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                NotifyOfPropertyChange(() => Angle);
            }
        }

        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                _brush = new SolidColorBrush(_color);
                NotifyOfPropertyChange(() => Color);
                NotifyOfPropertyChange(() => Brush);
            }
        }

        public SingleFoot2dViewModel(Color color, bool isLeft, bool reverse = false)
        {
            // _reverse must be set before IsLeft, because the IsLeft setter reads it to pick the
            // images; setting Color here builds the first brush.
            _reverse = reverse;
            FootImagePath = _path + "left_footprint_small.png";
            FootOutlineImagePath = _path + "left_foot_outline_small.png";
            Color = color;
            Pressure = new VerticalProgressBarViewModel(0, false);
            IsLeft = isLeft;
        }

        /// <summary>
        /// Both overloads need an attached SingleFoot2dView; otherwise the cast yields null and
        /// reading its size throws.
        /// </summary>
        public void Rescale()
        {
            var width = (GetView() as SingleFoot2dView).ActualWidth;
            var height = (GetView() as SingleFoot2dView).ActualHeight;
            ScaleToFit(width, height);
        }

        public void Rescale(double width)
        {
            var height = (GetView() as SingleFoot2dView).ActualHeight;
            ScaleToFit(width, height);
        }

        public void ScaleToFit(double width, double height)
        {
            // Example: with room of 400 × 450 and a size of 250 × 300, 400 is left for height and
            // the scale is 4/3. Since 250 × 4/3 = 333 fits in 400, the size becomes 333 × 400 and
            // FootScale becomes 1.33.
            height -= ProgressBarHeight;
            var scale = height / Height;
            // If scaling to the height would overflow the width, the width sets the scale instead,
            // keeping the aspect ratio.
            if (Width * scale > width)
            {
                scale = width / Width;
            }

            // Scaling multiplies the current size, and each assignment also fires OnWidthChange or
            // OnHeightChange.
            Width *= scale;
            Height *= scale;
            FootScale = ((Width / _widthReference) * 2);
            NotifyOfPropertyChange(() => FootScale);
        }

        public void SetFoot(double x, double y, double angle)
        {
            // Reference coordinates map to pixels: x 250 with Width 250 gives X 125. y is negated
            // because screen Y grows downward.
            X = (x * Width / _widthReference);
            Y = -(y * Height / _heightReference);
            // Angles are negated; reversed feet add 180 first, so 30 becomes -210 instead of -30.
            Angle = _reverse ? -(angle + 180) : -angle;
        }
    }
}
