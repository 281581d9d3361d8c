/*
 * Edits launch monitor settings: the ordered list of shown measurement values, the selected club
 * and ball, velocity and length units, and automatic triggering, plus a read-only firmware version
 * and device name. The constructor loads each group from User.Settings and then clears IsChanged.
 * Drag and drop touching the numbered active list, as well as tick and unit changes, marks the
 * screen changed. Save writes each group through UserSettingsLogic, passes club and ball to a
 * logged-in LaunchMonitor, refreshes User.Settings and publishes UpdateSyvatroValues before the
 * base SaveAll.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using ValnoDor.ViewModels.Helpers;
using ValnoDor.Models;
using SelviVel.Dictionaries;
using SelviVel.Models.Measurement;

namespace ValnoDor.ViewModels.Settings
{
    public class SyvatroSettingsViewModel : SettingsBaseViewModel, IDropTarget
    {

        private bool _metersPerSecond;
        private bool _kilometersPerHour;
        private bool _milesPerHour;
        private bool _meters;
        private bool _yards;
        private bool _feet;
        private bool _allowAutoTrigger;
        private string _version = "1.2.33.54";
        private string _deviceName = "SyvaTro Launch Monitor";

        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                _deviceName = value;
                NotifyOfPropertyChange(nameof(DeviceName));
            }
        }


        public override void Save()
        {
            if (!IsChanged)
            {
                base.Save();
                return;
            }

            // The five steps run in this order with no exception handling; a throw from any of
            // them skips the later steps and leaves IsChanged set.
            SaveActiveData();

            SaveClub();

            SaveBall();

            SaveUnits();

            SaveAutoTrigger();

            // User.Settings is reloaded only after all writes, so SaveAutoTrigger compared against
            // User.Settings as it stood before this refresh.
            User.RefreshSettings();
            IsChanged = false;

            _events.PublishOnBackgroundThread("UpdateSyvatroValues");
            base.Save();
        }

        private void SaveAutoTrigger()
        {
            // Only a changed value is written and then announced with an AllowAutoTrigger event
            // carrying the new flag.
            if (AllowAutoTrigger != User.Settings.AllowAutoTrigger)
            {
                UserSettingsLogic.SetAutoTrigger(User.Settings.Id, AllowAutoTrigger);
                _events.PublishOnCurrentThread(new EventEntity
                    {MethodName = "AllowAutoTrigger", MethodParameters = new object[] {AllowAutoTrigger}});
            }
        }

        private void SaveUnits()
        {
            // The flags are read in priority order, so an unset group falls through to the last
            // unit: with MetersPerSecond and MilesPerHour both false the result is
            // KilometersPerHour whatever its own flag says, and length likewise falls back to
            // Feet.
            var velocityUnit = MetersPerSecond
                ? LaunchDataDisplayUnit.MetersPerSecond
                : MilesPerHour
                    ? LaunchDataDisplayUnit.MilesPerHour
                    : LaunchDataDisplayUnit.KilometersPerHour;
            var lengthUnit = Meters
                ? LaunchDataDisplayUnit.Meters
                : Yards
                    ? LaunchDataDisplayUnit.Yards
                    : LaunchDataDisplayUnit.Feet;

            UserSettingsLogic.SetSyvatroUnits(User.Settings.Id, lengthUnit, velocityUnit);
        }

        private void SaveActiveData()
        {
            // Names are stored in display order by sorting on the 1-based Index that
            // ActiveItems_CollectionChanged keeps in step with positions.
            UserSettingsLogic.UpdateSyvatroActiveData(User.Settings.Id, ActiveItems.OrderBy(x => x.Index).Select(x => x.Item).ToArray());
        }

        private void SaveClub()
        {
            // At most one club is selected; with none selected nothing is stored or published.
            var selected = AllClubs.FirstOrDefault(club => club.IsSelected);
            if(selected != null)
            {
                UserSettingsLogic.UpdateLastSelectedClub(User.Settings.Id, selected.Name);

                Publish(new SenderAwareEventEntity()
                {
                    MethodName = "ClubChanged",
                    MethodParameters = new object[] {selected.Name}
                });

                if (LaunchMonitor.IsLoggedIn)
                {
                    LaunchMonitor.SetClub(ClubTypeExt.GetClubByName(selected.Name));
                }
            }
        }

        private void SaveBall()
        {
            var selected = BallTypes.FirstOrDefault(ball => ball.IsSelected);
            // With no ball selected nothing is stored; otherwise the name is mapped to a ball type
            // once, and that value is both stored and sent to a logged-in monitor.
            if (selected != null)
            {
                var selectedBallType = BallTypeExt.GetBallByName(selected.Name);
                UserSettingsLogic.SetBallType(User.Settings.Id, selectedBallType);

                if (LaunchMonitor.IsLoggedIn)
                {
                    LaunchMonitor.SetBall(selectedBallType);
                }
            }
        }

        #region drag-n-drop
        private readonly DefaultDropHandler _defaultDropHandler = new DefaultDropHandler();

        public void DragOver(IDropInfo dropInfo)
        {
            _defaultDropHandler.DragOver(dropInfo);
        }

        public void Drop(IDropInfo dropInfo)
        {
            _defaultDropHandler.Drop(dropInfo);
            // The default handler does the moving. Only drops that touch ActiveItems count as
            // changes, so reordering inside InactiveItems leaves IsChanged as it was, while moving
            // an item out of, into or within ActiveItems sets it.
            if (dropInfo.TargetCollection == ActiveItems || dropInfo.DragInfo.SourceCollection == ActiveItems)
            {
                IsChanged = true;
            }
        }
        #endregion
        /// <summary>
        /// Shown measurement names, numbered by position; InactiveItems holds the rest of
        /// LaunchData's names.
        /// </summary>
        public BindableCollection<NumberedItem<string>> ActiveItems { get; private set; }
        public BindableCollection<NumberedItem<string>> InactiveItems { get; private set; }
        public SyvatroSettingsViewModel()
        {
            // This setter and the unit setters in InitUnits all call _selectedChanged and so set
            // IsChanged, which is why the flag is cleared at the end.
            AllowAutoTrigger = User.Settings.AllowAutoTrigger;
            InitClubList();
            InitBallList();
            InitActiveMeasurementData();
            InitUnits();
            // The escaped slash keeps a literal slash instead of the culture's date separator. If
            // the firmware chain is null, both parts come out empty and the text is just a space
            // and empty parentheses.
            _version = LaunchMonitor.IsLoggedIn ? LaunchMonitor.FirmwareStatus?.FirmwareInfo?.Version + $" ({LaunchMonitor.FirmwareStatus?.FirmwareInfo?.Date:yyyy\\/MM\\/dd})" : "N/A";
            _deviceName = LaunchMonitor.IsLoggedIn ? LaunchMonitor.DeviceInfo?.Device?.FriendlyName : "N/A";
            // Detaches the renumbering handler when the screen is deactivated and attaches it
            // again, once, when the screen is activated.
            this.Deactivated += (_, _1) =>
            {
                ActiveItems.CollectionChanged -= ActiveItems_CollectionChanged;
            };
            this.Activated += (_, _1) =>
            {
                // Removing first keeps a single subscription, including on the first activation
                // after InitActiveMeasurementData has already attached the handler.
                ActiveItems.CollectionChanged -= ActiveItems_CollectionChanged;
                ActiveItems.CollectionChanged += ActiveItems_CollectionChanged;
            };
            IsChanged = false;
        }

        private void InitUnits()
        {
            // A unit outside the handled cases leaves every velocity flag false, and SaveUnits
            // would then store KilometersPerHour; the length switch below falls back to Feet the
            // same way.
            switch (User.Settings.VelocityUnit)
            {
                case LaunchDataDisplayUnit.MetersPerSecond:
                    MetersPerSecond = true;
                    break;
                case LaunchDataDisplayUnit.KilometersPerHour:
                    KilometersPerHour = true;
                    break;
                case LaunchDataDisplayUnit.MilesPerHour:
                    MilesPerHour = true;
                    break;
            }

            switch (User.Settings.LengthUnit)
            {
                case LaunchDataDisplayUnit.Meters:
                    Meters = true;
                    break;
                case LaunchDataDisplayUnit.Yards:
                    Yards = true;
                    break;
                case LaunchDataDisplayUnit.Feet:
                    Feet = true;
                    break;
            }
        }

        private void InitActiveMeasurementData()
        {
            var allParametersNames = LaunchData.GetNames();
            // A missing list counts as empty. Intersect drops unknown names and repeats while
            // keeping the stored order, so stored [A, X, A] with known names [A, B] gives active
            // [A] and inactive [B].
            IEnumerable<string> active = User.Settings.ActiveMeasurementDataSplit ?? new string[0];
            active = active.Intersect(allParametersNames);
            var inactive = allParametersNames.Except(active);
            ActiveItems = new BindableCollection<NumberedItem<string>>(NumberedItem<string>.InitCollection(active));
            InactiveItems = new BindableCollection<NumberedItem<string>>(NumberedItem<string>.InitCollection(inactive));
            ActiveItems.CollectionChanged += ActiveItems_CollectionChanged;
        }

        private void ActiveItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Renumbers every item 1-based by its current position after any change, so moving the
            // third item to the top gives it Index 1 and shifts the other two to 2 and 3.
            foreach(var item in ActiveItems)
            {
                item.Index = ActiveItems.IndexOf(item) + 1;
            }
        }

        public List<SelectableItem<string>> Irons { get; private set; }
        public List<SelectableItem<string>> Wedges { get; private set; }
        public List<SelectableItem<string>> Woods { get; private set; }
        public List<SelectableItem<string>> Hybrids { get; private set; }
        public List<SelectableItem<string>> Putters { get; private set; }
        /// <summary>
        /// Holds the same item objects as the five group lists, so a selection made in any group is
        /// seen here, and the radio-style clearing covers all groups.
        /// </summary>
        public List<SelectableItem<string>> AllClubs { get; private set; }
        public List<SelectableItem<string>> BallTypes { get; private set; }

        private void InitBallList()
        {
            BallTypes = SelectableItem<string>.CreateCollection(ValnoDor.Models.BallType.BallTypeList, _selectedChanged);
            // A missing ball type falls back to 0 before the name lookup; if no item has that
            // name, no ball starts selected.
            var ballname = (User.Settings.BallType ?? 0).GetBallName();
            var selected = BallTypes.FirstOrDefault(ball => ball.Name == ballname);
            if (selected != null)
            {
                selected.IsSelected = true;
            }
        }

        public bool AllowAutoTrigger
        {
            get => _allowAutoTrigger;
            set
            {
                _allowAutoTrigger = value;
                NotifyOfPropertyChange(nameof(AllowAutoTrigger));
                _selectedChanged();
            }
        }

        public bool MetersPerSecond
        {
            get => _metersPerSecond;
            set
            {
                _metersPerSecond = value;
                NotifyOfPropertyChange(nameof(MetersPerSecond));
                _selectedChanged();
            }
        }

        public bool KilometersPerHour
        {
            get => _kilometersPerHour;
            set
            {
                _kilometersPerHour = value;
                NotifyOfPropertyChange(nameof(KilometersPerHour));
                _selectedChanged();
            }
        }

        public bool MilesPerHour
        {
            get => _milesPerHour;
            set
            {
                _milesPerHour = value;
                NotifyOfPropertyChange(nameof(MilesPerHour));
                _selectedChanged();
            }
        }

        public bool Meters
        {
            get => _meters;
            set
            {
                _meters = value;
                NotifyOfPropertyChange(nameof(Meters));
                _selectedChanged();
            }
        }

        public bool Yards
        {
            get => _yards;
            set
            {
                _yards = value;
                NotifyOfPropertyChange(nameof(Yards));
                _selectedChanged();
            }
        }

        public override bool IsChanged
        {
            get => base.IsChanged;
            set => base.IsChanged = value;
        }

        public bool Feet
        {
            get => _feet;
            set
            {
                _feet = value;
                NotifyOfPropertyChange(nameof(Feet));
                _selectedChanged();
            }
        }

        /// <summary>
        /// Event-handler shaped overload for clubs and balls: ticking one unticks the others of its list.
        /// </summary>
        private void _selectedChanged(object sender, System.EventArgs eventArgs)
        {
            var item = (SelectableItem<string>)sender;
            if (item.IsSelected)
                (BallTypes?.Contains(item) == true ? BallTypes : AllClubs).Where(x => x != item && x.IsSelected).ToList().ForEach(x => x.IsSelected = false);
            IsChanged = true;
        }

        private void _selectedChanged()
        {
            IsChanged = true;
        }

        private void InitClubList()
        {
            Irons = SelectableItem<string>.CreateCollection(ValnoDor.Models.ClubType.Irons, _selectedChanged);
            Wedges = SelectableItem<string>.CreateCollection(ValnoDor.Models.ClubType.Wedges, _selectedChanged);
            Woods = SelectableItem<string>.CreateCollection(ValnoDor.Models.ClubType.Woods, _selectedChanged);
            Hybrids = SelectableItem<string>.CreateCollection(ValnoDor.Models.ClubType.Hybrids, _selectedChanged);
            Putters = SelectableItem<string>.CreateCollection(ValnoDor.Models.ClubType.Putters, _selectedChanged);
            AllClubs = Irons.Concat(Wedges).Concat(Woods).Concat(Hybrids).Concat(Putters).ToList();
            SetActiveClub();
        }

        private void SetActiveClub(string name = null)
        {
            // Without a name, the user's last selected club is used; an unknown name leaves every
            // club unselected.
            var activeClub = AllClubs.FirstOrDefault(club => club.Name == (name ?? User.Settings.LastSelectedClub));
            if (activeClub != null) activeClub.IsSelected = true;
        }
    }
}
