/*
 * Holds a bindable list of value view models for display, together with a horizontal or vertical
 * orientation flag whose two properties are kept opposite.
 */
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class SyvatroValuesContainerViewModel : CoreViewModel
    {
        private bool _isHorizontal;
        private bool _isVertical;
        private BindableCollection<SyvatroValueViewModel> _values = new BindableCollection<SyvatroValueViewModel>();

        public SyvatroValuesContainerViewModel():base(false)
        {
            // Fills twenty sample entries named "0" to "19" with matching integer values, then
            // starts vertical.
            for (var i = 0; i < 20; i++)
            {
                Values.Add(new SyvatroValueViewModel() { Name = i.ToString(), Value = i});
            }

            IsVertical = true;
        }

        public bool IsHorizontal
        {
            get => _isHorizontal;
            set
            {
                // After construction, IsHorizontal and IsVertical are opposite, because each
                // setter writes both fields and notifies both properties.
                _isHorizontal = value;
                _isVertical = !value;
                NotifyOfPropertyChange(nameof(IsHorizontal));
                NotifyOfPropertyChange(nameof(IsVertical));
            }
        }

        public bool IsVertical
        {
            get => _isVertical;
            set
            {
                _isVertical = value;
                _isHorizontal = !value;
                NotifyOfPropertyChange(nameof(IsHorizontal));
                NotifyOfPropertyChange(nameof(IsVertical));
            }
        }

        public BindableCollection<SyvatroValueViewModel> Values
        {
            get => _values;
            set
            {
                // Replacing the collection notifies Values; additions to the current collection
                // rely on the collection's own change events.
                _values = value;
                NotifyOfPropertyChange(nameof(Values));
            }
        }
    }
}
