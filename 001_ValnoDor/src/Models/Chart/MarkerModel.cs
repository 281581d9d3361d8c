/*
 * Draws a labelled vertical marker on a WPF Canvas, tied to a data index rather than a fixed x.
 * Its x is index * Width / MaxPoints, so UpdatePosition can re-place it when the chart width
 * changes. The line and both end dots carry the label as tooltip and a z-index of 100 to draw
 * above lower-indexed elements. SetPosition(int, double) and SetHeight only store values;
 * UpdatePosition and SetPosition(double) redraw.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValnoDor.Models.Chart
{
    public class MarkerModel : Caliburn.Micro.Screen
    {
        private double _xPosition, _yTopPosition, _yBottomPosition;
        /// <summary>
        /// Number of data points spanning Width: with 800 points, index 200 on a width of 1000 sits
        /// at x = 250. A value of 0 gives infinity or NaN, not an exception.
        /// </summary>
        public int MaxPoints { get; set; } = 800;
        public Ellipse TopEnd { get; }
        public Ellipse BottomEnd { get; }
        public Line Line { get; }
        public void UpdateOnCanvas(Canvas canvas)
        {
            RemoveFromCanvas(canvas);
            AddToCanvas(canvas);
        }
        /// <summary>
        /// With equal z-indexes, later children are drawn on top, so the dots cover the line's
        /// ends.
        /// </summary>
        private void AddToCanvas(Canvas canvas)
        {
            canvas.Children.Add(Line);
            canvas.Children.Add(TopEnd);
            canvas.Children.Add(BottomEnd);
        }

        private void RemoveFromCanvas(Canvas canvas)
        {
            canvas.Children.Remove(TopEnd);
            canvas.Children.Remove(BottomEnd);
            canvas.Children.Remove(Line);
        }

        public string Label { get; set; }
        public int Index { get; set; }
        public double Width { get; set; }
        private double _size = 4.0;

        public MarkerModel(int index, double yTopPosition, double yBottomPosition, string label, string color)
        {
            SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            // Width has not been set yet and is 0, so every new marker starts at x 0 until
            // UpdatePosition or SetPosition(double) runs.
            double offsetX = index * Width / MaxPoints;
            _xPosition = offsetX;
            Index = index;
            _yTopPosition = yTopPosition;
            _yBottomPosition = yBottomPosition;
            Label = label;

            TopEnd = new Ellipse
                     {
                         ToolTip = Label,
                         Width = _size,
                         Height = _size,
                         Stroke = brush,
                         Fill = brush,
                         Margin = new System.Windows.Thickness(
                        offsetX - _size / 2.0,
                        yTopPosition,
                        0.0,
                        0.0)
                     };
            BottomEnd = new Ellipse
                        {
                            ToolTip = Label,
                            Width = _size,
                            Height = _size,
                            Stroke = brush,
                            Fill = brush,
                            Margin = new System.Windows.Thickness(
                           offsetX - _size / 2.0,
                           yBottomPosition,
                           0.0,
                           0.0)
                        };

            Line = new Line()
                   {
                       ToolTip = Label,
                       Y1 = yTopPosition,
                       Y2 = yBottomPosition,
                       X1 = offsetX,
                       X2 = offsetX,
                       Stroke = brush,
                       StrokeThickness = 0.5
                   };
            // All three shapes share z-index 100, so they rise above children with the default of
            // 0.
            Canvas.SetZIndex(Line, 100);
            Canvas.SetZIndex(TopEnd, 100);
            Canvas.SetZIndex(BottomEnd, 100);
        }

        public void SetHeight(double yTopPosition, double yBottomPosition)
        {
            _yTopPosition = yTopPosition;
            _yBottomPosition = yBottomPosition;
        }
        /// <summary>
        /// Stores index, width and the derived x without calling Update, so the shapes move only on
        /// the next UpdatePosition or SetPosition(double).
        /// </summary>
        public void SetPosition(int index, double width)
        {
            Index = index;
            Width = width;
            _xPosition = index * Width / MaxPoints;
        }
        /// <summary>
        /// Recomputes x from the stored Index and redraws; for example, Index 400 at width 600
        /// gives x = 300.
        /// </summary>
        public void UpdatePosition(double width)
        {
            Width = width;
            _xPosition = Index * Width / MaxPoints;
            Update();
        }
        /// <summary>
        /// Sets x directly and leaves Index unchanged, so a later UpdatePosition moves the marker
        /// back to the position derived from Index.
        /// </summary>
        public void SetPosition(double position)
        {
            _xPosition = position;
            Update();
        }

        private void Update()
        {
            BottomEnd.Margin = new System.Windows.Thickness(
                _xPosition - _size / 2.0,
                _yBottomPosition,
                0.0,
                0.0);

            TopEnd.Margin = new System.Windows.Thickness(
                                _xPosition - _size / 2.0,
                                _yTopPosition,
                                0.0,
                                0.0);

            Line.X1 = _xPosition;
            Line.X2 = _xPosition;
            Line.Y1 = _yTopPosition;
            Line.Y2 = _yBottomPosition;
        }
    }
}
