/*
 * Lists a player's captures within a month range, grouped by month newest first, with a range
 * picker and optional player details. The range comes from the constructor arguments, else from
 * temp data keyed by the player id, else from defaults. With no start at all, CaptureLogic derives
 * one from the player or current user and CaptureNumber. Go saves the range to temp data and
 * reloads the groups, and loading may move the picker's start back to the oldest capture found.
 */
using System;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels.Library.Controls;

namespace ValnoDor.ViewModels.Library
{
    public class CaptureListViewModel : CoreViewModel
    {
        private const string _lorem = "Lorem ipsum dolor sit amet, consectetur adipiscing elit.";
        public UserDetailsViewModel UserDetails { get; private set; }
        public MonthRangePickerViewModel MonthRangePickerViewModel { get; private set; }
        private BindableCollection<CaptureGroupViewModel> _captureGroups;
        /// <summary>
        /// Used only in the constructor to derive a start date when none is known, so changing it
        /// later does not affect the range.
        /// </summary>
        public int CaptureNumber { get; set; } = 20;

        public BindableCollection<CaptureGroupViewModel> CaptureGroups
        {
            get => _captureGroups;
            private set
            {
                _captureGroups = value;
                NotifyOfPropertyChange(nameof(CaptureGroups));
            }
        }

        public int? PlayerId { get; }

        public CaptureListViewModel(int? playerId, DateTime? dateFrom = null, DateTime? dateTo = null) : base(false)
        {
            // The keys include the player id, so each player keeps its own saved range; a null id
            // yields the plain keys "StartRange" and "EndRange".
            dateFrom = dateFrom ?? GetTempData($"{playerId}StartRange") as DateTime?;
            dateTo   = dateTo ?? GetTempData($"{playerId}EndRange") as DateTime?;

            MonthRangePickerViewModel = new MonthRangePickerViewModel()
            {
                StartRange = dateFrom ?? new DateTime(2018, 1, 1),
                EndRange   = dateTo ?? DateTime.Today.AddDays(0.99)
            };

            // A passed or saved start is kept; only a missing one is replaced, using the current
            // user's id when no player is given.
            if (dateFrom == null)
                MonthRangePickerViewModel.StartRange = CaptureLogic.GetRangeForUser(playerId ?? User.Current.Id, CaptureNumber);

            // Details appear only for a player that exists under the current user; otherwise
            // UserDetails stays null.
            UserDetails = playerId != null && UserLogic.PlayerExists(playerId.Value, User.Current.Id)
                ? new UserDetailsViewModel(playerId.Value)
                : null;

            PlayerId = playerId;

            Go();
        }

        public void Go()
        {
            // The range is saved before loading, so it is stored as chosen before
            // GetCapturesInRange may change StartRange.
            SetTempData($"{PlayerId}StartRange", MonthRangePickerViewModel.StartRange);
            SetTempData($"{PlayerId}EndRange", MonthRangePickerViewModel.EndRange);
            GetCaptureList(PlayerId, MonthRangePickerViewModel.StartRange, MonthRangePickerViewModel.EndRange);
        }

        private void GetCaptureList(int? playerId, DateTime? dateFrom, DateTime? dateTo)
        {
            var groups = new BindableCollection<CaptureGroupViewModel>();
            WaitFor(() => GetCapturesInRange(playerId, dateFrom, dateTo, groups), "Gathering user data and captures...");
            CaptureGroups = groups;
        }

        private void GetCapturesInRange(int? playerId, DateTime? dateFrom, DateTime? dateTo, BindableCollection<CaptureGroupViewModel> groups)
        {
            var captures = CaptureLogic.GetCapturesInDateRange(playerId, dateFrom, dateTo).OrderByDescending(x => x.CreationDate)
                .GroupBy(x => new DateTime(x.CreationDate.Year, x.CreationDate.Month, 1));

            // Because groups and items are sorted descending, the last item of the last group is
            // the oldest capture, so the start snaps to that capture's date. With no captures the
            // start is left unchanged.
            MonthRangePickerViewModel.StartRange = captures?.LastOrDefault()?.LastOrDefault()?.CreationDate.Date ?? MonthRangePickerViewModel.StartRange;

            foreach (var captureGroup in captures)
            {
                // Unlike the archived tiles, a tile here counts as analysed when its capture has
                // any markers.
                groups.Add(new CaptureGroupViewModel(captureGroup.Key, captureGroup.Select(x => new SingleCaptureTileViewModel(false)
                {
                    CaptureId = x.Id,
                    Mark = 5,
                    Description = x.Description,
                    IsAvailableLocal = true,
                    ClubName = x.Club,
                    IsAvailableOnline = false,
                    Thumbnail = x.Thumbnail,
                    Date = x.CreationDate,
                    IsAnalized = x.Markers.Any()
                })));
            }
        }
    }
}
