/*
 * Backs the top menu. Each action either publishes a string message through the event aggregator
 * for the shell to handle, or opens the settings popup. The Can properties follow the
 * Caliburn.Micro guard convention, so setting one enables or disables the matching action, and
 * each setter raises its own change notification. The remaining properties carry display state
 * such as the player name, the replay date, and whether the view is live or simplified.
 */
using Caliburn.Micro;
using ValnoDor.ViewModels.Settings;
using System;
using System.Globalization;
using System.Windows;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class TopMenuViewModel : CoreViewModel
    {
        private bool _canCaptureMode = true;
        private bool _canLibrary = true;
        private bool _canCompareMode = false;
        private bool _canMyProfile = true;
        private bool _canSettings = true;
        private bool _canArchive = false;
        private bool _isSimplified = false;
        private bool _isFromArchive = false;

        private string _playerName;
        private DateTime _replayDate;
        private bool _isLiveView;

        public TopMenuViewModel() : base(true)
        { }

        public void CaptureMode()
        {
            // The shell's StartNewSession clears the current profile unless
            // PreventSettingCurrentProfile is set; that flag is read once, so it is left to the shell.
            _events.PublishOnCurrentThread("StartNewSession");
        }

        public void Library()
        {
            _events.PublishOnCurrentThread("BrowseLibrary");
        }

        public void Archive()
        {
            _events.PublishOnCurrentThread("BrowseArchive");
        }

        public void CompareMode()
        {

        }

        /// <summary>
        /// Puts a MyProfile flag in temp data and then publishes the same BrowseLibrary message as
        /// Library, so that flag is the only difference between the two actions.
        /// </summary>
        public void MyProfile()
        {
            SetTempData("MyProfile", true);
            _events.PublishOnCurrentThread("BrowseLibrary");
        }

        public void Settings()
        {
            // The settings view model receives the popup that hosts it as its parent, and the
            // popup is shown modally, so this call returns only after settings closes.
            var popup = new PopupViewModel<SettingsViewModel>("Settings", true, new SettingsViewModel());
            popup.Content.Parent = popup;
            popup.Show(block: true);
        }

        public bool CanCaptureMode
        {
            get { return _canCaptureMode; }
            set { _canCaptureMode = value; NotifyOfPropertyChange("CanCaptureMode"); }
        }
        public bool CanLibrary
        {
            get { return _canLibrary; }
            set { _canLibrary = value; NotifyOfPropertyChange("CanLibrary"); }
        }
        public bool CanCompareMode
        {
            get { return _canCompareMode; }
            set { _canCompareMode = value; NotifyOfPropertyChange("CanCompareMode"); }
        }
        public bool CanMyProfile
        {
            get { return _canMyProfile; }
            set { _canMyProfile = value; NotifyOfPropertyChange("CanMyProfile"); }
        }
        public bool IsSimplified
        {
            get { return _isSimplified; }
            set { _isSimplified = value; NotifyOfPropertyChange("IsSimplified"); }
        }
        public bool IsFromArchive
        {
            get { return _isFromArchive; }
            set { _isFromArchive = value; NotifyOfPropertyChange("IsFromArchive"); }
        }
        public bool CanSettings
        {
            get { return _canSettings; }
            set { _canSettings = value; NotifyOfPropertyChange("CanSettings"); }
        }
        public bool IsLiveView
        {
            get { return _isLiveView; }
            set { _isLiveView = value; NotifyOfPropertyChange("IsLiveView"); }
        }
        public string PlayerName
        {
            get { return _playerName; }
            set { _playerName = value; NotifyOfPropertyChange("PlayerName"); }
        }
        public DateTime ReplayDate
        {
            get { return _replayDate; }
            // Raises the change for ReplayDateString, so bindings to the formatted text refresh
            // when the date is set.
            set { _replayDate = value; NotifyOfPropertyChange("ReplayDateString"); }
        }
        public string ReplayDateString
        {
            // Uses the user's configured format with the invariant culture, so names and
            // separators do not follow the machine's current culture.
            get { return ReplayDate.ToString(User.Settings.DateTimeFormat, CultureInfo.InvariantCulture); }
        }
        public bool CanArchive
        {
            // Computed from the user instead of stored, so it is false for the demo user and
            // raises no change notification of its own.
            get { return !User.IsDemoUser; }
        }
    }
}
