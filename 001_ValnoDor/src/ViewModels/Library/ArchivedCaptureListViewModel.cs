/*
 * Lists an archived user's captures grouped by calendar month, newest first, with a details panel
 * for the first given player id. The constructor collects captures for all given ids inside
 * WaitFor, filling a fresh collection. That collection is assigned to CaptureGroups only after
 * WaitFor returns, so the setter raises its change notification once for the whole result.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using ValnoDor.ViewModels.Library.Controls;

namespace ValnoDor.ViewModels.Library
{
    public class ArchivedCaptureListViewModel : CoreViewModel
    {
        public ArchivedUserDetailsViewModel UserDetails { get; private set; }
        private BindableCollection<CaptureGroupViewModel> _captureGroups;

        public BindableCollection<CaptureGroupViewModel> CaptureGroups
        {
            get => _captureGroups;
            private set
            {
                _captureGroups = value;
                NotifyOfPropertyChange(nameof(CaptureGroups));
            }
        }

        public int[] PlayersId { get; }

        public ArchivedCaptureListViewModel(int[] playersId) : base(false)
        {
            // Expects at least one id, because the details come from the first id alone.
            UserDetails = new ArchivedUserDetailsViewModel(playersId[0]);
            PlayersId  = playersId;

            GetCaptureList(playersId);
        }

        private void GetCaptureList(int[] playersId)
        {
            var groups = new BindableCollection<CaptureGroupViewModel>();
            WaitFor(() => GetCaptures(playersId, groups), "Gathering user data and captures...");
            CaptureGroups = groups;
        }

        private void GetCaptures(int[] playerId, BindableCollection<CaptureGroupViewModel> groups)
        {
            // Sorting before grouping keeps both the groups and the tiles inside them
            // newest-first. The key is midnight on the first day of the capture's month, so a
            // capture from the 17th at 14:05 lands in that month's day-1 group.
            foreach (var captureGroup in ArchiveLogic.GetUsersCaptures(playerId).OrderByDescending(x => x.CreationDate)
                .GroupBy(x => new DateTime(x.CreationDate.Year, x.CreationDate.Month, 1)))
            {
                // Archived tiles are always marked local, not online and not analysed, with a
                // fixed mark of 5.
                groups.Add(new CaptureGroupViewModel(captureGroup.Key, captureGroup.Select(x => new SingleCaptureTileViewModel(true)
                {
                    CaptureId = x.Id,
                    Mark = 5,
                    Description = x.Description,
                    IsAvailableLocal = true,
                    ClubName = x.Club,
                    IsAvailableOnline = false,
                    Thumbnail = x.Thumbnail,
                    Date = x.CreationDate,
                    IsAnalized = false
                })));
            }
        }
    }
}
