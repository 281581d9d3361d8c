/*
 * Drives a horizontal progress bar with a movable position ellipse and chapter markers, and turns
 * mouse clicks and drags on it into published Jump events. Position is kept as a fraction in
 * _percentage and drawn as Width, which is that fraction times the usable bar width _barWidth.
 * SetWidth must run after the view is attached, because it reads the view's ActualWidth, subtracts
 * the margins, and then recomputes Width and the frame-based marker positions. Mouse handlers
 * write the fraction directly and publish it; only the Percentage setter also moves the drawn bar.
 */
namespace ValnoDor.ViewModels.Shared
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Caliburn.Micro;
    using Controls;
    using Models.Entities;
    using Views.Shared;

    public class ProgressBarViewModel : CoreViewModel
    {
        #region Constructors

        public ProgressBarViewModel(int cornerRadius = 0, bool subscribe = false) : base(subscribe)
        {
            LeftRightMargin = new Thickness();
            _cornerRadius = cornerRadius;
            // The bar accepts clicks only when it subscribes, unless CanJump is set later.
            CanJump = subscribe;
            _color = new SolidColorBrush(Colors.Blue);
            ViewAttached += (v, c) => _view = GetView() as ProgressBarView;
        }
        #endregion
        #region Fields

        /// <summary>
        /// Usable bar width in pixels; stays 200 until SetWidth measures the view.
        /// </summary>
        double _barWidth = 200;
        double _percentage;
        int _cornerRadius;
        SolidColorBrush _color;
        bool _canJump;
        ProgressBarView _view;
        Visibility _percentageVisibility;
        Thickness _leftRightMargin;
        double _width;
        /// <summary>
        /// Cleared for 50 ms after a click, so a drag event from the same press does not publish a
        /// second jump.
        /// </summary>
        bool _canDrag = true;

        #endregion

        #region Properties

        public BindableCollection<ChapterMarkerViewModel> ChapterMarkers { get; } = new BindableCollection<ChapterMarkerViewModel>();

        public double MaxWidth => _barWidth;

        public int CornerRadius => _cornerRadius;

        public Thickness EllipsePosition => new Thickness(Width, 0, 0, 0);

        public Thickness LeftRightMargin
        {
            get { return _leftRightMargin; }
            set
            {
                _leftRightMargin = value;
                NotifyOfPropertyChange(() => Width);
                NotifyOfPropertyChange(() => MaxWidth);
            }
        }

        public string PercentageLabel => Math.Round(Percentage * 100).ToString();

        public SolidColorBrush Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                NotifyOfPropertyChange(() => Color);
            }
        }

        public Visibility EllipseVisible { get; internal set; }

        public double Width
        {
            get { return _width; }
            // Negative widths, such as those from a negative fraction, are clamped to 0.
            internal set { _width = value >= 0 ? value : 0; }
        }

        public bool CanJump
        {
            get { return _canJump; }
            set
            {
                _canJump = value;
                EllipseVisible = value? Visibility.Visible:Visibility.Collapsed;
                NotifyOfPropertyChange(() => CanJump);
                NotifyOfPropertyChange(() => EllipseVisible);
            }
        }

        public double MaxValue { get; set; }
        public double MinValue => 0;//min barre de progression
        public double Step { get; set; }

        public double Percentage
        {
            get { return _percentage; }
            set
            {
                // The setter takes 0–100 but stores and returns a fraction. Setting 25 stores
                // 0.25; with a 200-pixel bar, Width becomes 50 and PercentageLabel shows "25".
                _percentage = value / 100;
                Width = _barWidth * _percentage;
                NotifyOfPropertyChange(() => PercentageLabel);
                NotifyOfPropertyChange(() => Width);
                NotifyOfPropertyChange(() => MaxWidth);
                NotifyOfPropertyChange(() => EllipsePosition);
            }
        }

        public bool HasMarkers { get; set; }

        public void SetMarkerActive(string name, bool active = true)
        {
            var marker = ChapterMarkers.FirstOrDefault(x => x.Name == name);
            if (marker != null) marker.IsActive = active;
        }

        /// <summary>
        /// With a frame, the position is frame × bar width / 800, so frame 400 on a 200-pixel bar
        /// sits at 100. Without a frame, Frame is -1, the marker sits at the current Width and it
        /// starts active.
        /// </summary>
        public void AddMarkerAtPosition(string name, int? frame = null)
        {
            // Uses the matching marker type's color, or the fixed color #00a553 when no type has
            // this name.
            var markerType = MarkersLogic.GetAllMarkerTypes().FirstOrDefault(x => x.Name == name);
            ChapterMarkers.Add(new ChapterMarkerViewModel(markerType?.Color ?? "#00a553")
            {
                Name = name,
                Frame = frame ?? -1,
                Position = (frame != null ? ((int)frame * _barWidth / 800) : Width),
                IsActive = frame == null
            });
        }

        public void RepositionMarkers()
        {
            // Only markers with a frame above 0 follow a width change; markers added without a
            // frame (-1) keep their pixel position.
            foreach (var marker in ChapterMarkers.Where(x => x.Frame > 0))
            {
                marker.Position = (marker.Frame * _barWidth / 800);
            }
        }

        public void DeleteMarker(string name)
        {
            var marker = ChapterMarkers.FirstOrDefault(x => x.Name == name);
            if (marker != null) ChapterMarkers.Remove(marker);
        }

        public Visibility PercentageVisibility
        {
            get { return _percentageVisibility; }
            set
            {
                _percentageVisibility = value;
                NotifyOfPropertyChange(() => PercentageVisibility);
            }
        }

        #endregion

        #region Methods

        private void Jump()
        {
            // Publishes the current fraction, not a 0–100 value, as the single parameter of a Jump
            // event on the inherited aggregator.
            _events.PublishOnCurrentThread(new EventEntity
            {
                MethodName = nameof(Jump),
                MethodParameters = new object[1] { Percentage }
            });
        }

        public void MouseDown(MouseButtonEventArgs e)
        {
            if (CanJump)
            {
                var position = e.GetPosition(_view);
                // Clicking a marker jumps exactly to it. Otherwise X is offset by 10 pixels, so X
                // = 110 on a 200-pixel bar gives 0.5.
                if ((e.OriginalSource as FrameworkElement).DataContext is ChapterMarkerViewModel marker)
                {
                    _percentage = (marker.Position / _barWidth);
                }
                else
                {
                    _percentage = ((position.X - 10) / _barWidth);
                }
                _canDrag = false;
                // The delay continues on a pool thread, so re-enabling goes through the view's
                // dispatcher.
                Task.Delay(50).ContinueWith(_ => _view.Dispatcher.Invoke(() => _canDrag = true));
                Jump();
            }
        }

        public void Drag(MouseEventArgs e)
        {
            // Only a left-button drag over the bar itself, not over a marker, publishes jumps, and
            // never within 50 ms of a click.
            if (CanJump && !((e.OriginalSource as FrameworkElement).DataContext is ChapterMarkerViewModel) && _canDrag && e.LeftButton == MouseButtonState.Pressed)
            {
                var position = e.GetPosition(_view);
                _percentage = ((position.X - 10) / _barWidth);
                Jump();
            }
        }

        public void SetWidth()
        {
            _barWidth = _view.ActualWidth;
            // Example: a 420-pixel view with 10-pixel margins on each side gives a 400-pixel bar,
            // and a fraction of 0.5 then draws Width 200.
            _barWidth -= (LeftRightMargin.Left + LeftRightMargin.Right);
            Width = _barWidth * _percentage;
            RepositionMarkers();
            NotifyOfPropertyChange(() => Width);
            NotifyOfPropertyChange(() => MaxWidth);
            NotifyOfPropertyChange(() => EllipsePosition);
        }

        #endregion
    }
}
