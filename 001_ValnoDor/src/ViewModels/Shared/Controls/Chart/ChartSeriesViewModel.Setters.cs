/*
 * Holds the bindable and shared state of the chart series view model. Each public setter with a
 * backing field raises Caliburn.Micro's property-change notification so bound view elements
 * refresh. The private fields hold what the drawing code passes between calls: the attached view,
 * canvas sizes, axis bounds, grid line positions, cursor, marker colour and the latest update
 * index.
 */
using Caliburn.Micro;
using ValnoDor.Models.Chart;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Shared.Controls.Chart
{
    public partial class ChartSeriesViewModel
    {
        public string DefaultShortTitle { get { return _defaultShortTitle; } set { _defaultShortTitle = value; NotifyOfPropertyChange(() => DefaultShortTitle); } }
        /// <summary>
        /// Plain auto property with no change notification; UpdateSeries reads it as one of the
        /// conditions for drawing the optimal zone.
        /// </summary>
        public bool EnableOptimalZone { get; set;}
        public string DefaultTitle { get { return _defaultTitle; } set { _defaultTitle = value; NotifyOfPropertyChange(() => DefaultTitle); } }
        public string MarkerLabel { get { return _markerLabel; } set { _markerLabel = value; NotifyOfPropertyChange(() => MarkerLabel); } }
        public bool IsMarkerLabelVisible { get { return _isMarkerLabelVisible; } set { _isMarkerLabelVisible = value; NotifyOfPropertyChange(() => IsMarkerLabelVisible); } }
        /// <summary>
        /// Holds one selected value per series; _addSeries and RefreshSelectedValues keep it in
        /// step with _allSeries, and Dispose sets it to null.
        /// </summary>
        public BindableCollection<InstantaneousValueViewModel> CurrentValues { get; protected set; }
        /// <summary>
        /// Its own setter raises no notification; the _MarkerColorString setter raises it after
        /// replacing the brush.
        /// </summary>
        public SolidColorBrush MarkerBorderColor { get; set; }

        public bool IsSyvatroVisible { get { return _isSyvatroVisible; } set { _isSyvatroVisible = value; NotifyOfPropertyChange(() => IsSyvatroVisible); } }

        public Brush Background
        {
            get { return _background; }
            set { _background = value; NotifyOfPropertyChange(() => Background); }
        }

        public Brush YAxisBackground
        {
            get { return _yAxisBackground; }
            set { _yAxisBackground = value; NotifyOfPropertyChange(() => YAxisBackground); }
        }

        public Brush YAxisForeground
        {
            get { return _yAxisForeground; }
            set { _yAxisForeground = value; NotifyOfPropertyChange(() => YAxisForeground); }
        }

        public System.Windows.Controls.Canvas MainCanvas
        {
            get { return _canvas; }
            set { _canvas = value; NotifyOfPropertyChange(() => MainCanvas); }
        }

        /// <summary>
        /// Read-only here; OnResize sets the backing field from the canvas ActualWidth.
        /// </summary>
        public double Width
        {
            get { return _width; }
        }

        public double Height
        {
            get { return _height; }
        }

        public System.Windows.Controls.Canvas YAxisLabels
        {
            get { return _yAxisLabels; }
        }

        /// <summary>
        /// Set by _calculateAxisLabels to whole multiples of the current tick that enclose the data
        /// range.
        /// </summary>
        public double AxisMax { get; protected set; }
        public double AxisMin { get; protected set; }
        /// <summary>
        /// The index last passed to UpdateSeries, stored even when nothing draws, so OnResize can
        /// replay it.
        /// </summary>
        private System.Nullable<int> _latestUpdateIndex;
        /// <summary>
        /// Set when the combined minimum or maximum changes; UpdateSeries rebuilds axis labels and
        /// grid lines and then clears it.
        /// </summary>
        private bool _updateRange;
        private string _defaultShortTitle;
        private string _defaultTitle;
        private string _markerLabel;
        private bool _isMarkerLabelVisible;
        /// <summary>
        /// Null until the first ViewAttached event; OnResize reads the canvas and sizes from it.
        /// </summary>
        private Views.Shared.Controls.Chart.ChartSeriesView _view;
        private Dictionary<ChartType, double> _maxValues;
        private Dictionary<ChartType, double> _minValues;
        private double _numberOfLabels;
        private Func<double, string> _formatter;
        private Brush _background;
        private Brush _yAxisBackground;
        private Brush _yAxisForeground;
        private System.Windows.Controls.Canvas _canvas;
        private double _width;
        private double _height;
        /// <summary>
        /// Height left for plotting after a vertical margin at top and bottom, e.g. 300 - 2 * 30 =
        /// 240.
        /// </summary>
        private double _drawingHeight;
        private System.Windows.Controls.Canvas _yAxisLabels;
        /// <summary>
        /// Canvas Y coordinates of grid lines, listed from the bottom line (largest Y) upward.
        /// </summary>
        private List<double> _gridLinesYPosition;
        private CursorModel _cursor;
        private bool _isSyvatroVisible;
        private string _markerColorString;
        /// <summary>
        /// The setter builds the brush inside the view dispatcher's Invoke, so it runs on the
        /// view's thread; with no view attached the brush stays as it was, but the notification
        /// still fires.
        /// </summary>
        private string _MarkerColorString { get { return _markerColorString; } 
            set { 
                _markerColorString = value;
                _view?.Dispatcher.Invoke(() =>
                {
                    MarkerBorderColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_markerColorString));
                }); 
                NotifyOfPropertyChange(() => MarkerBorderColor); 
            } }
        /// <summary>
        /// Y of the grid line labelled within 0.001 of 0, or of 100 for the next field, otherwise
        /// null; _calculateAxisLabels sets both.
        /// </summary>
        private double? zeroLinePosition;
        private double? oneHundredLinePosition;
        /// <summary>
        /// True only when _checkIsDefaultConfig finds exactly one visible left, right and total
        /// series of one main type.
        /// </summary>
        private bool isDefaultConfig;
    }
}
