/*
 * Holds one labelled value for display and works out its text on each read from a chain of
 * fallbacks: an explicitly set Label or DisplayValue wins, then the matching formatter applied to
 * Name or Value, then the raw Name or Value.ToString(). Setters of these inputs raise
 * notifications for the derived Label, DisplayValue and HasValue, so bindings re-read them. The
 * generic subclass adds a typed Value and formatter that feed the untyped base members.
 */
using System;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class SyvatroValueViewModel : CoreViewModel
    {
        private string _displayName;
        private string _name;
        private string _displayValue;
        private object _value;
        private Func<string, string> _nameFormatter;
        private Func<object, string> _valueFormatter;
        private string _unitName;
        private bool _isReducedAccuracy;

        public SyvatroValueViewModel() : base(true)
        {
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
                NotifyOfPropertyChange(nameof(Label));
            }
        }

        public virtual string Label
        {
            // Example: with Name "temp" and a formatter that upper-cases, Label reads "TEMP" until
            // Label is set; setting Label back to null restores the formatted name.
            get => _displayName ?? NameFormatter?.Invoke(Name) ?? Name;
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(nameof(Label));
            }
        }

        public Func<string, string> NameFormatter
        {
            get => _nameFormatter;
            set
            {
                _nameFormatter = value;
                NotifyOfPropertyChange(nameof(Label));
            }
        }

        public Func<object, string> ValueFormatter
        {
            get => _valueFormatter;
            set
            {
                _valueFormatter = value;
                NotifyOfPropertyChange(nameof(DisplayValue));
            }
        }

        public object Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(HasValue));
            }
        }

        public bool HasValue => Value != null;

        public bool IsReducedAccuracy
        {
            get => _isReducedAccuracy;
            set
            {
                _isReducedAccuracy = value;
                NotifyOfPropertyChange(nameof(IsReducedAccuracy));
            }
        }

        public virtual string DisplayValue
        {
            // A formatter returning null falls through to Value.ToString(); a null Value with no
            // formatter gives null.
            get => _displayValue ?? ValueFormatter?.Invoke(Value) ?? Value?.ToString();
            set
            {
                _displayValue = value;
                NotifyOfPropertyChange(nameof(DisplayValue));
            }
        }
       
        public string UnitText
        {
            get => _unitName;
            set
            {
                _unitName = value;
                NotifyOfPropertyChange(nameof(UnitText));
            }
        }

        /// <summary>
        /// Unit and UnitCoefficient are plain properties and raise no change notification.
        /// </summary>
        public object Unit { get; set; }
        public double UnitCoefficient { get; set; }
    }

    /// <summary>
    /// Typed variant. Value and ValueFormatter here hide the base members rather than override
    /// them, so their setters also fill the base members, which DisplayValue and HasValue read.
    /// </summary>
    public class SyvatroValueViewModel<T> : SyvatroValueViewModel
    {
        private T _value;
        private Func<T, string> _valueFormatter;

        public new T Value
        {
            get => _value;
            set
            {
                _value = value;
                // The base setter raises Value, DisplayValue and HasValue notifications; the two
                // lines below raise the first two again.
                base.Value = value;
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(DisplayValue));
            }
        }

        public new Func<T, string> ValueFormatter
        {
            get => _valueFormatter;
            set
            {
                _valueFormatter = value;
                // The wrapper ignores the object it receives and formats the typed Value instead;
                // a null formatter clears the base one, so DisplayValue falls back to ToString.
                base.ValueFormatter = value == null ? (Func<object, string>)null : _ => value(Value);
                NotifyOfPropertyChange(nameof(DisplayValue));
            }
        }
    }
}
