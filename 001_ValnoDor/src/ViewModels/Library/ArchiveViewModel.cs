/*
 * Shows archived clients and, once one is picked, that client's archived captures in the content
 * area. The constructor and RefreshArchivedClients load user groups from ArchiveLogic and build a
 * client list with one entry per login. They then reopen the client remembered in temp data if the
 * archive still has it, and otherwise show a placeholder. ShowArchivedClient reads _groupedUsers,
 * so RefreshArchivedClients must have filled it first.
 */
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.Models.Archive;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels.Library.Controls;
using ValnoDor.ViewModels.Shared.Controls;
using user = ValnoDor.Models.Entities.User;

namespace ValnoDor.ViewModels.Library
{
    public class ArchiveViewModel : CoreViewModel
    {
        public TopMenuViewModel TopMenu { get; } = new TopMenuViewModel();
        private Window _window;
        private ClientListViewModel _clientList;

        public ClientListViewModel ClientList
        {
            get => _clientList;
            set
            {
                _clientList = value;
                NotifyOfPropertyChange(nameof(ClientList));
            }
        }

        public ArchivedCaptureListViewModel CaptureList { get; set; }
        /// <summary>
        /// Maps each archived user to player ids; ShowArchivedClient passes the ids under the
        /// matching key to the capture list.
        /// </summary>
        private ILookup<ArchivedUser, int> _groupedUsers;

        public ArchiveViewModel() : base(true)
        {
            ActivateItem(new LibraryPlaceholderViewModel());
            RefreshArchivedClients();
        }

        public void RefreshArchivedClients()
        {
            _groupedUsers = ArchiveLogic.GetUsersGroups();

            // Several keys can share a login, so only the first user for each login is kept before
            // it is mapped to the list's user type.
            var archivedUsers = _groupedUsers
                .Select(x => x.Key).DistinctBy(x => x.Login)
                .Select(x => ExtendedMapper.MapBase<user>(x)).ToList();

            ClientList = new ClientListViewModel(archivedUsers, true);

            // The remembered id is reused only while the archive still returns that user, so a
            // removed user falls back to the placeholder.
            if (GetTempData(nameof(ShowArchivedClient)) is int playerId && ArchiveLogic.GetUser(playerId) != null)
                ShowArchivedClient(playerId);
            else
                ActivateItem(new LibraryPlaceholderViewModel());
        }

        public void ShowArchivedClient(int client)
        {
            // First throws when no key has this Id, so the id must come from the current grouping.
            var players = _groupedUsers.First(x => x.Key.Id == client).ToArray();

            CaptureList = new ArchivedCaptureListViewModel(players);
            SetTempData(nameof(ShowArchivedClient), client);
            ActivateItem(CaptureList);
        }

        public void GoHome() => _events.PublishOnCurrentThread("ReturnHome");
    }
}
