/*
 * Backs a toggleable marker button whose look comes from a main, border, secondary and hover
 * colour, each mirrored into a brush for binding. ToggleActive first lets ActivatedToggling
 * listeners veto the toggle and, unless one does, flips IsActivated. Flipping IsActivated swaps
 * the main and secondary colours, recomputes the hover colour from them and raises
 * ActivatedToggled. IsActive is a separate flag that only stores its value and notifies, without
 * touching any colour.
 */
namespace ValnoDor.ViewModels.Replay.Controls
{
    using ValnoDor.Models.Helpers;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;

    public class MarkerButtonViewModel : CoreViewModel
    {
        private bool _isActivated;
        private bool _isActive;
        private string _label;

        private Color _mainColor;
        private Brush _mainColorBrush;
        private Brush _borderColorBrush;
        private Brush _secondaryColorBrush;
        private Color _borderColor;
        private Color _secondaryColor;

        private Brush _hoverColorBrush;
        private Color _hoverColor;

        /// <summary>
        /// A listener vetoes the toggle by calling Cancel on the supplied source; the source is
        /// only checked right after the handlers return, so a veto must happen synchronously inside
        /// the handler.
        /// </summary>
        public void ToggleActive()
        {
            CancellationTokenSource cst = new CancellationTokenSource();
            ActivatedToggling?.Invoke(this, cst);

            if (!cst.IsCancellationRequested)
            {
                IsActivated = !IsActivated;
            }
        }

        public event EventHandler ActivatedToggled;

        public event EventHandler<CancellationTokenSource> ActivatedToggling;

        /// <summary>
        /// An unparseable color string makes ConvertFromString throw. The button starts deactivated
        /// with the given colour as main and border and white as secondary; activation makes white
        /// the main colour and the given colour the secondary one, while the border keeps the given
        /// colour.
        /// </summary>
        public MarkerButtonViewModel(string color) : base(true)
        {
            MainColor = (Color)ColorConverter.ConvertFromString(color);
            BorderColor = (Color)ColorConverter.ConvertFromString(color);
            SecondaryColor = Colors.White;
            // The hover colour is derived from the current main and secondary colours, so it has
            // to be recomputed whenever they swap.
            HoverColor = ColorHelpers.MixColors(MainColor, SecondaryColor, 0.25);
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                NotifyOfPropertyChange(nameof(Label));
            }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                _isActive = value;
                NotifyOfPropertyChange(nameof(IsActive));
            }
        }

        public Brush HoverColorBrush
        {
            get
            {
                return _hoverColorBrush;
            }

            set
            {
                _hoverColorBrush = value;
                NotifyOfPropertyChange(nameof(HoverColorBrush));
            }
        }

        /// <summary>
        /// Read-only from outside: this brush, like the border and secondary brushes, is replaced
        /// by a new SolidColorBrush each time its colour property is set.
        /// </summary>
        public Brush MainColorBrush
        {
            get
            {
                return _mainColorBrush;
            }

            private set
            {
                _mainColorBrush = value;
                NotifyOfPropertyChange(nameof(MainColorBrush));
            }
        }

        public Brush BorderColorBrush
        {
            get
            {
                return _borderColorBrush;
            }

            private set
            {
                _borderColorBrush = value;
                NotifyOfPropertyChange(nameof(BorderColorBrush));
            }
        }

        public Brush SecondaryColorBrush
        {
            get
            {
                return _secondaryColorBrush;
            }

            private set
            {
                _secondaryColorBrush = value;
                NotifyOfPropertyChange(nameof(SecondaryColorBrush));
            }
        }

        public Color MainColor
        {
            get
            {
                return _mainColor;
            }

            set
            {
                _mainColor = value;
                // Assigning a fresh brush raises a change notice for the brush as well as for the
                // colour, so bindings to either one update.
                MainColorBrush = new SolidColorBrush(value);
                NotifyOfPropertyChange(nameof(MainColor));
            }
        }

        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }

            set
            {
                _borderColor = value;
                BorderColorBrush = new SolidColorBrush(value);
                NotifyOfPropertyChange(nameof(BorderColor));
            }
        }

        public Color SecondaryColor
        {
            get
            {
                return _secondaryColor;
            }

            set
            {
                _secondaryColor = value;
                SecondaryColorBrush = new SolidColorBrush(value);
                NotifyOfPropertyChange(nameof(SecondaryColor));
            }
        }

        public Color HoverColor
        {
            get
            {
                return _hoverColor;
            }

            set
            {
                _hoverColor = value;
                HoverColorBrush = new SolidColorBrush(value);
                NotifyOfPropertyChange(nameof(HoverColor));
            }
        }

        /// <summary>
        /// An assignment that changes the value swaps the main and secondary colours, so they
        /// keep matching IsActivated.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return _isActivated;
            }

            set
            {
                // Colours swap only on a real change, so assigning the same value twice cannot put
                // them out of step; the change notice and ActivatedToggled still fire on every
                // assignment, with null event args.
                if (_isActivated != value)
                {
                    var tempColor = MainColor;
                    MainColor = SecondaryColor;
                    SecondaryColor = tempColor;
                    HoverColor = ColorHelpers.MixColors(MainColor, SecondaryColor, 0.25);
                }
                _isActivated = value;

                NotifyOfPropertyChange(nameof(IsActivated));
                ActivatedToggled?.Invoke(this, null);
            }
        }
    }
}
