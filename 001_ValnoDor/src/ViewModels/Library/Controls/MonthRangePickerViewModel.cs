/*
 * Offers month choices from January 2018 up to the current month as start and end lists, and
 * exposes the chosen bounds as dates. Start entries are keyed by a month's first day and end
 * entries by its last day. Setting StartRange or EndRange snaps any date to its month's key and
 * selects that pair. The selected pairs are the stored state, and the date properties only read
 * their keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Library.Controls
{
    public class MonthRangePickerViewModel : CoreViewModel
    {
        private KeyValuePair<DateTime?, string> _selectedStartRange;
        private KeyValuePair<DateTime?, string> _selectedEndRange;
        private readonly System.Globalization.CultureInfo _culture;

        public DateTime? StartRange
        {
            get { return SelectedStartRangeMonths.Key; }
            set
            {
                // A null start selects the earliest month. A date outside the list matches
                // nothing, so the default pair with a null key is selected.
                if (value == null) { SelectedStartRangeMonths = StartRangeMonths.FirstOrDefault(); return; }
                SelectedStartRangeMonths = StartRangeMonths.FirstOrDefault(x => x.Key == FirstDayInMonth(value));
            }
        }
        public DateTime? EndRange
        {
            get { return SelectedEndRangeMonths.Key; }
            set
            {
                // A null end selects the latest month. Any date in a listed month matches because
                // it is first snapped to that month's last day.
                if (value == null) { SelectedEndRangeMonths = EndRangeMonths.LastOrDefault(); return; }
                SelectedEndRangeMonths = EndRangeMonths.FirstOrDefault(x => x.Key == LastDayInMonth(value));
            }
        }

        public KeyValuePair<DateTime?, string> SelectedStartRangeMonths
        {
            get { return _selectedStartRange; }
            set
            {
                _selectedStartRange = value;
                NotifyOfPropertyChange("SelectedStartRangeMonths");
                // StartRange is raised too, so bindings on the date form update together with the
                // selected pair.
                NotifyOfPropertyChange("StartRange");
            }
        }
        public KeyValuePair<DateTime?, string> SelectedEndRangeMonths
        {
            get { return _selectedEndRange; }
            set
            {
                _selectedEndRange = value;
                NotifyOfPropertyChange("SelectedEndRangeMonths");
                NotifyOfPropertyChange("EndRange");
            }
        }
        public IDictionary<DateTime?, string> EndRangeMonths { get; private set; }
        public IDictionary<DateTime?, string> StartRangeMonths { get; private set; }
        public MonthRangePickerViewModel() : base(true)
        {
            // The fixed culture keeps the month names in English whatever the machine culture is.
            _culture = new System.Globalization.CultureInfo("en-US");
            EndRangeMonths = new SortedDictionary<DateTime?, string>();
            StartRangeMonths = new SortedDictionary<DateTime?, string>();
            // The loop runs while a month's first day is before today. The current month is
            // included unless today is the 1st: on 1 March the last entry is February, and on 15
            // March it is March.
            for (var date = new DateTime(2018, 1, 1); date < DateTime.Today; date = date.AddMonths(1))
            {
                EndRangeMonths.Add(LastDayInMonth(date), date.ToString("MMMM yyyy", _culture));
                StartRangeMonths.Add(date, date.ToString("MMMM yyyy", _culture));
            }
        }
        private DateTime? LastDayInMonth(DateTime? value)
        {
            if (value == null) return null;
            // Any date in February 2020 gives 29 February 2020.
            return new DateTime(value.Value.Year, value.Value.Month, DateTime.DaysInMonth(value.Value.Year, value.Value.Month));
        }
        private DateTime? FirstDayInMonth(DateTime? value)
        {
            if (value == null) return null;
            return new DateTime(value.Value.Year, value.Value.Month, 1);
        }
    }
}
