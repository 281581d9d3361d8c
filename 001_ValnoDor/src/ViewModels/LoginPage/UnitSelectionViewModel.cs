/*
 * Holds the unit and date/time format choices made at login, seeded from the signed-in user's
 * settings or from fixed defaults. The selected date and time entries are looked up in
 * dictionaries that map each format string to a sample rendering of one fixed moment. OK publishes
 * a Close event carrying this view model's Id and only then raises Confirmed.
 */
namespace ValnoDor.ViewModels.LoginPage
{
    using ValnoDor.Models.Entities;
    using Caliburn.Micro;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class UnitSelectionViewModel : CoreViewModel
    {
        public UnitSelectionViewModel() : base(false)
        {
            if (User.IsLoggedIn)
            {
                DistanceUnitProfile = User.Settings.ProfileUnits.DistanceUnit;
                ForceUnitProfile = User.Settings.ProfileUnits.ForceUnit;
                ShoeSizeUnitProfile = User.Settings.ProfileUnits.ShoeSizeUnit;

                // Each saved format must be a key in DateExample or TimeExample; otherwise
                // FirstOrDefault yields a pair whose key and value are both null.
                SelectedDateExample = DateExample.FirstOrDefault(x => x.Key.Equals(User.Settings.DateFormat));
                SelectedTimeExample = TimeExample.FirstOrDefault(x => x.Key.Equals(User.Settings.TimeFormat));

                // None and Percents are never kept as the starting force unit, nor Millimeters as
                // the distance unit; they are replaced by Kilograms and Centimeters.
                if (ForceUnitProfile == ForceUnit.None || ForceUnitProfile == ForceUnit.Percents)
                {
                    ForceUnitProfile = ForceUnit.Kilograms;
                }

                if (DistanceUnitProfile == DistanceUnit.Millimeters)
                {
                    DistanceUnitProfile = DistanceUnit.Centimeters;
                }
            }
            else
            {
                // Without a user the defaults are day-first dates, 24-hour time, centimetres,
                // kilograms and EU shoe sizes.
                SelectedDateExample = DateExample.FirstOrDefault(x => x.Key.Equals("dd/MM/yyyy"));
                SelectedTimeExample = TimeExample.FirstOrDefault(x => x.Key.Equals("H:mm"));

                DistanceUnitProfile = DistanceUnit.Centimeters;
                ForceUnitProfile = ForceUnit.Kilograms;
                ShoeSizeUnitProfile = ShoeSizeUnit.EU;
            }
        }

        #region Forces
        public DistanceUnit DistanceUnitProfile { get; set; }

        public ForceUnit ForceUnitProfile { get; set; }

        public ShoeSizeUnit ShoeSizeUnitProfile { get; set; }

        public event EventHandler Confirmed;
        #endregion

        /// <summary>
        /// Every sample renders this one moment; with the invariant culture "H:mm" gives "18:43"
        /// and "h:mm tt" gives "6:43 PM".
        /// </summary>
        public DateTime ExampleDateTime => new DateTime(2018, 11, 29, 18, 43, 0);

        public string[] TimeFormats => new[] { "h:mm tt", "H:mm" };

        public string[] DateFormats => new[]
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
            "ddd, d MMM yyyy"
        };

        /// <summary>
        /// Rebuilt on every read and keyed by the format string, so a selection's Key is the format
        /// itself and its Value the sample text.
        /// </summary>
        public IDictionary<string, string> DateExample => DateFormats.ToDictionary(x => x, x => ExampleDateTime.ToString(x, CultureInfo.InvariantCulture));

        public IDictionary<string, string> TimeExample => TimeFormats.ToDictionary(x => x, x => ExampleDateTime.ToString(x, CultureInfo.InvariantCulture));

        public KeyValuePair<string, string> SelectedDateExample { get; set; }

        public KeyValuePair<string, string> SelectedTimeExample { get; set; }

        public void OK()
        {
            _events.PublishOnCurrentThread(new EventEntity { MethodName = "Close", MethodParameters = new object[] { true, Id } });

            Confirmed?.Invoke(this, new EventArgs());
        }
    }
}
