/*
 * Holds the play/pause state for a player's buttons and forwards each button press to callbacks
 * that the owner assigns. Each command first updates IsPaused, and only then invokes its callback,
 * which may be null. The IsPaused setter also raises CanPlay and CanPause, the Can-prefixed guards
 * Caliburn uses to enable the Play and Pause buttons.
 */
namespace ValnoDor.ViewModels.Shared
{
    using System;
    using Caliburn.Micro;
    using Action = System.Action;
    using Models.Entities;

    public class PlayerControlsViewModel : Screen
    {
        #region Fields

        /// <summary>
        /// Starts paused, so only Play is enabled until a command changes the state.
        /// </summary>
        bool _isPaused = true;

        #endregion
        #region Properties

        public Action OnPlay { get; set; }
        public Action OnPause { get; set; }
        public Action OnGoNext { get; set; }
        public Action OnGoPrev { get; set; }

        public bool IsPaused
        {
            get { return _isPaused; }
            internal set
            {
                _isPaused = value;
                NotifyOfPropertyChange(() => IsPaused);
                NotifyOfPropertyChange(() => CanPause);
                NotifyOfPropertyChange(() => CanPlay);
            }
        }

        public bool CanPause => !IsPaused;

        public bool CanPlay => IsPaused;

        #endregion

        #region Methods

        public void Play()
        {
            IsPaused = false;
            OnPlay?.Invoke();
        }

        public void Pause()
        {
            IsPaused = true;
            OnPause?.Invoke();
        }

        /// <summary>
        /// Stepping to the next or previous item always leaves the player paused before the
        /// callback runs.
        /// </summary>
        public void GoNext()
        {
            IsPaused = true;
            OnGoNext?.Invoke();
        }

        public void GoPrev()
        {
            IsPaused = true;
            OnGoPrev?.Invoke();
        }

        #endregion
    }
}
