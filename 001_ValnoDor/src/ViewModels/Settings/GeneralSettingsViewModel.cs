/*
 * Edits display preferences kept in User.Settings: units for profiles and charts, date and time
 * formats, default laterality, and the plate-reversal flags. The constructor copies the current
 * values in through the property setters, which mark the page changed, and then clears IsChanged.
 * Date and time choices are offered as pairs of a format string and a sample: one fixed moment
 * formatted with the invariant culture. Save writes the unit, format and laterality groups through
 * UserSettingsLogic and then refreshes User.Settings. If any step throws, it shows a message and
 * leaves the page marked changed.
 */
using ValnoDor.Models;
using ValnoDor.Models.Entities;
using ValnoDor.Views.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Task = System.Threading.Tasks.Task;

namespace ValnoDor.ViewModels.Settings
{
    public class GeneralSettingsViewModel : SettingsBaseViewModel
    {
        private DistanceUnit _distanceUnitProfile;
        private ForceUnit _forceUnitCharts;

        private DistanceUnit _distanceUnitCharts;
        private ShoeSizeUnit _shoeSizeUnitProfile;
        private ForceUnit _forceUnitProfile;

        private KeyValuePair<string, string> _selectedDateExample;
        private KeyValuePair<string, string> _selectedTimeExample;
        private KeyValuePair<LeftRight, string> _selectedLaterality;
        private bool _overrideProfileLaterality;
        private bool _softwareReversal;
        private bool _allowSoftwareReversal;

        /// <summary>
        /// Its setter marks the page changed but raises no property notification, so the view
        /// learns of a new value only when it reads the property again.
        /// </summary>
        public bool AutoSoftwareReversal
        {
            get
            {
                return _softwareReversal;
            }
            set
            {
                _softwareReversal = value;
                IsChanged = true;
            }
        }

        public bool AllowSoftwareReversal
        {
            get { return _allowSoftwareReversal; }
            set
            {
                _allowSoftwareReversal = value;
                IsChanged = true;
                NotifyOfPropertyChange(nameof(AllowSoftwareReversal));
            }
        }

        public bool OverrideProfileLaterality
        {
            get
            {
                return _overrideProfileLaterality;
            }
            set
            {
                _overrideProfileLaterality = value;
                IsChanged = true;
            }
        }

        public KeyValuePair<LeftRight, string> SelectedLaterality
        {
            get
            {
                return _selectedLaterality;
            }
            set { _selectedLaterality = value; IsChanged = true; }
        }

        public DistanceUnit DistanceUnitProfile
        {
            get { return _distanceUnitProfile; }
            set { _distanceUnitProfile = value; IsChanged = true; }
        }

        public ForceUnit ForceUnitProfile
        {
            get { return _forceUnitProfile; }
            set { _forceUnitProfile = value; IsChanged = true; }
        }

        public ShoeSizeUnit ShoeSizeUnitProfile
        {
            get { return _shoeSizeUnitProfile; }
            set { _shoeSizeUnitProfile = value; IsChanged = true; }
        }

        public DistanceUnit DistanceUnitCharts
        {
            get { return _distanceUnitCharts; }
            set { _distanceUnitCharts = value; IsChanged = true; }
        }

        public ForceUnit ForceUnitCharts
        {
            get { return _forceUnitCharts; }
            set { IsChanged = true; _forceUnitCharts = value; }
        }

        /// <summary>
        /// A fixed sample moment chosen to tell the formats apart. The hour 18 separates the two
        /// time patterns: "h:mm tt" gives "6:43 PM" and "H:mm" gives "18:43". Day 29 cannot be a
        /// month, so "MM/dd/yyyy" gives "11/29/2018" while "dd/MM/yyyy" gives "29/11/2018".
        /// </summary>
        public DateTime ExampleDateTime { get { return new DateTime(2018, 11, 29, 18, 43, 0); } }
        public string[] TimeFormats { get { return new[] { "h:mm tt", "H:mm", }; } }

        public string[] DateFormats
        {
            get
            {
                return new[]
                {
                    "MM/dd/yyyy",
                    "MM.dd.yyyy",
                    "dd/MM/yyyy",
                    "dd.MM.yyyy",
                    "d MMMM yyyy",
                    "d MMM yyyy",
                    "MMMM d, yyyy",
                    "MMM d, yyyy",
                    "dddd, MMMM d, yyyy",
                    "dddd, MMM d, yyyy",
                    "dddd, d MMMM yyyy",
                    "dddd, d MMM yyyy",
                    "ddd, MMMM d, yyyy",
                    "ddd, MMM d, yyyy",
                    "ddd, d MMMM yyyy",
                    "ddd, d MMM yyyy",
                };
            }
        }

