/*
 * Edits laterality defaults: the default side, whether it overrides the profile's side, and two
 * software plate reversal flags. The constructor fills the fields from User.Settings through the
 * setters and then clears IsChanged. Save writes all four values in one UserSettingsLogic call and
 * reloads User.Settings with RefreshSettings. On a throw it shows a message and returns with
 * IsChanged still set and no SaveAll published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoDor.Models.Entities;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Settings
{
    public class LateralitySettingsViewModel : SettingsBaseViewModel
    {
        private KeyValuePair<LeftRight, string> _selectedLaterality;
        private bool _overrideProfileLaterality;
        private bool _softwareReversal;
        private bool _allowSoftwareReversal;

        public bool AutoSoftwareReversal
        {
            get => _softwareReversal;
            set
            {
                _softwareReversal = value;
                IsChanged = true;
            }
        }

        public bool AllowSoftwareReversal
        {
            get => _allowSoftwareReversal;
            set
            {
                _allowSoftwareReversal = value;
                IsChanged = true;
                NotifyOfPropertyChange("AllowSoftwareReversal");
            }
        }

        public bool OverrideProfileLaterality
        {
            get => _overrideProfileLaterality;
            set
            {
                _overrideProfileLaterality = value;
                IsChanged = true;
            }
        }

        public KeyValuePair<LeftRight, string> SelectedLaterality
        {
            get => _selectedLaterality;
            set
            {
                _selectedLaterality = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// One entry per LeftRight member, keyed by the member and labelled with its enum name; the
        /// constructor relabels Unknown as Ask before the list is shown.
        /// </summary>
        public IDictionary<LeftRight, string> Laterality { get; } = Enum.GetValues(typeof(LeftRight)).Cast<LeftRight>().ToDictionary(x => x, x => x.ToString());

        public LateralitySettingsViewModel()
        {
            AllowSoftwareReversal = User.Settings.AllowSoftwarePlatesReversal;
            OverrideProfileLaterality = User.Settings.OverrideProfileLaterality;
            AutoSoftwareReversal = User.Settings.AutoSoftwarePlatesReversal;
            // Overwrites a key that ToDictionary already created, so only the label changes and
            // the entry count stays the same.
            Laterality[LeftRight.Unknown] = "Ask";
            // First throws InvalidOperationException if the stored default is not a defined
            // LeftRight member, since only defined members are keys.
            SelectedLaterality = Laterality.First(x => x.Key == User.Settings.DefaultLaterality);
            // Every setter above sets IsChanged, so it is cleared last to start the screen
            // unchanged.
            IsChanged = false;
        }

        public override void Save()
        {
            if (!IsChanged)
            {
                base.Save();
                return;
            }

            try
            {
                UserSettingsLogic.UpdateLateralitySettings(User.Settings.Id, SelectedLaterality.Key, OverrideProfileLaterality, AutoSoftwareReversal, AllowSoftwareReversal);
                User.RefreshSettings();
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("Saving settings error");
                return;
            }

            IsChanged = false;
            base.Save();
        }
    }
}
