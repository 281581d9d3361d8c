/*
 * Backs a numeric spin box for one of seven numeric types. Text typed into StringValue is parsed
 * with a comma accepted as the decimal point, checked against Min, Max and an optional
 * ValueValidator, and only then copied into Value. Increment and Decrement never set Value
 * directly: they format Value plus or minus Change as text and feed it back through StringValue,
 * so each change takes the same parse-and-check path. An accepted value sets CanIncrement and
 * CanDecrement from where it sits in the range and raises ValueChanged, while each attempt that
 * passes the length check updates HasErrors, which drives INotifyDataErrorInfo for StringValue.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class NumericUpDownViewModel<T> : 
        Screen, 
        INotifyDataErrorInfo 
        where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
    {
        private const NumberStyles DecimalStyles =
            NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;

        /// <summary>
        /// Step used by Increment and Decrement; defaults to 1 converted to T through IConvertible,
        /// e.g. 1.0 for double.
        /// </summary>
        public T Change { get; set; } = (T)((IConvertible)1).ToType(typeof(T), CultureInfo.CurrentCulture);

        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        #region increment, decrement
        private bool _canIncrement;
        private bool _canDecrement;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Starts Min and Max at the full range of T, so without further setup only the type's own
        /// limits bound the input; any T other than the seven listed types makes construction
        /// throw.
        /// </summary>
        public NumericUpDownViewModel()
        {
            if (typeof(T) == typeof(int))
            {
                Min = (T)(dynamic)int.MinValue;
                Max = (T)(dynamic)int.MaxValue;
                return;
            }

            if (typeof(T) == typeof(long))
            {
                Min = (T)(dynamic)long.MinValue;
                Max = (T)(dynamic)long.MaxValue;
                return;
            }

            if (typeof(T) == typeof(uint))
            {
                Min = (T)(dynamic)uint.MinValue;
                Max = (T)(dynamic)uint.MaxValue;
                return;
            }

            if (typeof(T) == typeof(ulong))
            {
                Min = (T)(dynamic)ulong.MinValue;
                Max = (T)(dynamic)ulong.MaxValue;
                return;
            }

            if (typeof(T) == typeof(float))
            {
                Min = (T)(dynamic)float.MinValue;
                Max = (T)(dynamic)float.MaxValue;
                return;
            }

            if (typeof(T) == typeof(double))
            {
                Min = (T)(dynamic)double.MinValue;
                Max = (T)(dynamic)double.MaxValue;
                return;
            }

            if (typeof(T) == typeof(decimal))
            {
                Min = (T)(dynamic)decimal.MinValue;
                Max = (T)(dynamic)decimal.MaxValue;
                return;
            }

            throw new Exception("Following type is not supported: " + typeof(T).Name + ".");
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Extra rule run only after a value is inside the range or equal to a bound; a false
        /// result rejects the value just like an out-of-range one, and null means no extra rule.
        /// </summary>
        public Func<T, bool> ValueValidator { get; set; }
        /// <summary>
        /// Null removes that bound. Both bounds are inclusive, because TrySetValue accepts values
        /// strictly inside first and then the exact Min or Max as separate cases.
        /// </summary>
        public T? Max { get; set; }
        public T? Min { get; set; }

        private string _unit;

        public string Unit
        {
            get => _unit;
            set
            {
                _unit = value; 
                NotifyOfPropertyChange(nameof(Unit));
            }
        }

        private string _stringValue;

        public string StringValue 
        {
            get => _stringValue; 
            set
            {
                // Null, or text of 8 characters or more, is dropped entirely: neither _stringValue
                // nor HasErrors changes, since the lifted comparison on a null length is false.
                // Example: Increment from 9999999 produces "10000000", which is ignored, so Value
                // stays 9999999.
                if (value?.Length < 8)
                {
                    _stringValue = value;
                    // The raw text is stored even when it fails to parse, so the box keeps showing
                    // what was typed while HasErrors flags it.
                    HasErrors = !TrySetValue(value);
                }
            }
        }

        /// <summary>
        /// Holds the last accepted value only; rejected text leaves it unchanged.
        /// </summary>
        public T Value { get; private set; }
        /// <summary>
        /// Caliburn.Micro uses this by naming convention as the guard for the Increment action, as
        /// it uses CanDecrement for Decrement; both are updated only when a value is accepted.
        /// </summary>
        public bool CanIncrement
        {
            get => _canIncrement;
            private set
            {
                _canIncrement = value;
                NotifyOfPropertyChange(nameof(CanIncrement));
            }
        }

        public bool CanDecrement
        {
            get => _canDecrement;
            private set
            {
                _canDecrement = value;
                NotifyOfPropertyChange(nameof(CanDecrement));
            }
        }

        private bool _hasErrors;

        public bool HasErrors
        {
            get => _hasErrors; 
            private set
            {
                _hasErrors = value;
                NotifyOfPropertyChange(nameof(HasErrors));
                // Raised on every assignment, even when the flag keeps its value, so a binding
                // re-queries GetErrors for StringValue after each edit.
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(StringValue)));
            }
        }

        public void Increment()
        {
            // ToString uses the current culture, which may write a comma as the decimal separator;
            // TryConvert turns it back into a point, e.g. 1.5 + 1 in a comma culture gives "2,5",
            // parsed as 2.5.
            StringValue = ((dynamic)Value + Change).ToString();
        }

        public void Decrement()
        {
            StringValue = ((dynamic)Value - Change).ToString();
        }

        private bool TrySetValue(string value)
        {
            if (TryConvert(value, out var result) && result != null)
            {
                // Strict comparisons: a value equal to Min or Max fails here and is handled by the
                // two blocks below, which disable the matching action. Example with Min 0 and Max
                // 10: 5 enables both, 0 disables Decrement, 10 disables Increment, 11 returns
                // false.
                if (!Max.HasValue || Max.HasValue && Max.Value.CompareTo(result) > 0)
                {
                    if (!Min.HasValue || Min.HasValue && Min.Value.CompareTo(result) < 0)
                    {
                        if (ValueValidator?.Invoke(result.Value) ?? true)
                        {
                            Value = result.Value;
                            CanDecrement = true;
                            CanIncrement = true;
                            // Raised with null event arguments, before the property notifications.
                            ValueChanged?.Invoke(this, null);
                            NotifyOfPropertyChange(nameof(Value));
                            NotifyOfPropertyChange(nameof(StringValue));
                            return true;
                        }
                    }
                }

                // Reached for out-of-range values and for in-range values the validator rejected;
                // only an exact match with a bound can still succeed from here.
                if (Min.HasValue)
                {
                    if (Min.Value.CompareTo(result) == 0)
                    {
                        if (ValueValidator?.Invoke(result.Value) ?? true)
                        {
                            Value = result.Value;
                            CanDecrement = false;
                            CanIncrement = true;
                            ValueChanged?.Invoke(this, null);
                            NotifyOfPropertyChange(nameof(Value));
                            NotifyOfPropertyChange(nameof(StringValue));
                            return true;
                        }
                    }
                }

                if (Max.HasValue)
                {
                    if (Max.Value.CompareTo(result) == 0)
                    {
                        if (ValueValidator?.Invoke(result.Value) ?? true)
                        {
                            Value = result.Value;
                            CanIncrement = false;
                            CanDecrement = true;
                            ValueChanged?.Invoke(this, null);
                            NotifyOfPropertyChange(nameof(Value));
                            NotifyOfPropertyChange(nameof(StringValue));
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion


        #region convert
        /// <summary>
        /// Returns true with a value when the text parses as T; otherwise value is null. Each comma
        /// becomes a point before parsing with the invariant culture, so "1,5" and "1.5" both read
        /// as 1.5 for floating types, while "1,000.5" becomes "1.000.5" and fails. Null input
        /// throws from Replace.
        /// </summary>
        public bool TryConvert(string input, out T? value)
        {
            value = null;
            var normalized = input.Replace(",", ".");

            if (typeof(T) == typeof(int))
            {
                var outInt = default(int);
                // Integer types accept only an optional sign and surrounding white space, so "2.0"
                // is rejected for int.
                if (int.TryParse(normalized, NumberStyles.Integer, CultureInfo.InvariantCulture, out outInt))
                {
                    value = (T)(dynamic)outInt;
                    return true;
                }
                return false;
            }

            if (typeof(T) == typeof(long))
            {
                var outLong = default(long);
                if (long.TryParse(normalized, NumberStyles.Integer, CultureInfo.InvariantCulture, out outLong))
                {
                    value = (T)(dynamic)outLong;
                    return true;
                }
                return false;
            }

            if (typeof(T) == typeof(uint))
            {
                var outUint = default(uint);
                if (uint.TryParse(normalized, NumberStyles.Integer, CultureInfo.InvariantCulture, out outUint))
                {
                    value = (T)(dynamic)outUint;
                    return true;
                }
                return false;
            }

            if (typeof(T) == typeof(ulong))
            {
                var outUlong = default(ulong);
                if (ulong.TryParse(normalized, NumberStyles.Integer, CultureInfo.InvariantCulture, out outUlong))
                {
                    value = (T)(dynamic)outUlong;
                    return true;
                }
                return false;
            }

            if (typeof(T) == typeof(float))
            {
                var outSingle = default(float);
                // DecimalStyles allows a sign, a decimal point and surrounding white space but no
                // thousands separators or exponent, so "1e3" is rejected.
                if (float.TryParse(normalized, DecimalStyles, CultureInfo.InvariantCulture, out outSingle))
                {
                    value = (T)(dynamic)outSingle;
                    return true;
                }
                return false;
            }

            if (typeof(T) == typeof(double))
            {
                var outDouble = default(double);
                if (double.TryParse(normalized, DecimalStyles, CultureInfo.InvariantCulture, out outDouble))
                {
                    value = (T)(dynamic)outDouble;
                    return true;
                }

                return false;
            }

            if (typeof(T) == typeof(decimal))
            {
                var outDecimal = default(decimal);
                if (decimal.TryParse(normalized, DecimalStyles, CultureInfo.InvariantCulture, out outDecimal))
                {
                    value = (T)(dynamic)outDecimal; 
                    return true;
                }

                return false;
            }

            // Cannot be reached on a constructed instance, since the constructor already throws
            // for any other T.
            return false;
        }
        #endregion

        /// <summary>
        /// Returns one fixed message for StringValue while HasErrors is set, and null for any other
        /// property or when the input is valid.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (HasErrors && propertyName == nameof(StringValue))
                return Enumerable.Repeat("Invalid value", 1).ToList();
            return null;
        }
    }
}
