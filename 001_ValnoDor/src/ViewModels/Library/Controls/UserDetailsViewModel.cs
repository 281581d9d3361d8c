/*
 * Shows one client's profile and passes its actions on to the rest of the application through
 * inherited profile state and published messages. The constructor loads the client, fills the
 * display properties and makes that client the current profile, and Capture repeats the profile
 * step before asking for a new session. Import and EditProfile both reload afterwards: Import
 * through a ShowClient temp-data value and a client list refresh, and EditProfile by fetching the
 * client again and redisplaying it.
 */
using System.Collections.Generic;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Library.Controls
{
	public class UserDetailsViewModel : CoreViewModel
	{
        /// <summary>
        /// Loads one client and shows its stored weight, height and shoe size in the user's
        /// current profile units; the entity itself stays metric.
        /// </summary>
        public UserDetailsViewModel(int userId)
            : base(false)
        {
            UserDetails = UserLogic.GetPlayer(userId);
            ShowDetails();
            // The profile is set after the details are shown, and PreventSettingCurrentProfile is
            // set right after it, the same pair of steps that Capture uses.
            CurrentProfile = UserDetails;
            PreventSettingCurrentProfile = true;
        }

        public void Import()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".s2mfp";
            dlg.Filter = "MelbeLix Force Plates Replay|*.s2mfp";

            var result = dlg.ShowDialog();
            if (result == true)
            {
                Models.Entities.Capture imported = null;
                // imported stays null if the import call returns null, and the fallback below then
                // uses this view's client.
                WaitFor(() => imported = ApplicationLogic.CaptureHandler.Import(dlg.FileName, User.Current.Id, UserDetails.Id), "Importing capture");
                User.Refresh();
                // The target client is the imported capture's player when there is one, else the
                // client shown here.
                var playerId = imported?.PlayerId ?? UserDetails.Id;
                // The client id is stored under ShowClient before the list refresh is published.
                SetTempData("ShowClient", playerId);
                _events.PublishOnCurrentThread("RefreshClientList");
            }
        }

        public void Capture()
        {
            CurrentProfile = UserDetails;
            PreventSettingCurrentProfile = true;
            _events.PublishOnCurrentThread("StartNewSession");
        }

        public void EditProfile()
        {
            var popup = new ViewModels.Shared.Controls.PopupViewModel<ViewModels.Shared.Controls.AddClientViewModel>("Edit profile", false, new ViewModels.Shared.Controls.AddClientViewModel());
            // The mapper fills the edit form from the stored entity before the popup is shown.
            ApplicationLogic.Mapping.ExtendedMapper.Map(UserDetails, popup.Content);
            popup.Show(true);

            // The client is reloaded after Show returns, so saved edits appear here. A null result
            // skips ShowDetails, leaving the values shown before.
            UserDetails = UserLogic.GetPlayer(UserDetails.Id);
            if(UserDetails != null) ShowDetails();
        }

        private void ShowDetails()
        {
            // The mapper copies matching fields first, and the lines below then overwrite weight,
            // height and shoe size with values in the profile units.
            ApplicationLogic.Mapping.ExtendedMapper.Map(UserDetails, this);
            var currentUnitSystem = User.Settings.ProfileUnits;
            Weight = Models.Helpers.UnitsSystemsConverter.GetWeight(UserDetails.Weight, currentUnitSystem.ForceUnit);
            // Centimetres divided by the centimetres in one unit.
            Height = UserDetails.Height / Models.Helpers.UnitsSystemsConverter.GetMetricHeight(1, currentUnitSystem.DistanceUnit);
            // The conversion uses the client's gender and the stored unit, and a null stored unit
            // becomes the enum's default value.
            ShoeSize = Models.Helpers.ShoeSizeExt.ConvertShoeSize(UserDetails.ShoeSize, UserDetails.Gender == Models.Entities.Gender.Male, UserDetails.ShoeSizeUnit.GetValueOrDefault(), currentUnitSystem.ShoeSizeUnit);
        }

        public string FullName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public Models.Entities.LeftRight Handedness { get; set; }
        public Models.Entities.LeftRight ImpulseLeg { get; set; }
        public Models.Entities.LeftRight GolfLaterality { get; set; }
        /// <summary>
        /// Title already ends with a space, so no separator is added before the name.
        /// </summary>
        public string NameWithTitle { get { return Title + FullName; } }
        public double ShoeSize { get; set; }

        private Models.Entities.Gender _gender;
        public Models.Entities.Gender Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                _gender = value;
                // Female maps to "Mrs. ", Male to "Mr. ", and any other value to an empty title,
                // which raises a Title change.
                Title = value == Models.Entities.Gender.Female ? "Mrs. " : value == Models.Entities.Gender.Male ? "Mr. " : "";
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange("Title");
            }
        }

        public Models.Entities.User UserDetails { get; set; }
    }
}
