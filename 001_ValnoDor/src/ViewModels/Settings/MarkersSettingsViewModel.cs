/*
 * Edits marker types and the cursor color. Predefined and custom markers are loaded from
 * MarkersLogic into two bindable lists, and new custom names can be added after validation. Colors
 * come from a hue bar and a saturation/value rectangle in the attached view. The mouse handlers
 * turn pointer positions into clamped fractions, and Jump and JumpRectangle turn those fractions
 * into brushes through ColorFromHSV. Each marker's OnColorChange copies SelectedColorRectangle
 * onto that marker. Save writes the cursor color, enabled flags, custom markers, colors, order and
 * the optimal-zone flag, then refreshes the user's settings. _view is only set once ViewAttached
 * fires, so the mouse handlers need an attached view.
 */
using GongSolutions.Wpf.DragDrop;
using ValnoDor.Models.Entities;
using ValnoDor.Views.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Settings
{
    public class MarkersSettingsViewModel : SettingsBaseViewModel, IDropTarget
    {
        /// <summary>
        /// The setter sets IsChanged even when the value is the same, which is why the constructor
        /// clears IsChanged after assigning this property.
        /// </summary>
        public bool EnableOptimalZone {
            get { return _enableOptimalZone; }
            set { 
                _enableOptimalZone = value; 
                IsChanged = true; 
                NotifyOfPropertyChange("EnableOptimalZone"); } }

        public BindableCollection<MarkerKeyValueModel> PredefinedMarkers { get; set; }
        public BindableCollection<MarkerKeyValueModel> CustomMarkers { get; set; }
        private SolidColorBrush _selectedColor;
        private SolidColorBrush _selectedColorRectangle;
        private SolidColorBrush _cursorSelectedColor;
        private Color _color;
        private Thickness _colorSelectorPosition;
        private Thickness _rectangleSelectorPosition;
        private string _customMarkerTextBox;
        private MarkersSettingsView _view;
        private bool _rainbowColorPickerEnable;
        private double _percentage;
        /// <summary>
        /// -1 means that no point in the rectangle has been picked yet. Jump only uses these values
        /// for the rectangle color once both are 0 or more.
        /// </summary>
        private double _percentageRectangleX = -1;
        private double _percentageRectangleY = -1;
        private double _colorPercentage;
        /// <summary>
        /// Cleared on each mouse press and set again 50 ms later, so Drag and DragRectangle ignore
        /// movement right after the press that already placed the selector.
        /// </summary>
        private bool _canDrag;
        private bool _enableOptimalZone;

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                NotifyOfPropertyChange("Color");
            }
        }

        public SolidColorBrush SelectedColor
        {
            get => _selectedColor;
            set
            {
                _selectedColor = value;
                NotifyOfPropertyChange("SelectedColor");
            }
        }

        public SolidColorBrush SelectedColorRectangle
        {
            get => _selectedColorRectangle;
            set
            {
                _selectedColorRectangle = value;
                NotifyOfPropertyChange("SelectedColorRectangle");
            }
        }

        public SolidColorBrush CursorSelectedColor
        {
            get => _cursorSelectedColor;
            set
            {
                // Unlike the other color properties, this one sets IsChanged, because this is the
                // brush that Save stores as the cursor color.
                IsChanged = true;
                _cursorSelectedColor = value;
                NotifyOfPropertyChange("CursorSelectedColor");
            }
        }

        public Thickness ColorSelectorPosition
        {
            get => _colorSelectorPosition;
            set
            {
                _colorSelectorPosition = value;
                NotifyOfPropertyChange("ColorSelectorPosition");
            }
        }

        public Thickness RectangleSelectorPosition
        {
            get => _rectangleSelectorPosition;
            set
            {
                _rectangleSelectorPosition = value;
                NotifyOfPropertyChange("RectangleSelectorPosition");
            }
        }

        public void SetCursorColor()
        {
            if (SelectedColorRectangle != null)
            {
                CursorSelectedColor = SelectedColorRectangle;
            }
            else
            {
                CursorSelectedColor = new SolidColorBrush(Colors.LightGray);
            }
        }
        

        /// <summary>
        /// The length and Required attributes are checked by CanAddCustomMarker through Validator,
        /// not by the setter. The setter raises CanAddCustomMarker so the add command is evaluated
        /// again on every change.
        /// </summary>
        [MaxLength(20)]
        [MinLength(3)]
        [Required]
        public string CustomMarkerTextBox
        {
            get => _customMarkerTextBox;
            set
            {
                _customMarkerTextBox = value;
                NotifyOfPropertyChange("CustomMarkerTextBox");
                NotifyOfPropertyChange("CanAddCustomMarker");
            }
        }

        public bool IsRainbowColorPickerEnabled
        {
            get => _rainbowColorPickerEnable;
            set
            {
                _rainbowColorPickerEnable = value;
                NotifyOfPropertyChange("IsRainbowColorPickerEnabled");
            }
        }

        public bool CanAddCustomMarker
        {
            get
            {
                List<System.ComponentModel.DataAnnotations.ValidationResult> results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // A null or empty box fails Required, so results is not empty and the && below
                // short-circuits before ToLowerInvariant can run on null.
                Validator.TryValidateProperty(CustomMarkerTextBox, new ValidationContext(this) { MemberName = "CustomMarkerTextBox" }, results);

                // Names are compared without regard to case against both lists, so "Foot" is
                // refused when "foot" exists. This also keeps added names from producing duplicate
                // keys in Save's ToDictionary calls.
                return results.Count == 0 &&
                       !CustomMarkers.Any(x => x.Key.ToLowerInvariant() == CustomMarkerTextBox.ToLowerInvariant()) &&
                       !PredefinedMarkers.Any(x => x.Key.ToLowerInvariant() == CustomMarkerTextBox.ToLowerInvariant());
            }
        }

        public MarkersSettingsViewModel()
        {
            // A stored cursor color string is parsed back with ColorConverter. A null or empty
            // string falls back to light gray.
            if (User.Settings.CursorColor != null && User.Settings.CursorColor != "")
            {
                CursorSelectedColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(User.Settings.CursorColor));
            }
            else
            {
                CursorSelectedColor = new SolidColorBrush(Colors.LightGray);
            }

            EnableOptimalZone = User.Settings.IsOptimalZoneEnabled;

            SelectedColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff0000"));
            Color = SelectedColor.Color;

            List<MarkerType> entities = MarkersLogic.GetAllMarkerTypes();

            // The view is fetched when it attaches. Each resize of the rainbow bar stores the new
            // ActualWidth and calls Jump, so the selector moves to the same fraction of the new
            // width. Until the first resize, _barWidth keeps its initial 200.
            ViewAttached += (v, c) =>
            {
                _view = GetView() as MarkersSettingsView;
                _view.RainbowBar.SizeChanged += (_, __) =>
                {
                    _barWidth = _view.RainbowBar.ActualWidth;
                    Jump();
                };
            };

            // Create Key Value Model

            PredefinedMarkers = new BindableCollection<MarkerKeyValueModel>
                (
                    entities.Where(x => x.IsPredefined).OrderBy(x => x.Order).Select(x => new MarkerKeyValueModel()
                    {
                        Key = x.Name,
                        Value = x.IsEnabled,
                        Color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(x.Color ?? "#00a553")),
                        OnValueChange = () => { IsChanged = true; },
                        OnColorChange = marker =>
                        {
                            // Choosing a marker's color copies the current rectangle brush onto
                            // that marker and sets IsChanged. Markers with no stored color start
                            // from a fixed default string.
                            IsChanged = true;
                            marker.Color = SelectedColorRectangle;
                        },
                    })
                );

            // Custom markers are built the same way, from the entities that are not predefined,
            // sorted by their stored Order.
            CustomMarkers = new BindableCollection<MarkerKeyValueModel>(entities.Where(x => !x.IsPredefined).OrderBy(x => x.Order).Select(x => new MarkerKeyValueModel()
            {
                Key = x.Name,
                Value = x.IsEnabled,
                Color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(x.Color ?? "#00a553")),
                OnValueChange = () => { IsChanged = true; },
                OnColorChange = marker =>
                {
                    IsChanged = true;
                    marker.Color = SelectedColorRectangle;
                },
            })
            );
            // Cleared after loading because the setters above have already set the flag.
            IsChanged = false;
        }

        public void AddCustomMarker()
        {
            // A new marker is enabled, takes the current rectangle color, and copies
            // IsRainbowColorPickerEnabled. This keeps its color-selection flag in step with the
            // markers that ToggleColorSelection flips.
            CustomMarkers.Add(new MarkerKeyValueModel()
            {
                Key = CustomMarkerTextBox,
                Value = true,

                IsColorSelectionEnabled = IsRainbowColorPickerEnabled,
                Color = SelectedColorRectangle,

                OnValueChange = () => { IsChanged = true; },
                OnColorChange = marker =>
                {
                    IsChanged = true;
                    marker.Color = SelectedColorRectangle;
                },
            });
            IsChanged = true;
            // Clearing the text raises CanAddCustomMarker, which then fails Required and disables
            // adding until a new name is typed.
            CustomMarkerTextBox = null;
        }
         
        public void ToggleColorSelection()
        {
            IsRainbowColorPickerEnabled = !IsRainbowColorPickerEnabled;

            if (PredefinedMarkers != null && PredefinedMarkers.Count > 0)
            {
                foreach (MarkerKeyValueModel markerKeyValueModel in PredefinedMarkers)
                {
                    // Each marker's flag is inverted on its own rather than assigned from
                    // IsRainbowColorPickerEnabled. AddCustomMarker seeds new markers from the
                    // picker flag so they flip together with the rest.
                    markerKeyValueModel.IsColorSelectionEnabled = !markerKeyValueModel.IsColorSelectionEnabled;
                }
            }

            if (CustomMarkers != null && CustomMarkers.Count > 0)
            {
                foreach (MarkerKeyValueModel markerKeyValueModel in CustomMarkers)
                {
                    markerKeyValueModel.IsColorSelectionEnabled = !markerKeyValueModel.IsColorSelectionEnabled;
                }
            }
        }

        /// <summary>
        /// Only custom markers are removed here. The removal reaches storage only when Save passes
        /// the remaining list to MarkersLogic.
        /// </summary>
        public void Delete(MarkerKeyValueModel marker)
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to delete this marker type \nand all corresponding capture markers?",
                    "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                CustomMarkers.Remove(marker);
                IsChanged = true;
            }
        }

        /// <summary>
        /// One handler is shared by DragOver and Drop, so the standard reordering applies within a
        /// list.
        /// </summary>
        private readonly DefaultDropHandler _defaultDropHandler = new DefaultDropHandler();

        public void DragOver(IDropInfo dropInfo)
        {
            // Only drags within the same list get the default handling, so markers are not moved
            // between the predefined and custom lists.
            if (dropInfo.TargetCollection == dropInfo.DragInfo.SourceCollection)
            {
                _defaultDropHandler.DragOver(dropInfo);
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.TargetCollection == dropInfo.DragInfo.SourceCollection)
            {
                _defaultDropHandler.Drop(dropInfo);
                // Reordering sets IsChanged because Save stores each marker's list position as its
                // order.
                IsChanged = true;
            }
        }

        public void Drag(MouseEventArgs e)
        {
            if (_canDrag && e.LeftButton == MouseButtonState.Pressed)
            {
                CalculatePosition(e);
            }
        }

        public void MouseDown(MouseButtonEventArgs e)
        {
            _canDrag = false;
            CalculatePosition(e);

            // The continuation may run off the UI thread, so the flag is set back through the
            // view's Dispatcher.
            System.Threading.Tasks.Task.Delay(50)
                .ContinueWith(_ => _view.Dispatcher.Invoke(() => _canDrag = true));
        }

        public void DragRectangle(MouseEventArgs e)
        {
            if (_canDrag && e.LeftButton == MouseButtonState.Pressed)
            {
                CalculateRectanglePosition(e);
            }
        }

        public void MouseDownRectangle(MouseButtonEventArgs e)
        {
            _canDrag = false;
            // Only presses whose source is a Border move the rectangle point. The delayed
            // re-enable runs in either case.
            if (e.Source is Border)
            {
                CalculateRectanglePosition(e);
            }

            System.Threading.Tasks.Task.Delay(50)
                .ContinueWith(_ => _view.Dispatcher.Invoke(() => _canDrag = true));
        }

        private double _barWidth = 200;

        /// <summary>
        /// Example with _barWidth 200, _percentage 0.45 and _colorPercentage 0.5: the selector
        /// margin becomes 90, and the bar color is hue 180 at full saturation and value. If a
        /// rectangle point exists, its color is recomputed with the new hue. Otherwise the
        /// rectangle brush becomes ColorFromHSV(0, 0, 0.5), which is 128 in each channel.
        /// </summary>
        private void Jump()
        {
            ColorSelectorPosition = new Thickness(_percentage * _barWidth, 0, 0, 0);

            var color = ColorFromHSV(_colorPercentage * 360, 1, 1);
            SelectedColor = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
            Color = SelectedColor.Color;

            if (SelectedColorRectangle != null && _percentageRectangleX >= 0 && _percentageRectangleY >= 0)
            {
                color = ColorFromHSV(_colorPercentage * 360, _percentageRectangleX, 1 - _percentageRectangleY);
            }
            else
            {
                color = ColorFromHSV(0, 0, 0.5);
            }
            
            SelectedColorRectangle = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
        }

        private void JumpRectangle()
        {
            // The 0..1 vertical fraction maps linearly to -200..200 and is capped at 190. For
            // example, 0.5 gives 0, and 1 gives 200, which is cut to 190. Horizontally, 0.5 gives
            // 380.
            double rectangleY = _percentageRectangleY * 400 - 200;
            if (rectangleY > 190)
            {
                rectangleY = 190;
            }

            RectangleSelectorPosition = new Thickness(_percentageRectangleX * 760, rectangleY, 0, 0);
            // The horizontal fraction is the saturation and the inverted vertical fraction is the
            // value, so the top edge is the brightest. The hue comes from the last bar position.
            var color = ColorFromHSV(_colorPercentage * 360, _percentageRectangleX, 1 - _percentageRectangleY);
            SelectedColorRectangle = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
        }

        private void CalculatePosition(MouseEventArgs e)
        {
            double pos = e.GetPosition(_view.RainbowBar).X;
            // The selector offset subtracts 10 before dividing, while the hue uses the raw
            // position. With _barWidth 200 and X 110, _percentage is 0.5 and _colorPercentage is
            // 0.55, which gives hue 198. Both are clamped to 0..1, so clicks past either end pin
            // to that end.
            _percentage = (pos - 10) / _barWidth;
            _colorPercentage = (pos) / _barWidth;

            if (_percentage > 1)
                _percentage = 1;
            else if (_percentage < 0)
                _percentage = 0;

            if (_colorPercentage > 1)
                _colorPercentage = 1;
            else if (_colorPercentage < 0)
                _colorPercentage = 0;

            Jump();
        }

        private void CalculateRectanglePosition(MouseEventArgs e)
        {
            double posX = e.GetPosition(_view.rectangle).X;
            double posY = e.GetPosition(_view.rectangle).Y;
            // Example: X 390 and Y 50 give 0.5 and 0.25, which is saturation 0.5 and value 0.75.
            // Positions outside the rectangle are clamped to 0..1.
            _percentageRectangleX = (posX - 10) / 760;

            if (_percentageRectangleX > 1)
                _percentageRectangleX = 1;
            else if (_percentageRectangleX < 0)
                _percentageRectangleX = 0;

            _percentageRectangleY = (posY - 0) / 200;

            if (_percentageRectangleY > 1)
                _percentageRectangleY = 1;
            else if (_percentageRectangleY < 0)
                _percentageRectangleY = 0;

            JumpRectangle();
        }

        /// <summary>
        /// Sector-based HSV to RGB: the hue picks one of six 60-degree sectors, f is the position
        /// within that sector, and p, q and t are the reduced channels. Example: hue 90 with
        /// saturation 1 and value 1 gives sector 1 and f 0.5. Convert.ToInt32 rounds half to even,
        /// so q is 128, and the result is (128, 255, 0). Hue 360 wraps through the modulo to sector
        /// 0 with f 0, the same as hue 0.
        /// </summary>
        private static System.Drawing.Color ColorFromHSV(double hue, double saturation, double value)
        {
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (hi == 0)
                return System.Drawing.Color.FromArgb(255, v, t, p);
            if (hi == 1)
                return System.Drawing.Color.FromArgb(255, q, v, p);
            if (hi == 2)
                return System.Drawing.Color.FromArgb(255, p, v, t);
            if (hi == 3)
                return System.Drawing.Color.FromArgb(255, p, q, v);
            if (hi == 4)
                return System.Drawing.Color.FromArgb(255, t, p, v);
            return System.Drawing.Color.FromArgb(255, v, p, q);
        }

        public override void Save()
        {
            if (!IsChanged)
            {
                base.Save();
                return;
            }

            try
            {
                // The cursor brush is stored in its string form, with light gray's string as the
                // fallback for an empty one. The constructor parses this string back.
                UserSettingsLogic.UpdateCursorColorSettings(User.Settings.Id, CursorSelectedColor.ToString() != null && CursorSelectedColor.ToString() != "" ? CursorSelectedColor.ToString() : new SolidColorBrush(Colors.LightGray).ToString());

                // ToDictionary throws on duplicate keys, which lands in the catch below.
                // CanAddCustomMarker refuses names already in either list, without regard to case.
                MarkersLogic.ToggleMarkerTypes(PredefinedMarkers.ToDictionary(x => x.Key, x => x.Value));

                MarkersLogic.SaveCustomMarkers(CustomMarkers.ToDictionary(x => x.Key, x => x.Value));

                MarkersLogic.SaveMarkerColors(CustomMarkers.Concat(PredefinedMarkers).ToDictionary(x => x.Key, x => x.Color?.ToString()));

                // Custom markers get orders 0..n-1 and predefined markers follow them. With 2
                // custom and 3 predefined markers, the predefined orders are 2, 3 and 4.
                MarkersLogic.SaveMarkersOrder(CustomMarkers.Select((m, i) => new Tuple<string, int>(m.Key, i)).ToDictionary(x => x.Item1, x => x.Item2));
                var customCount = CustomMarkers.Count;
                MarkersLogic.SaveMarkersOrder(PredefinedMarkers.Select((m, i) => new Tuple<string, int>(m.Key, i + customCount)).ToDictionary(x => x.Item1, x => x.Item2));

                UserSettingsLogic.UpdateOptimalZoneSettings(User.Settings.Id, EnableOptimalZone);

                // Settings are reloaded after all the writes, so the change events raised next see
                // the stored values.
                User.RefreshSettings();
                User.Settings.TriggerCursorColorChanged();
                User.Settings.TriggerOptimalZoneChanged();
            }
            catch (Exception)
            {
                // On any failure, IsChanged stays set and base.Save is skipped, so the edits
                // remain pending.
                MessageBox.Show($"Saving settings error");
                return;
            }

            IsChanged = false;

            base.Save();
        }
    }
}
