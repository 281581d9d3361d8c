/*
 * Holds one live reading for display: a value shown to two decimals, a title, an optional extra
 * label, a suffix, a background and a visibility. Every setter raises its own change notice so
 * bound views refresh.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Shared {
    public class InstantaneousValueViewModel : Caliburn.Micro.Screen {
        #region Properties

        private double _value;

        public double Value {
            // The value is truncated toward zero, not rounded: 3.149 shows as 3.14 and -3.149 as
            // -3.14. The full value is still stored.
            get => Math.Truncate(_value * 100d) / 100d;
            set {
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        private SolidColorBrush _background;
        private string _titleLabel;
        private object _additionalLabel;

        /// <summary>
        /// Starts hidden until a caller sets Visibility.
        /// </summary>
        private Visibility _visibility = Visibility.Collapsed;
        private string _valueSuffix;

        public string ValueSuffix {
            get => _valueSuffix;
            set {
                _valueSuffix = value;
                NotifyOfPropertyChange(nameof(ValueSuffix));
            }
        }

        /// <summary>
        /// Applied only when TitleLabel is assigned, so it must be set before the title to take
        /// effect.
        /// </summary>
        public bool SimplifyName { get; set; } = true;



        public object AdditionalLabel {
            get => _additionalLabel;
            set {
                _additionalLabel = value;
                NotifyOfPropertyChange(nameof(AdditionalLabel));
            }
        }

        public string TitleLabel {
            get => _titleLabel;
            set {
                if (SimplifyName) {
                    // The three axis tags are stripped, which can leave doubled spaces. For
                    // example, "Force (Vertical) Left" becomes "Force  Left" and then "Force
                    // Left". A null title throws here.
                    _titleLabel = value.Replace("(Ant.-Pos.)", "")
                        .Replace("(Lateral)", "")
                        .Replace("(Vertical)", "");
                    // Collapses every run of two or more whitespace characters into a single
                    // space.
                    _titleLabel = System.Text.RegularExpressions.Regex.Replace(_titleLabel, @"\s{2,}", " ", RegexOptions.Compiled | RegexOptions.ECMAScript | RegexOptions.CultureInvariant);
                    // Trims the ends, which stripping a trailing tag can leave as a space: "Force
                    // (Vertical)" ends as "Force".
                    _titleLabel = _titleLabel.Trim();
                }
                else {
                    _titleLabel = value;
                }

                NotifyOfPropertyChange(nameof(TitleLabel));
            }
        }

        public SolidColorBrush Background {
            get => _background;
            set {
                _background = value;
                NotifyOfPropertyChange(nameof(Background));
            }
        }

        public Visibility Visibility {
            get => _visibility;
            set {
                _visibility = value;
                NotifyOfPropertyChange(nameof(Visibility));
            }
        }

        #endregion
    }
}