        /// <summary>
        /// Rebuilt on each read, keyed by format string. A selected pair therefore matches an entry
        /// by value, not by instance. ToDictionary would throw on duplicate keys, so every entry in
        /// DateFormats must be distinct.
        /// </summary>
        public IDictionary<string, string> DateExample { get
            {
                return DateFormats.ToDictionary(x => x, x => this.ExampleDateTime.ToString(x, CultureInfo.InvariantCulture));
            } }

        public IDictionary<string, string> TimeExample
        {
            get
            {
                return TimeFormats.ToDictionary(x => x, x => this.ExampleDateTime.ToString(x, CultureInfo.InvariantCulture));
            }
        }

        public KeyValuePair<string, string> SelectedDateExample
        {
            get { return _selectedDateExample; }
            set { _selectedDateExample = value; IsChanged = true; NotifyOfPropertyChange(nameof(SelectedDateExample)); }
        }

        public KeyValuePair<string, string> SelectedTimeExample
        {
            get { return _selectedTimeExample; }
            set { _selectedTimeExample = value; IsChanged = true; NotifyOfPropertyChange(nameof(SelectedTimeExample)); }
        }

        /// <summary>
        /// Built once per instance from the enum names. The constructor then relabels Unknown as
        /// "Ask".
        /// </summary>
        public IDictionary<LeftRight, string> Laterality { get; } = Enum.GetValues(typeof(LeftRight)).Cast<LeftRight>().ToDictionary(x => x, x => x.ToString());

        public GeneralSettingsViewModel()
        {
            // If the stored format is not listed, this becomes a default pair with a null key, and
            // Save would pass that null on.
            SelectedDateExample = DateExample.FirstOrDefault(x => x.Key.Equals(User.Settings.DateFormat));
            SelectedTimeExample = TimeExample.FirstOrDefault(x => x.Key.Equals(User.Settings.TimeFormat));
            DistanceUnitProfile = User.Settings.ProfileUnits.DistanceUnit;
            ForceUnitProfile = User.Settings.ProfileUnits.ForceUnit;
            ShoeSizeUnitProfile = User.Settings.ProfileUnits.ShoeSizeUnit;
            DistanceUnitCharts = User.Settings.ChartsUnits.DistanceUnit;
            ForceUnitCharts = User.Settings.ChartsUnits.ForceUnit;
            AllowSoftwareReversal = User.Settings.AllowSoftwarePlatesReversal;
            OverrideProfileLaterality = User.Settings.OverrideProfileLaterality;
            AutoSoftwareReversal = User.Settings.AutoSoftwarePlatesReversal;

            // The indexer replaces the existing Unknown entry's label rather than adding a new
            // one.
            Laterality[LeftRight.Unknown] = "Ask";
            // First cannot miss for any defined LeftRight value, because the dictionary holds
            // every enum member.
            SelectedLaterality = Laterality.First(x => x.Key == User.Settings.DefaultLaterality);
            IsChanged = false;
        }

        public override void Save()
        {
            // The base save still runs when nothing changed.
            if (!IsChanged) { base.Save(); return; }

            try
            {
                // These are separate calls. If a later one throws, the earlier ones have already
                // run, and the catch only reports the failure.
                UserSettingsLogic.UpdateUnitSettings(User.Settings.Id, DistanceUnitProfile, ForceUnitProfile, ShoeSizeUnitProfile, DistanceUnitCharts, ForceUnitCharts);
                // Raised right after the unit update and before the date, time and laterality
                // updates.
                User.Settings.TriggerChartUnitSettingsChanged();
                UserSettingsLogic.UpdateDateTimeFormats(User.Settings.Id, SelectedDateExample.Key, SelectedTimeExample.Key);
                UserSettingsLogic.UpdateLateralitySettings(User.Settings.Id, SelectedLaterality.Key, OverrideProfileLaterality, AutoSoftwareReversal, AllowSoftwareReversal);
                User.RefreshSettings();
            }
            catch (Exception)
            {
                MessageBox.Show("Saving settings error");
                // Returning here skips clearing IsChanged and skips base.Save, so the page stays
                // marked changed.
                return;
            }

            IsChanged = false;

            base.Save();
        }
    }
}
