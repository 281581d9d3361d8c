/*
 * Lets the user pick whom a capture is saved for: a typed search phrase triggers a delayed lookup
 * of one player, which fills a ClientTileViewModel for display and sets SelectedUserId.
 * SaveCapture publishes a SaveCapture event carrying that id together with the Cancel action, so
 * the receiver can close the popup through Cancel, which publishes a Close event with this view
 * model's Id. ClientTileViewModel is the bindable tile shown for the found player.
 */
namespace ValnoDor.ViewModels.Replay.Controls
{
    using ApplicationLogic.Mapping;
    using Models.Entities;
    using Shared.Controls;
    using Caliburn.Micro;
    using Action = System.Action;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;

    public class SavingPopupViewModel : CoreViewModel
    {
        private string _searchPhrase;
        private CancellationTokenSource _cancellationTokenSorce = new CancellationTokenSource();
        private ClientTileViewModel _client;
        private int? _selectedUserId;

        public SavingPopupViewModel() : base(false)
        {
        }

        public string SearchPhrase
        {
            get
            {
                return _searchPhrase;
            }

            set
            {
                _searchPhrase = value;
                NotifyOfPropertyChange(nameof(SearchPhrase));

                // Each change cancels the previous wait, so Search runs once, on a thread-pool
                // thread, 400 ms after the last change; quickly typing "ann" yields one lookup,
                // for "ann".
                _cancellationTokenSorce.Cancel();
                _cancellationTokenSorce = new CancellationTokenSource();
                var token = _cancellationTokenSorce.Token;
                Task.Run(async () =>
                {
                    await Task.Delay(400, token);
                    if (!token.IsCancellationRequested)
                        Search();
                });
            }
        }

        public int? SelectedUserId
        {
            get
            {
                return _selectedUserId;
            }
            set
            {
                _selectedUserId = value;
                NotifyOfPropertyChange(nameof(SelectedUserId));
                // CanSaveCapture is computed, so its change has to be raised here for a Caliburn
                // guard binding to check it again.
                NotifyOfPropertyChange(nameof(CanSaveCapture));
            }
        }

        public bool CanSaveCapture => SelectedUserId != null;

        public ClientTileViewModel Client
        {
            get
            {
                return _client;
            }

            set
            {
                _client = value;
                NotifyOfPropertyChange(nameof(Client));
            }
        }

        public void CreateUser()
        {
            // Only shows the dialog; nothing here reads its result, so a newly created user still
            // has to be found through the search.
            PopupViewModel<AddClientViewModel> popup = new PopupViewModel<AddClientViewModel>("New User", false, new AddClientViewModel());
            popup.Show(true);
        }

        public void SaveCapture()
        {
            _events.PublishOnCurrentThread(new EventEntity { MethodName = nameof(SaveCapture), MethodParameters = new object[] { SelectedUserId, (Action)Cancel } });
        }

        public void Cancel()
        {
            _events.PublishOnCurrentThread(new EventEntity { MethodName = "Close", MethodParameters = new object[] { true, Id} });
        }

        private void Search()
        {
            // Blank or whitespace input, and a phrase that finds no player, both clear the tile
            // and the selection, which turns CanSaveCapture false.
            if (string.IsNullOrWhiteSpace(_searchPhrase))
            {
                Client = null;
                SelectedUserId = null;
                return;
            }

            var user = User.Current.FindPlayer(_searchPhrase);

            if (user == null)
            {
                Client = null;
                SelectedUserId = null;
            }
            else
            {
                // Map copies the user into a new tile, and SelectedUserId takes the user's Id,
                // which SaveCapture later publishes.
                Client = user.Map<User, ClientTileViewModel>();
                SelectedUserId = user.Id;
            }
        }
    }

    /// <summary>
    /// Bindable data for one client tile; each setter stores its value and raises its change
    /// notice, and Description keeps its initial text until it is set.
    /// </summary>
    public class ClientTileViewModel : CoreViewModel
    {
        private string _fullName;
        private string _email;
        private string _description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Pellentesque interdum porta ante, sed volutpat velit luctus et. Nam tempus lobortis elit, a pellentesque metus.";
        private BitmapSource _avatar;

        public ClientTileViewModel() : base(true)
        {
        }

        public string FullName
        {
            get
            {
                return _fullName;
            }

            set
            {
                _fullName = value;
                NotifyOfPropertyChange(nameof(FullName));
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                _email = value;
                NotifyOfPropertyChange(nameof(Email));
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public BitmapSource Avatar
        {
            get
            {
                return _avatar;
            }

            set
            {
                _avatar = value;
                NotifyOfPropertyChange(nameof(Avatar));
            }
        }
    }
}
