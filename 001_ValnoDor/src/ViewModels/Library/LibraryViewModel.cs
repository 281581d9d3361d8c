/*
 * Hosts the library screen: a client list of the current user's players and a capture list for the
 * selected client. The constructor shows a placeholder, then opens the user's own profile if the
 * MyProfile temp flag is true. Otherwise it reopens the last shown client if that player still
 * exists. The window key handler is attached when the view attaches and removed on deactivation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using ValnoDor.Models.Archive;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels.Library.Controls;
using ValnoDor.ViewModels.Shared.Controls;

namespace ValnoDor.ViewModels.Library
{
    public class LibraryViewModel : CoreViewModel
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

        public CaptureListViewModel CaptureList { get; set; }
        
        public LibraryViewModel() : base(true)
        {
            // Removing the handler on deactivation stops the window's key events from reaching
            // this view model after the screen is left.
            Deactivated += (s, e) => _window.PreviewKeyDown -= KeyDown;
            ViewAttached += AttachKeyCapture;

            ActivateItem(new LibraryPlaceholderViewModel());

            // A demo user sees only themselves; for everyone else, players marked ToDelete are
            // left out.
            List<User> users = User.IsDemoUser
                ? new List<User>(new[] {User.Current})
                : User.Current.Players.Where(x => !x.ToDelete).ToList();

            ClientList = new ClientListViewModel(users);

            // The MyProfile flag takes precedence over the stored client and ends construction
            // after showing the current user.
            if (GetTempData("MyProfile") is bool b && b)
            {
                ShowClient(User.Current.Id);
                return;
            }

            if (GetTempData(nameof(ShowClient)) is int playerId && UserLogic.PlayerExists(playerId, User.Current.Id))
                ShowClient(playerId);
        }

        /// <summary>
        /// Repeats the constructor's loading without the placeholder or the MyProfile check, so the
        /// current content stays unless a stored client is reopened.
        /// </summary>
        public void RefreshClientList()
        {
            List<User> users = User.IsDemoUser
                ? new List<User>(new[] {User.Current})
                : User.Current.Players.Where(x => !x.ToDelete).ToList();

            ClientList = new ClientListViewModel(users);
            
            if (GetTempData(nameof(ShowClient)) is int playerId && UserLogic.PlayerExists(playerId, User.Current.Id))
                ShowClient(playerId);

        }

        /// <summary>
        /// A null client gives a capture list without player details. Storing null in temp data
        /// means later "is int" checks skip reopening it.
        /// </summary>
        public void ShowClient(int? client)
        {
            CaptureList = new CaptureListViewModel(client);
            SetTempData(nameof(ShowClient), client);
            ActivateItem(CaptureList);
        }

        private void AttachKeyCapture(object sender, System.EventArgs args)
        {
            // GetView returns the view only once it is attached, which is why this runs from
            // ViewAttached.
            _window = Window.GetWindow(GetView() as DependencyObject);
            _window.Focusable = true;
            _window.Focus();
            _window.PreviewKeyDown += KeyDown;
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Demo users cannot create clients; by Caliburn.Micro's "Can" naming convention this
        /// property enables or disables the CreateUser action.
        /// </summary>
        public bool CanCreateUser => !User.IsDemoUser;
        
        public void CreateUser()
        {
            var popup = new PopupViewModel<AddClientViewModel>("New User", false, new AddClientViewModel());
            popup.Show(true);
        }
        
        public void GoHome() => _events.PublishOnCurrentThread("ReturnHome");
    }
}
