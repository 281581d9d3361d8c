/*
 * Draws line series on a WPF canvas together with a value axis, grid lines, a cursor and labelled
 * markers. Series arrive through AddSeries, go into _allSeries and into a left, right or total
 * list, and each list colours its visible members from its own shade list. Value feeds address
 * those lists by position. Range changes from series set _updateRange, and the next UpdateSeries
 * rebuilds axis labels and grid lines before redrawing the changed lines. OnResize reads sizes
 * from the attached view, clears the canvas and replays the last update in full, so it needs the
 * view to be attached first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using ValnoDor.Models.Chart;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.Views.Shared.Controls.Chart;

namespace ValnoDor.ViewModels.Shared.Controls.Chart
{
    public partial class ChartSeriesViewModel : CoreViewModel, IDisposable
    {
        /// <summary>
        /// Cap compared against each side list: the CanAdd methods count all its series,
        /// _setColorsAndVisibility counts only the visible ones.
        /// </summary>
        public const int MAXVISIBLE = 7;
        public double OptimalZoneStart { get; private set; } = double.NaN;
        /// <summary>
        /// _allSeries holds every added series; _setColors also puts each one into exactly one of
        /// these side lists by its SeriesType.
        /// </summary>
        public List<SeriesModel> _leftSeries { get; private set;} = new List<SeriesModel>();
        public List<SeriesModel> _rightSeries { get; private set; } = new List<SeriesModel>();
        public List<SeriesModel> _totalSeries { get; private set; } = new List<SeriesModel>();
        public List<SeriesModel> _allSeries { get; private set; } = new List<SeriesModel>();
        public int MaxPoints { get; set; } = 800;
        /// <summary>
        /// Every ChartType value, used by _initBounds to seed the bound dictionaries.
        /// </summary>
        private ChartType[] _chartTypes = Enum.GetValues(typeof(ChartType)).Cast<ChartType>().ToArray();
        /// <summary>
        /// One rectangle reused for the optimal zone; _setOptimalZone removes it and inserts it
        /// again on each update.
        /// </summary>
        private Rectangle rect = new Rectangle();
        private List<Color> _leftColorShades = ColorShades.Blue.ToList();
        private List<Color> _rightColorShades = ColorShades.Red.ToList();
        private List<Color> _totalColorShades = ColorShades.Yellow.ToList();
        /// <summary>
        /// Starting range of -1 to 1, used for the axis until a series reports a bound.
        /// </summary>
        private double _previousMax = 1;
        private double _previousMin = -1;
        private CultureInfo _culture = new CultureInfo("en-US");
        /// <summary>
        /// Pixels per axis label: a drawing height of 240 gives 240 / 40 + 1 = 7 labels.
        /// </summary>
        private int _gridLinesPadding = 40;
        private List<Line> _gridLines = new List<Line>();
        private double _verticalMargin = 30;
        private List<MarkerModel> _markerModels = new List<MarkerModel>();

        public ChartSeriesViewModel() : base(true)
        {
            ViewAttached += ChartSeriesViewModel_ViewAttached;
            // Keeps labels short by cutting decimals as magnitude grows, always signed and with
            // en-US digits: 1234.4 gives "+1234", 150 gives "+150", 12.34 gives "+12.3", 3.456
            // gives "+3.46".
            _formatter = num => Math.Abs(num) >= 1000 ?
                num.ToString("+0000;-0000", _culture) :
                Math.Abs(num) >= 100 ?
                    num.ToString("+000;-000", _culture) :
                    Math.Abs(num) >= 10 ?
                        num.ToString("+00.0; -00.0", _culture) :
                        num.ToString("+0.00; -0.00; 00.00", _culture);
            // Falls back to the light gray colour name when the user has not chosen a cursor
            // colour.
            _cursor = new CursorModel(0, 0, 0, User.Settings.CursorColor ?? Colors.LightGray.ToString());
            Background = new SolidColorBrush(Colors.White);
            YAxisBackground = new SolidColorBrush(Colors.LightGray);
            YAxisForeground = new SolidColorBrush(Color.FromRgb(103, 103, 103));
            CurrentValues = new BindableCollection<InstantaneousValueViewModel>();
            _initBounds();
            Syvatro = new SyvatroValuesContainerViewModel();
        }

        /// <summary>
        /// Stores the view and unsubscribes itself, so only the first attachment is captured.
        /// </summary>
        private void ChartSeriesViewModel_ViewAttached(object sender, ViewAttachedEventArgs e)
        {
            _view = this.GetView() as ChartSeriesView;
            this.ViewAttached -= ChartSeriesViewModel_ViewAttached;
        }

        public SyvatroValuesContainerViewModel Syvatro { get; }
        public void SetMarker(string label, bool show = true)
        {
            // Goes through the private setter so the border brush is rebuilt on the view's thread
            // and its notification raised.
            _MarkerColorString = MarkersLogic.GetMarkerColor(label);
            MarkerLabel = label;
            IsMarkerLabelVisible = show;
        }

        public void AddMarker(int frame, string label)
        {
            string colorString = MarkersLogic.GetMarkerColor(label);
            // The marker spans from half a margin below the top to half a margin above the bottom,
            // e.g. height 300 and margin 30 give 15 to 285.
            _markerModels.Add(new MarkerModel(frame, _verticalMargin / 2, _height - _verticalMargin / 2, label, colorString));

            // With no layout yet (_height still 0) nothing is drawn; the next OnResize draws the
            // marker and corrects its height.
            if (_height > 0)
                OnResize();
        }

        public void OnCursorColorChanged()
        {
            // Dispose sets _cursor to null, hence the check.
            if (!IsDisposed)
                _cursor.Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(User.Settings.CursorColor));
        }

        public void OptimalZoneChanged()
        {
            if (!IsDisposed)
                OnResize();
        }

        public void RemoveMarker(string label)
        {
            // Removes every marker with this label, then redraws everything from the view.
            _markerModels.RemoveAll(x => x.Label == label);
            OnResize();
        }

        public bool CanAddLeftSeries()
        {
            // Counts hidden series as well as visible ones.
            return _leftSeries.Count < MAXVISIBLE;
        }

        public bool CanAddRightSeries()
        {
            return _rightSeries.Count < MAXVISIBLE;
        }

        public bool CanAddTotalSeries()
        {
            return _totalSeries.Count < MAXVISIBLE;
        }

        public SeriesModel GetSeries(AllTypes type, Series series)
        {
            // Any Series value other than Left and Right searches the total list; returns null
            // when no series has that subtype.
            switch (series)
            {
                case Series.Left:
                    return _leftSeries.FirstOrDefault(x => x.SubType == type);
                case Series.Right:
                    return _rightSeries.FirstOrDefault(x => x.SubType == type);
                default:
                    return _totalSeries.FirstOrDefault(x => x.SubType == type);
            }
        }

        /// <summary>
        /// Order matters here: the series joins _allSeries before the bounds are recomputed, and
        /// _setColors adds it to its side list and recolours that list.
        /// </summary>
        private void _addSeries(SeriesModel series, bool makeVisible = true)
        {
            if (series == null) throw new ArgumentNullException(nameof(series));

            series.ChangedVisibility += OnVisibilityChange;

            if (makeVisible)
                series.IsVisible = true;


            _allSeries.Add(series);
            CurrentValues.Add(series.SelectedValue);

            // Enumerable.Min over doubles returns NaN if any series has a NaN minimum, and Max
            // returns NaN only if all do; a NaN result leaves the stored bound as it was.
            double min = _allSeries.Min(x => x.MinValue);
            double max = _allSeries.Max(x => x.MaxValue);

            if (!double.IsNaN(min))
            {
                _previousMin = min;
                _updateRange = true;
            }

            if (!double.IsNaN(max))
            {
                _previousMax = max;
                _updateRange = true;
            }

            series.MinChanged += _minChanged;
            series.MaxChanged += _maxChanged;

            _setColors(series);
        }

        /// <summary>
        /// Brings CurrentValues in line with _allSeries: first drops values no series owns any
        /// more, then adds missing ones.
        /// </summary>
        public void RefreshSelectedValues()
        {
            foreach (var obsoleteValue in
                CurrentValues.Where(x => !_allSeries.Any(s => s.SelectedValue == x)).ToList())
            {
                CurrentValues.Remove(obsoleteValue);
            }

            foreach (var series in _allSeries)
            {
                if (!CurrentValues.Contains(series.SelectedValue))
                    CurrentValues.Add(series.SelectedValue);
                // Runs the IsVisible setter again with its current value.
                series.IsVisible = series.IsVisible;
            }

            // Recomputes both bounds the same way _addSeries does and marks the axis for
            // rebuilding.
            var min = _allSeries.Min(x => x.MinValue);
            var max = _allSeries.Max(x => x.MaxValue);

            if (!double.IsNaN(min))
            {
                _previousMin = min;
                _updateRange = true;
            }

            if (!double.IsNaN(max))
            {
                _previousMax = max;
                _updateRange = true;
            }
        }

        /// <summary>
        /// Series added this way are not made visible here; they keep their own IsVisible.
        /// </summary>
        public void AddSeries(IEnumerable<SeriesModel> series)
        {
            foreach (var item in series)
            {
                _addSeries(item, false);
            }
        }

        /// <summary>
        /// The i-th argument feeds the i-th left series in list order, so the number of arguments
        /// must not exceed the number of left series.
        /// </summary>
        public void AddLeftValues(params IEnumerable<double>[] values)
        {
            int count = values.Count();

            for (int i = 0; i < count; i++)
            {
                _leftSeries[i].AddRange(values[i]);
            }
        }

        /// <summary>
        /// Same positional rule as above, one value per series.
        /// </summary>
        public void AddLeftValues(params double[] values)
        {
            int count = values.Count();

            for (int i = 0; i < count; i++)
            {
                _leftSeries[i].AddValue(values[i]);
            }
        }

        public void AddRightValues(params IEnumerable<double>[] values)
        {
            int count = values.Count();

            for (int i = 0; i < count; i++)
            {
                _rightSeries[i].AddRange(values[i]);
            }
        }

        public void AddRightValues(params double[] values)
        {
            int count = values.Count();

            for (int i = 0; i < count; i++)
            {
                _rightSeries[i].AddValue(values[i]);
            }
        }

        public void AddTotalValues(params IEnumerable<double>[] values)
        {
            int count = values.Count();

            for (int i = 0; i < count; i++)
            {
                _totalSeries[i].AddRange(values[i]);
            }
        }

        public void AddTotalValues(params double[] values)
        {
            int count = values.Count();

            for (int i = 0; i < count; i++)
            {
                _totalSeries[i].AddValue(values[i]);
            }
        }

        /// <summary>
        /// With no index and no force, only visible series flagged IsUpdatedSinceLastRead are
        /// redrawn; an index or force selects every visible series.
        /// </summary>
        public void UpdateSeries(int? index = null, bool force = false, bool forceRedraw = false)
        {
            // Stored before the early returns so a later OnResize can replay this index.
            _latestUpdateIndex = index;

            // No canvas exists before the first OnResize.
            if (_canvas == null)
                return;

            var updatedSeries = _allSeries.Where(x => x.IsVisible && (force || index != null || x.IsUpdatedSinceLastRead))
                .ToList();

            if (updatedSeries.Count == 0)
                return;

            // Grid lines and markers are rebuilt before the lines so the series map to the new
            // AxisMin and AxisMax.
            if ((_updateRange || force))
            {
                _addGridLines();
                _updateRange = false;
                foreach (var item in _markerModels)
                {
                    item.UpdatePosition(_width);
                }
            }

            foreach (var series in updatedSeries)
            {
                // The old Line is removed before Update and the current one is added after it, so
                // only one copy of series.Line stays on the canvas.
                var swapLine = series.AreValuesUpdated || force;

                if (swapLine)
                    MainCanvas.Children.Remove(series.Line);

                if (series.IsVisible)
                {
                    if (index != null)
                        series.MarkedPointIndex = index.Value;

                    series.Update(_width, _drawingHeight, _verticalMargin, AxisMin, AxisMax, swapLine, forceRedraw);

                    if (swapLine)
                        MainCanvas.Children.Add(series.Line);
                }
            }
            // The zone is drawn only for percent force units with the default three-series layout
            // and both the user setting and EnableOptimalZone switched on.
            if (User.Settings.IsOptimalZoneEnabled && User.Settings.ChartsUnits.ForceUnit == ForceUnit.Percents && isDefaultConfig && EnableOptimalZone)
            {
                _setOptimalZone();
            }
            // The cursor follows the marker of the first redrawn series.
            _cursor.SetPosition(updatedSeries[0].MarkerPosition);
        }

        /// <summary>
        /// Raised by a series when its visibility changes; recolours its side list and re-checks
        /// the default layout, which may change titles and OptimalZoneStart.
        /// </summary>
        public void OnVisibilityChange(object sender, EventArgs eventArgs)
        {
            var series = sender as SeriesModel;
            if (series == null) return;
            
            _setColorsAndVisibility(series);
            _checkIsDefaultConfig();
        }

        /// <summary>
        /// Needs _view to be set; the sizes come from the view, e.g. height 300 gives a drawing
        /// height of 240 with a 30 margin.
        /// </summary>
        public void OnResize()
        {
            _canvas = _view.MainCanvas;
            _yAxisLabels = _view.YAxisLabels;
            _width = _view.MainCanvas.ActualWidth;
            _height = _view.ActualHeight;
            _drawingHeight = _height - 2 * _verticalMargin;

            // Clearing first means the cursor, markers and marked points are added once each; the
            // forced UpdateSeries below adds grid lines and series lines again.
            _canvas.Children.Clear();
            _cursor.SetHeight(_verticalMargin / 2, _height - _verticalMargin / 2);
            _cursor.UpdateOnCanvas(_canvas);

            _markerModels.ForEach(marker =>
            {
                marker.UpdateOnCanvas(_canvas);
                marker.SetHeight(_verticalMargin / 2, _height - _verticalMargin / 2);
            });

            _allSeries.ForEach(item =>
            {
                if (item.IsVisible)
                    _canvas.Children.Add(item.MarkedPoint);
            });

            // force makes every visible series redraw and rebuilds the axis even when no range has
            // changed.
            UpdateSeries(_latestUpdateIndex, true, true);
        }

        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Unsubscribes from every series before disposing it, then clears and nulls the
        /// collections; only OnCursorColorChanged and OptimalZoneChanged check IsDisposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _allSeries)
            {
                item.MinChanged -= _minChanged;
                item.MaxChanged -= _maxChanged;
                item.ChangedVisibility -= OnVisibilityChange;
                item.Dispose();
            }

            rect = null;
            _canvas.Children.Clear();
            _canvas = null;
            _allSeries.Clear();
            _leftSeries.Clear();
            _rightSeries.Clear();
            _totalSeries.Clear();
            CurrentValues.Clear();
            _gridLines.Clear();
            _leftColorShades.Clear();
            _rightColorShades.Clear();
            _totalColorShades.Clear();
            _cursor = null;

            _allSeries = null;
            _leftSeries = null;
            _rightSeries = null;
            _totalSeries = null;
            CurrentValues = null;
            _gridLines = null;
            _leftColorShades = null;
            _rightColorShades = null;
            _totalColorShades = null;
            IsDisposed = true;
        }

        private void _minChanged(object sender, EventArgs eventArgs)
        {
            // NaN minimums count as double.MaxValue, so a series with no minimum neither wins nor
            // turns the result into NaN; if every minimum is NaN the result stays double.MaxValue
            // and nothing changes.
            double min = _allSeries.Min(x => double.IsNaN(x.MinValue) ? double.MaxValue : x.MinValue);

            if (!double.IsNaN(min) && min != double.MaxValue)
            {
                _previousMin = min;
                _updateRange = true;
            }
        }

        private void _maxChanged(object sender, EventArgs eventArgs)
        {
            // Max already skips NaN unless every value is NaN; unlike _minChanged it assigns
            // without a check.
            double max = _allSeries.Max(x => x.MaxValue);

            _previousMax = max;
            _updateRange = true;
        }

        /// <summary>
        /// Visible series take shades in list order, so the k-th visible series gets shade k. Every
        /// series in the list, visible or not, may become visible only while fewer than 7 are
        /// visible: with 6 visible all get true, with 7 all get false.
        /// </summary>
        private void _setColorsAndVisibility(SeriesModel s)
        {
            int index = 0;
            bool vis;

            switch (s.SeriesType)
            {
                case Series.Left:
                    vis = _leftSeries.Count(x => x.IsVisible) < MAXVISIBLE;
                    _leftSeries.ForEach(item =>
                    {
                        if (item.IsVisible)
                            item.SetColor(_leftColorShades[index++]);

                        item.CanMakeVisibile = vis;
                    });
                    break;
                case Series.Right:
                    vis = _rightSeries.Count(x => x.IsVisible) < MAXVISIBLE;
                    _rightSeries.ForEach(item =>
                    {
                        if (item.IsVisible)
                            item.SetColor(_rightColorShades[index++]);

                        item.CanMakeVisibile = vis;
                    });
                    break;
                case Series.Total:
                    vis = _totalSeries.Count(x => x.IsVisible) < MAXVISIBLE;
                    _totalSeries.ForEach(item =>
                    {
                        if (item.IsVisible)
                            item.SetColor(_totalColorShades[index++]);

                        item.CanMakeVisibile = vis;
                    });
                    break;
            }
        }

        /// <summary>
        /// Adds the series to its side list, then recolours that list the same way as
        /// _setColorsAndVisibility, without touching CanMakeVisibile; any other SeriesType stays
        /// only in _allSeries.
        /// </summary>
        private void _setColors(SeriesModel series)
        {
            int index = 0;

            switch (series.SeriesType)
            {
                case Series.Left:
                    _leftSeries.Add(series);
                    _leftSeries.ForEach(item =>
                    {
                        if (item.IsVisible)
                            item.SetColor(_leftColorShades[index++]);
                    });
                    break;
                case Series.Right:
                    _rightSeries.Add(series);
                    _rightSeries.ForEach(item =>
                    {
                        if (item.IsVisible)
                            item.SetColor(_rightColorShades[index++]);
                    });
                    break;
                case Series.Total:
                    _totalSeries.Add(series);
                    _totalSeries.ForEach(item =>
                    {
                        if (item.IsVisible)
                            item.SetColor(_totalColorShades[index++]);
                    });
                    break;
            }
        }

        /// <summary>
        /// Fills from the top grid line down to OptimalZoneStart: with AxisMin -100, AxisMax 200,
        /// drawing height 240 and margin 30, a start of 165 maps to Y 58, and the top line sits at
        /// Y 30, so the rectangle is 28 high.
        /// </summary>
        private void _setOptimalZone()
        {
            var y1 = getYPositionForValue(OptimalZoneStart);
            var y2 = _gridLinesYPosition.Min();
            // Removed first so repeated updates never stack copies; if the start lies above the
            // top line the zone stays hidden.
            _canvas.Children.Remove(rect);
            if (y1 < y2)
            {
                return;
            }
            rect.Height = y1 - y2;
            rect.Width = _canvas.ActualWidth;

            rect.Fill = new SolidColorBrush(Color.FromRgb(244, 114, 33));
            rect.Fill.Opacity = 0.15;
            // Inserted at index 0 so lines and markers draw over the translucent fill.
            _canvas.Children.Insert(0, rect);
            Canvas.SetTop(rect, y2);
        }

        private double getYPositionForValue(double value)
        {
            // Linear map from value to canvas Y, with larger values higher: AxisMin gives the
            // bottom (drawing height + margin) and AxisMax gives the top (the margin).
            return (_drawingHeight - (value - AxisMin) * _drawingHeight / (AxisMax - AxisMin) + _verticalMargin);
        }

        /// <summary>
        /// Example: drawing height 240 gives 7 labels and a tick of 30 for data from -37 to 182, so
        /// the axis runs from -60 to 210 with ten grid lines.
        /// </summary>
        private void _calculateAxisLabels()
        {
            _numberOfLabels = _drawingHeight / _gridLinesPadding + 1;

            double tempRange = _previousMax - _previousMin;

            // Aims for the label count plus three steps, so _getTick divides the range into that
            // count minus one intervals.
            double tick = _getTick(tempRange, _numberOfLabels + 3);
            AxisMin = _getBound(_previousMin, tick, upper: false);
            AxisMax = _getBound(_previousMax, tick, upper: true);
            double range = AxisMax - AxisMin;
            _gridLinesYPosition = new List<double>((int)_numberOfLabels + 4);
            // A zero range would divide by zero below, so one unit is used.
            if (range == 0.0) { range = 1; }
            // The 0.5% slack lets the loop reach the top line despite rounding in the repeated
            // additions of tick.
            double yTop = range * 1.005;
            double offset;
            for (offset = 0.0; offset <= yTop; offset += tick)
            {
                // Offset 0 is the bottom line at drawing height + margin; offset equal to the
                // range is the top line at the margin.
                _gridLinesYPosition.Add(_drawingHeight - (offset * _drawingHeight) / range + _verticalMargin);
            }

            _yAxisLabels.Children.Clear();
            var labels = new List<double>();

            for (int i = 0; i < _gridLinesYPosition.Count; i++)
            {
                // The first position is the bottom line yet yields the top value, so labels run
                // from the maximum downward; each TextBlock is placed at the mirrored position.
                var label = (_gridLinesYPosition[i] - _verticalMargin) * range / _drawingHeight + AxisMin;
                labels.Add(label);
                var tb = new TextBlock() { Text = _formatter(label) };
                _yAxisLabels.Children.Add(tb);
                Canvas.SetTop(tb, _gridLinesYPosition[_gridLinesYPosition.Count - 1 - i]);
            }
            try
            {
                // Finds the label nearest zero and maps its index back through the same reversal;
                // a label further than 0.001 from zero means no zero line. An empty list makes
                // First throw, which the catch turns into null.
                var nearest = labels.OrderBy(x => Math.Abs(x)).First();
                var index = labels.IndexOf(nearest);
                zeroLinePosition = _gridLinesYPosition[_gridLinesYPosition.Count - index - 1];
                if (Math.Abs(nearest) > 0.001)
                {
                    zeroLinePosition = null;
                }
            }
            catch
            {
                zeroLinePosition = null;
            }
            try
            {
                // Same search for a label of 100; in the example above 90 and 120 are nearest, so
                // the result is null.
                var nearest = labels.OrderBy(x => Math.Abs(100 - x)).First();
                var index = labels.IndexOf(nearest);
                oneHundredLinePosition = _gridLinesYPosition[_gridLinesYPosition.Count - index - 1];
                if (Math.Abs(100 - nearest) > 0.001)
                {
                    oneHundredLinePosition = null;
                }
            }
            catch
            {
                oneHundredLinePosition = null;
            }

        }

        /// <summary>
        /// Rounds the raw step up to at most two significant digits at the step's order of
        /// magnitude: 219 over 9 intervals gives 24.33, exponent 1, and ceil(2.433) * 10 = 30. A
        /// zero step is treated as 1 so Log10 gets a positive argument.
        /// </summary>
        private double _getTick(double range, double tickNumber)
        {
            var rawStep = range / (tickNumber - 1);
            if (rawStep == 0) { rawStep = 1; }
            var exponent = Math.Ceiling(Math.Log10(rawStep) - 1);
            var powerOfTen = Math.Pow(10.0, exponent);
            return Math.Ceiling(rawStep / powerOfTen) * powerOfTen;
        }

        /// <summary>
        /// Snaps outward to a whole number of ticks: with tick 30, -37 gives -60 as the lower bound
        /// and 182 gives 210 as the upper.
        /// </summary>
        private double _getBound(double value, double tick, bool upper)
        {
            if (!upper)
            {
                return tick * Math.Floor(value / tick);
            }
            return tick * Math.Ceiling(value / tick);
        }

        bool IsZeroOrHundredLine(double x)
        {
            // Positions come from the same list as the stored values, so exact comparison matches
            // them; the 100 line is picked out only while the optimal zone setting is off.
            return x == zeroLinePosition || (x == oneHundredLinePosition && !User.Settings.IsOptimalZoneEnabled);
        }

        private void _addGridLines()
        {
            // Positions are recomputed before the old lines are removed, and one new line is drawn
            // per position.
            _calculateAxisLabels();

            _gridLines.ForEach(x => _canvas.Children.Remove(x));
            _gridLines.Clear();

            foreach (var item in _gridLinesYPosition)
            {
                SolidColorBrush lineBackground = new SolidColorBrush(Colors.LightGray);
                // The zero and 100 lines turn black only in percent units with the default layout;
                // every other line stays light gray.
                if (IsZeroOrHundredLine(item) && User.Settings.ChartsUnits.ForceUnit == ForceUnit.Percents && isDefaultConfig)
                {
                    lineBackground = new SolidColorBrush(Color.FromRgb(0,0,0));
                }
                _gridLines.Add(new Line()
                {
                    Y1 = item,
                    Y2 = item,
                    X1 = 0,
                    X2 = _width,
                    Stroke = lineBackground
                });
            }

            _gridLines.ForEach(x => _canvas.Children.Add(x));
        }

        private void _initBounds()
        {
            _maxValues = new Dictionary<ChartType, double>();
            _minValues = new Dictionary<ChartType, double>();

            foreach (var item in _chartTypes)
            {
                _maxValues.Add(item, 1);
                _minValues.Add(item, -1);
            }
        }
        private void _checkIsDefaultConfig()
        {
            // Default layout means exactly three visible series, all of one main type, with one
            // visible in each side list.
            isDefaultConfig = _allSeries.Count(x => x.IsVisible) == 3 && _allSeries.Where(x => x.IsVisible).DistinctBy(x => x.MainType).Count() == 1 && _leftSeries.Count(x => x.IsVisible) == 1 && _rightSeries.Count(x => x.IsVisible) == 1 && _totalSeries.Count(x => x.IsVisible) == 1;

            if (isDefaultConfig == true)
            {
                // The first visible series decides the titles and where the optimal zone starts.
                switch (_allSeries.First(x => x.IsVisible).SubType)
                {
                    case AllTypes.Fx:
                        DefaultShortTitle = "Fx";
                        DefaultTitle = "Anterior Posterior Force";
                        OptimalZoneStart = double.NaN;
                        break;
                    case AllTypes.Fy:
                        DefaultShortTitle = "Fy";
                        DefaultTitle = "Lateral Force";
                        OptimalZoneStart = 19;
                        break;
                    case AllTypes.Fz:
                        DefaultShortTitle = "Fz";
                        DefaultTitle = "Vertical Force";
                        OptimalZoneStart = 165;
                        break;
                    case AllTypes.Tz:
                        DefaultShortTitle = "Tz";
                        DefaultTitle = "Vertical Torque";
                        OptimalZoneStart = 80;
                        break;
                    // Titles are cleared but OptimalZoneStart keeps its previous value, as it does
                    // in the non-default branch below.
                    default:
                        DefaultShortTitle = null;
                        DefaultTitle = null;
                        break;
                }
            }
            else
            {
                DefaultShortTitle = null;
                DefaultTitle = null;
            }
        }
    }
}
