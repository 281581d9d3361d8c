/*
 * Holds the two text values a player's timer display shows, the time and the frame count, and
 * raises a change notification whenever either is set so a bound view refreshes.
 */
namespace ValnoDor.ViewModels.Shared
{
    using Caliburn.Micro;

    public class PlayerTimerViewModel : Screen
    {
        #region Fields

        string _time;
        string _frames;

        #endregion

        #region Properties

        public string Time
        {
            get { return _time; }
            set
            {
                _time = value;
                NotifyOfPropertyChange(() => Time);
            }
        }

        public string Frames
        {
            get { return _frames; }
            set
            {
                _frames = value;
                NotifyOfPropertyChange(() => Frames);
            }
        }

        #endregion
    }
}
