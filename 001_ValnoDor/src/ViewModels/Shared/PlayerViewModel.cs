/*
 * Builds a player panel from three child view models created once in the constructor: a timer, a
 * set of playback controls and a clickable progress bar. Owners wire behaviour through those
 * children. This class itself only tracks whether the timer is shown and whether any chapter
 * markers exist.
 */
namespace ValnoDor.ViewModels.Shared
{
    using System.Windows;
    using System.Windows.Media;
    using Controls;
    using Models.Entities;

    public class PlayerViewModel : CoreViewModel
    {
        #region Fields

        bool _showTimer = true;

        #endregion

        #region Constructors

        public PlayerViewModel() : base(false)
        {
            Timer = new PlayerTimerViewModel();
            Controls = new PlayerControlsViewModel();
            // Corner radius 4 and subscribe true; the percentage label is hidden, and the 10-pixel
            // margins are subtracted from the usable bar width when the bar measures itself in
            // SetWidth.
            ProgressBar = new ProgressBarViewModel(4, true)
            {
                CanJump = true,
                Color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#bb2e1a")),
                PercentageVisibility = Visibility.Collapsed,
                LeftRightMargin = new System.Windows.Thickness(10, 0, 10, 0)
            };
            // IsAnyMarkerVisible is computed, so it is re-raised whenever markers are added or
            // removed.
            ProgressBar.ChapterMarkers.CollectionChanged += (s, e) => NotifyOfPropertyChange(() => IsAnyMarkerVisible);
        }

        #endregion Constructors
        #region Properties

        public PlayerTimerViewModel Timer { get; internal set; }
        public PlayerControlsViewModel Controls { get; internal set; }
        public ProgressBarViewModel ProgressBar { get; internal set; }
        /// <summary>
        /// If ProgressBar is null, the lifted comparison yields false.
        /// </summary>
        public bool IsAnyMarkerVisible => ProgressBar?.ChapterMarkers.Count > 0;

        public bool ShowTimer
        {
            get { return _showTimer; }
            set
            {
                _showTimer = value;
                NotifyOfPropertyChange(() => ShowTimer);
            }
        }

        #endregion
    }
}
