/*
 * Runs a weight measurement supplied as a delegate at construction, then asks its popup to close.
 * Measure first turns CanMeasure off, awaits the delegate, and only after the task finishes
 * publishes a Close event carrying true and its own Id.
 */
using Caliburn.Micro;
using System;
using System.Threading.Tasks;

namespace ValnoDor.ViewModels.Shared.Controls
{
    /// <summary>
    /// Runs the player-weight measurement it is given, then asks its popup to close.
    /// </summary>
    public class MassMeasureViewModel : CoreViewModel
    {
        private readonly Func<Task> _measureMass;
        private bool _canMeasure = true;

        public MassMeasureViewModel(Func<Task> measureMass) : base(false)
        {
            _measureMass = measureMass;
        }

        public bool CanMeasure
        {
            get { return _canMeasure; }
            set { _canMeasure = value; NotifyOfPropertyChange(nameof(CanMeasure)); }
        }

        public async void Measure()
        {
            // Nothing here sets CanMeasure back to true, so the action stays disabled after one
            // press.
            CanMeasure = false;
            await _measureMass();
            _events.PublishOnCurrentThread(new EventEntity { MethodName = "Close", MethodParameters = new object[] { true, Id } });
        }
    }
}
