using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ValnoDor.Models.Chart;
using ValnoDor.Models.Helpers;
using static ValnoDor.Models.Chart.Enums;

namespace ValnoDor.ViewModels.Shared.Controls.Chart
{
    /// <summary>
    /// One plotted chart series: its raw values, drawn scaled by UnitCoefficient as a polyline with
    /// a marked point whose value SelectedValue shows. Min and max are NaN while it is hidden or
    /// empty, so only visible series set the chart range.
    /// </summary>
    public class SeriesModel : IDisposable
    {
        private double _unitCoefficient;
        private bool _isVisible;
        private double _minValue = double.NaN;
        private double _maxValue = double.NaN;

        public SeriesModel(AllTypes subType, Series seriesType, double unitCoefficient, string unitSymbol, StackPanel panel)
        {
            SubType = subType;
            SeriesType = seriesType;
            MainType = GetChartType(subType);
            SelectedValue = new InstantaneousValueViewModel { TitleLabel = subType.GetDescription() + " " + seriesType.GetDescription() };
            SetUnit(unitCoefficient, unitSymbol, panel);
        }

        public AllTypes SubType { get; }
        public Series SeriesType { get; }
        public ChartType MainType { get; }

        /// <summary>
        /// The newest MaxPoints values are kept, each a MaxPoints-th of the chart width apart.
        /// </summary>
        public int MaxPoints { get; set; } = 800;
        public List<double> Values { get; } = new List<double>();

        public double UnitCoefficient
        {
            get { return _unitCoefficient; }
            set { _unitCoefficient = value; OnValuesChanged(); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                SelectedValue.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                ChangedVisibility?.Invoke(this, EventArgs.Empty);
                OnValuesChanged();
            }
        }

        public bool CanMakeVisibile { get; set; } = true;
        public bool IsUpdatedSinceLastRead { get; private set; }
        public bool AreValuesUpdated { get; private set; }
        public double MinValue => _minValue;
        public double MaxValue => _maxValue;

        public event EventHandler ChangedVisibility;
        public event EventHandler MinChanged;
        public event EventHandler MaxChanged;

        public Polyline Line { get; } = new Polyline { StrokeThickness = 1 };
        public UIElement MarkedPoint { get; } = new Ellipse { Width = 6, Height = 6 };

        /// <summary>
        /// Index of the marked value; below 0 the newest value is marked.
        /// </summary>
        public int MarkedPointIndex { get; set; } = -1;
        public double MarkerPosition { get; private set; }
        public InstantaneousValueViewModel SelectedValue { get; }

        public void AddValue(double value)
        {
            AddRange(new[] { value });
        }

        public void AddRange(IEnumerable<double> values)
        {
            Values.AddRange(values);
            if (Values.Count > MaxPoints)
                Values.RemoveRange(0, Values.Count - MaxPoints);
            OnValuesChanged();
        }

        public void SetUnit(double unitCoefficient, string unitSymbol, StackPanel panel)
        {
            SelectedValue.ValueSuffix = unitSymbol;
            SelectedValue.AdditionalLabel = panel;
            UnitCoefficient = unitCoefficient;
        }

        public void SetColor(Color color)
        {
            var brush = new SolidColorBrush(color);
            Line.Stroke = brush;
            ((Ellipse)MarkedPoint).Fill = brush;
            SelectedValue.Background = brush;
        }

        /// <summary>
        /// Maps values to the canvas as the chart does: axisMin at height + verticalMargin and
        /// axisMax at verticalMargin. The line is rebuilt only when its values changed or on a
        /// forced redraw; the marked point always moves.
        /// </summary>
        public void Update(double width, double height, double verticalMargin, double axisMin, double axisMax, bool valuesChanged, bool forceRedraw)
        {
            double range = axisMax - axisMin == 0 ? 1 : axisMax - axisMin;
            Func<int, Point> point = i => new Point(i * width / MaxPoints, height - (Values[i] * UnitCoefficient - axisMin) * height / range + verticalMargin);
            if (valuesChanged || forceRedraw)
                Line.Points = new PointCollection(Enumerable.Range(0, Values.Count).Select(point));

            int index = MarkedPointIndex < 0 ? Values.Count - 1 : Math.Min(MarkedPointIndex, Values.Count - 1);
            if (index >= 0)
            {
                Point marked = point(index);
                MarkerPosition = marked.X;
                Canvas.SetLeft(MarkedPoint, marked.X - 3);
                Canvas.SetTop(MarkedPoint, marked.Y - 3);
                SelectedValue.Value = Values[index] * UnitCoefficient;
            }
            IsUpdatedSinceLastRead = false;
            AreValuesUpdated = false;
        }

        public void Dispose()
        {
            Values.Clear();
            Line.Points = null;
            ChangedVisibility = null;
            MinChanged = null;
            MaxChanged = null;
        }

        private void OnValuesChanged()
        {
            IsUpdatedSinceLastRead = true;
            AreValuesUpdated = true;
            bool hasValues = IsVisible && Values.Count > 0;
            double min = hasValues ? Values.Min() * UnitCoefficient : double.NaN;
            double max = hasValues ? Values.Max() * UnitCoefficient : double.NaN;
            // A negative coefficient swaps the ends.
            if (min > max)
            {
                double temp = min;
                min = max;
                max = temp;
            }
            if (!min.Equals(_minValue))
            {
                _minValue = min;
                MinChanged?.Invoke(this, EventArgs.Empty);
            }
            if (!max.Equals(_maxValue))
            {
                _maxValue = max;
                MaxChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
