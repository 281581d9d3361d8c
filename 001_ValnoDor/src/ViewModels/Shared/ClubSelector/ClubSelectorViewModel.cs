/*
 * Club picker with five category collections of club entries built from ClubType, a flattened view
 * over them, and the current club with one category flag raised. Selecting an entry raises its
 * OnSelect, which goes through SelectClub and then clears every other entry. SelectClub records
 * the club, can schedule a delayed save to user settings, raises ClubSelected and switches the
 * category flags. When publishing, it also broadcasts a ClubChanged message and pushes the club to
 * the launch monitor. ClubChanged applies a club received from elsewhere without saving or
 * publishing again.
 */
using ValnoDor.Models;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValnoDor.ViewModels.Shared.ClubSelector
{
    public class ClubSelectorViewModel : CoreViewModel
    {
        /// <summary>
        /// Raised on every SelectClub call with null args, after CurrentClub holds the new name but
        /// before the category flags are switched.
        /// </summary>
        public event EventHandler ClubSelected;

        /// <summary>
        /// Attached to every club entry, and the sender must be a ClubTypeViewModel. Setting
        /// IsSelected to false on the others never raises their OnSelect, so this does not recurse.
        /// Reselecting an entry that is already selected runs the whole path again.
        /// </summary>
        private void OnSelect(object sender, EventArgs eventArgs)
        {
            var club = (sender as ClubTypeViewModel).Name;
            SelectClub(club);

            //others set to false
            foreach (var categoryClub in AllClubs.Where(x => x != sender))
                categoryClub.IsSelected = false;
        }

        /// <summary>
        /// Source for the pending delayed save; each call replaces it, so only the newest wait can
        /// reach the save.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSorce_Club = new CancellationTokenSource();
        /// <summary>
        /// Debounces the settings save, since each call cancels the previous wait and starts a new
        /// 3000 ms one. Selecting A at 0 s and B at 1 s therefore saves only B, at about 4 s.
        /// CurrentClub is read when the delay ends, not when the call is made.
        /// </summary>
        private void _updateLastSelectedClub()
        {            
            _cancellationTokenSorce_Club.Cancel();
            _cancellationTokenSorce_Club = new CancellationTokenSource();
            var token = _cancellationTokenSorce_Club.Token;
            Task.Run(async () => {
                await Task.Delay(3000, token);
                // Cancellation during the wait ends inside Task.Delay; this check covers a cancel
                // that arrives right as the delay completes.
                if (!token.IsCancellationRequested)
                {
                    // Writes the club to the current user's settings record by its Id, then
                    // reloads those settings.
                    UserSettingsLogic.UpdateLastSelectedClub(this.User.Settings.Id, CurrentClub);
                    this.User.RefreshSettings();
                }
            });
        }

        public ClubSelectorViewModel() : base(true)
        {
            Woods = new BindableCollection<ClubTypeViewModel>(ClubType.Woods.Select(x => new ClubTypeViewModel { Name = x, IconPath = ClubType.GetImagePath(x) }));
            Hybrids = new BindableCollection<ClubTypeViewModel>(ClubType.Hybrids.Select(x => new ClubTypeViewModel { Name = x, IconPath = ClubType.GetImagePath(x) }));
            Irons = new BindableCollection<ClubTypeViewModel>(ClubType.Irons.Select(x => new ClubTypeViewModel { Name = x, IconPath = ClubType.GetImagePath(x) }));
            Wedges = new BindableCollection<ClubTypeViewModel>(ClubType.Wedges.Select(x => new ClubTypeViewModel { Name = x, IconPath = ClubType.GetImagePath(x) }));
            Putters = new BindableCollection<ClubTypeViewModel>(ClubType.Putters.Select(x => new ClubTypeViewModel { Name = x, IconPath = ClubType.GetImagePath(x) }));

            // Deferred Concat over the five collection instances created above, enumerated anew on
            // each use. Later additions to those collections appear in it, but assigning a new
            // collection to a category property does not.
            AllClubs = Woods.Concat(Hybrids).Concat(Irons).Concat(Wedges).Concat(Putters);

            // Restores the saved club, or the placeholder "Clubs" when none is stored.
            // UpdateOnChange is still false here, so nothing is saved back, but ClubChanged is
            // published. No entry's IsSelected is set by this.
            SelectClub(User.Settings.LastSelectedClub ?? "Clubs", true, true);

            // Wires every entry's OnSelect to this selector and stamps the entry with this
            // selector's Id.
            foreach (var club in AllClubs)
            {
                club.OnSelect += OnSelect;
                club.ParentId = Id;
            }
        }

        private bool _woodsSelected;
        public bool WoodsSelected
        {
            get { return _woodsSelected; }
            set
            {
                _woodsSelected = value;
                NotifyOfPropertyChange("WoodsSelected");
            }
        }

        private bool _hybridsSelected;
        public bool HybridsSelected
        {
            get { return _hybridsSelected; }
            set
            {
                _hybridsSelected = value;
                NotifyOfPropertyChange("HybridsSelected");
            }
        }

        private bool _ironsSelected;
        public bool IronsSelected
        {
            get { return _ironsSelected; }
            set
            {
                _ironsSelected = value;
                NotifyOfPropertyChange("IronsSelected");
            }
        }

        private bool _wedgesSelected;
        public bool WedgesSelected
        {
            get { return _wedgesSelected; }
            set
            {
                _wedgesSelected = value;
                NotifyOfPropertyChange("WedgesSelected");
            }
        }

        private bool _puttersSelected;
        public bool PuttersSelected
        {
            get { return _puttersSelected; }
            set
            {
                _puttersSelected = value;
                NotifyOfPropertyChange("PuttersSelected");
            }
        }

        private bool _hideMenu;
        public bool HideMenu
        {
            get { return _hideMenu; }
            set
            {
                _hideMenu = value;
                NotifyOfPropertyChange("HideMenu");
            }
        }

        public BindableCollection<ClubTypeViewModel> Woods { get; set; }
        public BindableCollection<ClubTypeViewModel> Hybrids { get; set; }
        public BindableCollection<ClubTypeViewModel> Irons { get; set; }
        public BindableCollection<ClubTypeViewModel> Wedges { get; set; }
        public BindableCollection<ClubTypeViewModel> Putters { get; set; }

        /// <summary>
        /// Each of the five category methods raises one flag and clears the other four, so at most
        /// one category reads as selected. Each setter notifies even when its value does not
        /// change.
        /// </summary>
        public void WoodsCategory()
        {
            this.WoodsSelected = true;
            this.HybridsSelected = false;
            this.IronsSelected = false;
            this.WedgesSelected = false;
            this.PuttersSelected = false;
        }

        public void HybridsCategory()
        {
            this.WoodsSelected = false;
            this.HybridsSelected = true;
            this.IronsSelected = false;
            this.WedgesSelected = false;
            this.PuttersSelected = false;
        }

        public void IronsCategory()
        {
            this.WoodsSelected = false;
            this.HybridsSelected = false;
            this.IronsSelected = true;
            this.WedgesSelected = false;
            this.PuttersSelected = false;
        }

        public void WedgesCategory()
        {
            this.WoodsSelected = false;
            this.HybridsSelected = false;
            this.IronsSelected = false;
            this.WedgesSelected = true;
            this.PuttersSelected = false;
        }

        public void PuttersCategory()
        {
            this.WoodsSelected = false;
            this.HybridsSelected = false;
            this.IronsSelected = false;
            this.WedgesSelected = false;
            this.PuttersSelected = true;
        }

        private IEnumerable<ClubTypeViewModel> AllClubs { get; }
        /// <summary>
        /// While false, SelectClub never schedules the settings save, whatever its update argument.
        /// </summary>
        public bool UpdateOnChange { get; set; }
        public string CurrentClub { get; set; }
        public string CurrentIcon { get { return ClubType.GetImagePath(this.CurrentClub); } }

        /// <summary>
        /// The update argument only matters when UpdateOnChange is true; publish controls both the
        /// ClubChanged message and the launch monitor call. A name whose category matches none of
        /// the five cases leaves the flags as they were.
        /// </summary>
        public void SelectClub(string name, bool update=true, bool publish=true)
        {
            var category = ClubType.GetCategoryName(name);            
            this.CurrentClub = name;
            if (UpdateOnChange & update)
                _updateLastSelectedClub();
            ClubSelected?.Invoke(this, null);
            
            switch (category)
            {
                case "Woods":
                    WoodsCategory();
                    break;
                case "Hybrids":
                    HybridsCategory();
                    break;
                case "Irons":
                    IronsCategory();
                    break;
                case "Wedges":
                    WedgesCategory();
                    break;
                case "Putters":
                    PuttersCategory();
                    break;
            }

            // The message carries the method name ClubChanged and the club name, matching the
            // ClubChanged method below.
            if (publish)
            {
                Publish(new SenderAwareEventEntity
                {                    
                    MethodName = "ClubChanged",
                    MethodParameters = new object[] { name }
                });
                //update syvatro if a club is selected
                if(LaunchMonitor.IsLoggedIn && name != "Clubs")
                {
                    // Sent only while the monitor is logged in and a club other than the "Clubs"
                    // placeholder is chosen. The name is mapped to the monitor's club value first.
                    LaunchMonitor.SetClub(SelviVel.Dictionaries.ClubTypeExt.GetClubByName(name));
                }
            }
        }

        /// <summary>
        /// Applies a club from a ClubChanged message with update and publish both false, so it is
        /// not saved and no further ClubChanged is published.
        /// </summary>
        public void ClubChanged(string club)
        {
            SelectClub(club, false, false);
        }
    }
}
