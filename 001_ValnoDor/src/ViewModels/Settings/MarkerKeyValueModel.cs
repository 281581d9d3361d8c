/*
 * One bindable entry that pairs a Key with a boolean Value and an optional colour. Value toggles
 * and colour requests are reported to the owner through the OnValueChange and OnColorChange
 * callback properties, not through events.
 */
using ValnoDor.ViewModels.Shared.Controls;
using System;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Settings
{
    public class MarkerKeyValueModel : CoreViewModel
    {
        private bool _value;
        private bool _isColorSelectionEnabled;
        private SolidColorBrush _color;
        public SolidColorBrush Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                NotifyOfPropertyChange(nameof(Color));
            }
        }

        public bool IsColorSelectionEnabled
        {
            get
            {
                return _isColorSelectionEnabled;
            }
            set
            {
                _isColorSelectionEnabled = value;
                NotifyOfPropertyChange(nameof(IsColorSelectionEnabled));
            }
        }

        /// <summary>
        /// Passes this entry to the owner so it knows which marker's colour to change. It does
        /// nothing when no callback is assigned.
        /// </summary>
        public void SetColor()
        {
            OnColorChange?.Invoke(this);
        }

        public bool Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
                // Runs after the notification on every assignment, including one that repeats the
                // current value.
                OnValueChange?.Invoke();
            }
        }

        public string Key { get; set; }

        public Action OnValueChange { get; set; }

        public Action<MarkerKeyValueModel> OnColorChange { get; set; }

        public MarkerKeyValueModel():base(true)
        {
        }
    }
}
