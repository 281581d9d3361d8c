/*
 * Holds the state of a vertical bar whose fill height follows a percentage. The setter turns a 0
 * to 100 value into a fraction and scales it by the bar height. That height starts at 200 and is
 * measured again from the attached view by CalculateFill. Height never goes below zero, and the
 * label shows the rounded percent.
 */
using Caliburn.Micro;
using ValnoDor.Views.Shared;
using System;
using System.Windows;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Shared
{
    public class VerticalProgressBarViewModel : CoreViewModel
    {
        public VerticalProgressBarViewModel(int cornerRadius = 0, bool subscribe = false)
            : base(subscribe)
        {
            _color = new SolidColorBrush(Colors.Blue);

            ViewAttached += (v, c) =>
            {
                _view = GetView() as VerticalProgressBarView;
            };
        }

        private VerticalProgressBarView _view;

        private double _barHeight = 200.0;
        private double _percentage = 0;
        private SolidColorBrush _color;
        public double MaxHeight { get { return _barHeight; } }
        /// <summary>
        /// Math.Round uses banker's rounding, so a fraction of 0.125 shows "12" and 0.375 shows
        /// "38".
        /// </summary>
        public string PercentageLabel { get { return Math.Round(Percentage * 100).ToString(); } }

        public SolidColorBrush Color
        {
            get { return _color; }
            set { _color = value; NotifyOfPropertyChange("Color"); }
        }
        public Visibility EllipseVisible { get; internal set; }

        private double _height;
        public double Height
        {
            get { return _height; }
            // Negative values clamp to 0; the setter raises no notification, so callers notify.
            internal set { _height = value >= 0 ? value : 0; }
        }

        public double MaxValue { get; set; }
        public double MinValue { get { return 0; } }

        public double Percentage
        {
            get { return _percentage; }
            set
            {
                // The input is 0 to 100, but the getter returns the fraction: setting 50 with a
                // 200 bar stores 0.5 and gives Height 100.
                _percentage = value / 100;
                Height = _barHeight * _percentage;
                NotifyOfPropertyChange("PercentageLabel");
                NotifyOfPropertyChange("Height");
                NotifyOfPropertyChange("MaxHeight");
            }
        }

        private Visibility _percentageVisibility;
        public Visibility PercentageVisibility
        {
            get { return _percentageVisibility; }
            set { _percentageVisibility = value; NotifyOfPropertyChange("PercentageVisibility"); }
        }

        public void CalculateFill()
        {
            // Needs the view to be attached, since _view is set only on ViewAttached. 21 units are
            // kept back, so a view 221 tall gives a 200 bar, and a view under 21 tall gives a
            // negative bar, which clamps Height to 0.
            _barHeight = _view.ActualHeight - 21;
            Height = _barHeight * _percentage;
            NotifyOfPropertyChange("Height");
            NotifyOfPropertyChange("MaxHeight");
        }
    }
}
