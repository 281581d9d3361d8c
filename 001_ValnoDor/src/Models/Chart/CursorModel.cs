/*
 * Draws a vertical cursor on a WPF Canvas as a line at one x between two y values, with a small
 * filled dot at each end, all sharing one brush. The constructor builds the three shapes from a
 * color string. SetPosition moves them, and the Brush setter recolors them. Positions are applied
 * through each dot's Margin and the line's coordinates, so the shapes only appear once AddToCanvas
 * or UpdateOnCanvas has put them into a canvas.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValnoDor.Models.Chart
{
    public class CursorModel : Caliburn.Micro.Screen
    {
        private double _xPosition, _yTopPosition, _yBottomPosition;
        private SolidColorBrush _brush;
        public Ellipse TopEnd { get; private set; }
        public Ellipse BottomEnd { get; private set; }
        public Line Line { get; private set; }
        /// <summary>
        /// Setting the brush re-strokes all three shapes and refills both dots at once.
        /// </summary>
        public SolidColorBrush Brush
        {
            get { return _brush; }
            set
            {
                _brush = value;
                SetLine();
            }
        }
        /// <summary>
        /// WPF throws when an element that already has a parent is added again, so the shapes are
        /// removed first. Removing an absent child does nothing, which makes this work for the
        /// first placement too.
        /// </summary>
        public void UpdateOnCanvas(Canvas canvas)
        {
            RemoveFromCanvas(canvas);
            AddToCanvas(canvas);
        }
        /// <summary>
        /// Calling this twice without removing in between throws, because each shape would already
        /// belong to a canvas.
        /// </summary>
        public void AddToCanvas(Canvas canvas)
        {
            canvas.Children.Add(TopEnd);
            canvas.Children.Add(BottomEnd);
            canvas.Children.Add(Line);
        }
        public void RemoveFromCanvas(Canvas canvas)
        {
            canvas.Children.Remove(TopEnd);
            canvas.Children.Remove(BottomEnd);
            canvas.Children.Remove(Line);
        }

        /// <summary>
        /// Dot diameter, also used to centre each dot horizontally on the cursor's x.
        /// </summary>
        private double _size = 4.0;
        public CursorModel(double xPosition, double yTopPosition, double yBottomPosition, string color)
        {
            // An unrecognized color string throws here, before any shape exists.
            Color newColor = (Color)ColorConverter.ConvertFromString(color);
            _brush = new SolidColorBrush(newColor);
            _xPosition = xPosition;
            _yTopPosition = yTopPosition;
            _yBottomPosition = yBottomPosition;

            // The left margin centres the dot on x: for x = 100 and size 4 the left edge is 98.
            // The top margin is y itself, so each dot hangs just below its y value.
            TopEnd = new Ellipse
                     {
                         Width = _size,
                         Height = _size,
                         Stroke = _brush,
                         Fill = _brush,
                         Margin = new System.Windows.Thickness(
                        _xPosition - _size / 2.0,
                        _yTopPosition,
                        0.0,
                        0.0)
                     };
            BottomEnd = new Ellipse
                        {
                            Width = _size,
                            Height = _size,
                            Stroke = _brush,
                            Fill = _brush,
                            Margin = new System.Windows.Thickness(
                           _xPosition - _size / 2.0,
                           _yBottomPosition,
                           0.0,
                           0.0)
                        };

            Line = new Line()
                   {
                       Y1 = _yTopPosition,
                       Y2 = _yBottomPosition,
                       X1 = _xPosition,
                       X2 = _xPosition,
                       Stroke = _brush,
                       StrokeThickness = 1.0
                   };
            SetLine();
        } 
        private void SetLine()
        {
            TopEnd.Stroke = _brush;
            BottomEnd.Stroke = _brush;
            TopEnd.Fill = _brush;
            BottomEnd.Fill = _brush;
            Line.Stroke = _brush;
        }

        /// <summary>
        /// Only stores the new ends; the shapes keep their old y values until SetPosition calls
        /// Update.
        /// </summary>
        public void SetHeight(double yTopPosition, double yBottomPosition)
        {
            _yTopPosition = yTopPosition;
            _yBottomPosition = yBottomPosition;
        }

        public void SetPosition(double position)
        {
            _xPosition = position;
            Update();
        }

        /// <summary>
        /// Rebuilds both margins and all four line coordinates from the stored fields, so it also
        /// applies any heights saved by SetHeight.
        /// </summary>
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
