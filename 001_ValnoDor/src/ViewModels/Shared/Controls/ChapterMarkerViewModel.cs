/*
 * Holds one coloured chapter marker at a frame of a timeline. Its Position setter also derives the
 * left Margin the view binds to, and raises change notices for both.
 */
using System.Windows;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Shared.Controls {
    public class ChapterMarkerViewModel : CoreViewModel {
        #region Properties

        public SolidColorBrush Color { get; set; }
        private double _position;
        public string Name { get; set; }

        private bool _isActive;
        private string _color;

        public Thickness Margin { get; private set; }

        public int Frame { get; set; }
        #endregion

        public ChapterMarkerViewModel(string color) : base(subscribe: true) {
            _color = color;
            // The colour string is parsed once by WPF's ColorConverter; a string it cannot parse
            // throws here and no marker is built.
            Color = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(color));

        }

        public double Position {
            get => _position;
            set {
                _position = value;
                // Margin shifts the marker 5 units left of Position, so Position 120 gives a left
                // margin of 115. Margin has no notifying setter of its own, so both properties
                // must be announced here.
                Margin = new Thickness(value - 5, 0, 0, 0);
                NotifyOfPropertyChange(nameof(Position));
                NotifyOfPropertyChange(nameof(Margin));
            }
        }

        public bool IsActive {
            get => _isActive;
            set {
                _isActive = value;
                NotifyOfPropertyChange(nameof(IsActive));
            }
        }
    }
}
