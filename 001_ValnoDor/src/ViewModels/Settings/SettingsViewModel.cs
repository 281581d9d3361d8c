/*
 * Creates every settings page, tags each with this view model's Id as ParentPopupId, and switches
 * between them with ActivateItem, starting on the general page. The tracked pages share one save
 * predicate: Save is enabled on all of them while any one has changes. Whenever one raises
 * CanSaveChanged, all of them re-raise "CanSave". Closing with unsaved changes offers save,
 * discard or cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using MessageBox = System.Windows.MessageBox;

namespace ValnoDor.ViewModels.Settings
{
    public class SettingsViewModel : CoreViewModel
    {
        public ForcePlatesSettingsViewModel ForcePlatesSettings { get; set; }
        public GeneralSettingsViewModel GeneralSettings { get; set; }
        public LateralitySettingsViewModel LateralitySettings { get; set; }
        public CameraSettingsViewModel CameraSettings { get; set; }
        public LocalAccountsSettingsViewModel LocalAccountsSettings { get; set; }
        public SyvatroSettingsViewModel SyvatroSettings { get; set; }
        public StorageSettingsViewModel StorageSettings { get; set; }
        public MarkersSettingsViewModel MarkersSettings { get; set; }

        /// <summary>
        /// LocalAccountsSettings is created but not added to this list. Its IsChanged is ignored by
        /// CanClose and SaveAll, and it keeps its own save predicate.
        /// </summary>
        private List<SettingsBaseViewModel> _settingsViews = new List<SettingsBaseViewModel>();

        public SettingsViewModel() : base(true)
        {            
            ForcePlatesSettings = new ForcePlatesSettingsViewModel() {ParentPopupId = this.Id};
            GeneralSettings = new GeneralSettingsViewModel() { ParentPopupId = this.Id };
            LateralitySettings = new LateralitySettingsViewModel() { ParentPopupId = this.Id };
            CameraSettings = new CameraSettingsViewModel() { ParentPopupId = this.Id };
            LocalAccountsSettings = new LocalAccountsSettingsViewModel() { ParentPopupId = this.Id };
            SyvatroSettings = new SyvatroSettingsViewModel() {ParentPopupId = this.Id};
            StorageSettings = new StorageSettingsViewModel() { ParentPopupId = this.Id};
            MarkersSettings = new MarkersSettingsViewModel() { ParentPopupId = this.Id};

            _settingsViews.Add(ForcePlatesSettings);
            _settingsViews.Add(GeneralSettings);
            _settingsViews.Add(LateralitySettings);
            _settingsViews.Add(CameraSettings);
            _settingsViews.Add(SyvatroSettings);
            _settingsViews.Add(StorageSettings);
            _settingsViews.Add(MarkersSettings);

            foreach (var item in _settingsViews)
            {
                // Replaces any CanSaveCore a page set in its constructor, such as the force-plate
                // page's check of distance errors and IsSaving.
                item.CanSaveCore = () => _settingsViews.Any(x => x.IsChanged);
                // Any tracked page reporting a change refreshes the CanSave binding of every
                // tracked page.
                item.CanSaveChanged = () => { foreach (var item2 in _settingsViews) item2.NotifyOfPropertyChange("CanSave"); };
            }

            ActivateItem(GeneralSettings);
        }

        public override void CanClose(Action<bool> callback)
        {
            if (_settingsViews.Any(x => x.IsChanged))
            {
                var result = MessageBox.Show("You've made some changes that you did not save. \nWould you like to save them?", "Confirm leaving", MessageBoxButton.YesNoCancel);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The dialog closes after SaveAll whatever the pages' Save did; those
                        // methods catch their own errors and show a message.
                        SaveAll();
                        callback(true);
                        break;

                    case MessageBoxResult.No:
                        callback(true);
                        break;
                    case MessageBoxResult.Cancel:
                        callback(false);
                        break;
                }
            }
            else
            {
                callback(true);
            }
        }

        public void SaveAll()
        {
            // Only pages with changes are saved. Each Save may clear its own IsChanged, but the
            // list itself is not modified during enumeration.
            foreach (var vm in _settingsViews.Where(x => x.IsChanged))
            {
                vm.Save();
            }
        }

        public void ForcePlates()
        {
            ActivateItem(ForcePlatesSettings);
        }

        public void General()
        {
            ActivateItem(GeneralSettings);
        }

        public void Laterality()
        {
            ActivateItem(LateralitySettings);
        }

        public void Syvatro()
        {
            ActivateItem(SyvatroSettings);
        }

        /// <summary>
        /// Under the Caliburn.Micro Can-prefix convention, this guards the Syvatro action and
        /// always allows it.
        /// </summary>
        public bool CanSyvatro => true;

        /// <summary>
        /// Guards the Accounts action: local accounts open only for a logged-in user who is not the
        /// demo user.
        /// </summary>
        public bool CanAccounts => !User.IsDemoUser && User.IsLoggedIn;

        public void Accounts()
        {
            ActivateItem(LocalAccountsSettings);
        }

        public void Storage()
        {
            ActivateItem(StorageSettings);
        }

        public void Cameras()
        {
            ActivateItem(CameraSettings);
        }

        public void Markers()
        {
            ActivateItem(MarkersSettings);
        }
    }
}
