/*
 * Drives the home screen. As soon as it is built, it starts a repeating background search for a
 * SyvaTro device, then lets the user log in to it. Each login failure becomes an error message and
 * a new button caption that sets up a retry mode. LaunchMonitor events keep the connection flags
 * and error text current. The navigation actions publish string messages through the shared event
 * aggregator or open popups, and the subscription dates come from the current user with fallbacks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

using ValnoDor.Models.Entities;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.ViewModels.Settings;
using SelviVel.Exceptions;
using System.Linq;
using System.Globalization;

namespace ValnoDor.ViewModels.HomePage
{
    public class HomePageViewModel : CoreViewModel
    {
        private DateTime _subscriptionFrom;
        private DateTime _subscriptionTo;
        private string _connectSyvatroText = "login to syvatro";
        private string _syvatroError;
        private bool _syvatroConnectionInProgress;
        /// <summary>
        /// Stops the discovery loop started in InitSyvatro; LaunchMonitor_DeviceDiscovered cancels
        /// it once a device is found.
        /// </summary>
        private CancellationTokenSource _cts;

        public string ConnectSyvatroText
        {
            get { return _connectSyvatroText; }
            protected set
            {
                _connectSyvatroText = value;
                NotifyOfPropertyChange("ConnectSyvatroText");
            }
        }

        /// <summary>
        /// Set by HandleException after a failed login so the next ConnectSyvatro retries with
        /// them; both reset after a login that does not fault.
        /// </summary>
        public bool ForceLogin { get; protected set; }
        /// <summary>
        /// Set by HandleException when the API version is reported as unsupported, so the next
        /// ConnectSyvatro passes true to LaunchMonitor.Login.
        /// </summary>
        public bool IgnoreApiVersion { get; protected set; }

        public bool IsSyvatroConnected
        {
            // Computed from LaunchMonitor, so it has no setter; LaunchMonitor_LoggedInChanged
            // raises its change notification.
            get { return LaunchMonitor.IsLoggedIn; }
        }

        public bool SyvatroHasError
        {
            // Whitespace-only text counts as no error.
            get { return !string.IsNullOrWhiteSpace(SyvatroError); }
        }

        /// <summary>
        /// Inverse of SyvatroConnectionInProgress for bindings; that property's setter raises
        /// notifications for both.
        /// </summary>
        public bool NOTSyvatroConnectionInProgress
        {
            get { return !SyvatroConnectionInProgress; }
        }

        public bool SyvatroConnectionInProgress
        {
            get { return _syvatroConnectionInProgress; }
            set
            {
                _syvatroConnectionInProgress = value;
                NotifyOfPropertyChange("SyvatroConnectionInProgress");
                NotifyOfPropertyChange("NOTSyvatroConnectionInProgress");
            }
        }

        public string SyvatroError
        {
            get { return _syvatroError; }
            protected set
            {
                _syvatroError = value;
                NotifyOfPropertyChange("SyvatroError");
                NotifyOfPropertyChange("SyvatroHasError");
            }
        }

        public bool IsConnected
        {
            get
            {
                // Reads the base value; the handler on User.IsConnectedChanged in the constructor
                // raises the notification that bindings need.
                return base.IsConnected;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageViewModel" /> class.
        /// </summary>
        public HomePageViewModel()
            : base(subscribe: false)
        {
            LaunchMonitorManager.Init();
            InitSyvatro();

            // Null dates fall back to today and one month later; AddMonths clamps to the last day
            // of a shorter month.
            SubscriptionFrom = User.Current.ValidationDateStart ?? DateTime.Today;
            SubscriptionTo = User.Current.ValidationDateEnd ?? DateTime.Today.AddMonths(1);

            User.IsConnectedChanged += (s, e) =>
            {
                NotifyOfPropertyChange("IsConnected");
            };

            // Open capture if associated with this software via file association
            ViewAttached += (s, e) =>
            {
                // Only when the application was started with arguments, such as a capture file
                // opened through file association.
                if (StartUpArgs?.Length > 0)
                {
                    _events.PublishOnCurrentThread("StartOpenCapture");
                }
            };
        }

        public void ShowSyvatroManager()
        {
            var popup = new PopupViewModel<Shared.SyvatroManagerViewModel>(null, true, new Shared.SyvatroManagerViewModel());
            popup.ShowToolWindow("SyvaTro");
        }

        /// <summary>
        /// Caliburn.Micro's Can-prefixed guard for ShowSyvatroManager;
        /// LaunchMonitor_LoggedInChanged notifies it so the action enables after login.
        /// </summary>
        public bool CanShowSyvatroManager => IsSyvatroConnected;

        public void StartNewSession()
        {
            _events.PublishOnCurrentThread("StartNewSession");
        }

        public async Task ConnectSyvatro()
        {
            // The UI state changes before the background work starts, so the progress caption
            // shows and any old error disappears at once.
            SyvatroConnectionInProgress = true;
            SyvatroError = null;
            ConnectSyvatroText = "Connecting...";
            await Task.Run(async () =>
            {
                // ForceLogin and IgnoreApiVersion carry over from an earlier failed attempt
                // through HandleException.
                var res = LaunchMonitor.Login(User.Current.FullName, ForceLogin, IgnoreApiVersion);
                // When login does not fault, the OnlyOnFaulted continuation is cancelled, but the
                // unconditional ContinueWith after it still runs. The progress flag therefore
                // clears either way, and awaiting this chain never rethrows the login exception.
                await res.ContinueWith(HandleException, TaskContinuationOptions.OnlyOnFaulted)
                         .ContinueWith(t => SyvatroConnectionInProgress = false);
                // Runs only after the fault handling above has been awaited. NotOnFaulted means
                // the retry flags and caption reset only for a completed or cancelled login, and
                // the trailing continuation again clears the progress flag.
                await res.ContinueWith(t =>
                {
                    ForceLogin = false;
                    IgnoreApiVersion = false;
                    SyvatroError = null;
                    ConnectSyvatroText = "login to syvatro";
                }, TaskContinuationOptions.NotOnFaulted)
                         .ContinueWith(t => SyvatroConnectionInProgress = false);
            });
        }

        #region syvatro connections

        private void InitSyvatro()
        {
            // The searching caption stays until LaunchMonitor_DeviceDiscovered restores the login
            // caption and clears the flag.
            SyvatroConnectionInProgress = true;
            ConnectSyvatroText = "Searching for SyvaTro...";
            _cts = new CancellationTokenSource();
            // Subscribed before the loop starts, so a discovery raised by the first DiscoverAsync
            // call is not missed.
            LaunchMonitor.DeviceDiscovered += LaunchMonitor_DeviceDiscovered;
            Task.Run(async () =>
            {
                // Cancellation is checked only between calls, so a DiscoverAsync call already
                // running still finishes after the token is cancelled.
                while (!_cts.IsCancellationRequested)
                {
                    await LaunchMonitor.DiscoverAsync();
                }
            });
            LaunchMonitor.LoggedInChanged += LaunchMonitor_LoggedInChanged;
            LaunchMonitor.ConnectedChanged += LaunchMonitor_ConnectedChanged;
            LaunchMonitor.ControlLost += LaunchMonitor_ControlLost;
            LaunchMonitor.WebSocketClosed += LaunchMonitor_WebSocketClosed;
        }

        private void LaunchMonitor_DeviceDiscovered(object sender, EventArgs e)
        {
            ConnectSyvatroText = "login to syvatro";
            SyvatroConnectionInProgress = false;
            // Ends the discovery loop; a later discovery event cancels the same source again,
            // which has no further effect.
            _cts.Cancel();
        }

        private void LaunchMonitor_LoggedInChanged(object sender, bool e)
        {
            NotifyOfPropertyChange("IsSyvatroConnected");
            NotifyOfPropertyChange("CanShowSyvatroManager");
        }

        private void LaunchMonitor_ConnectedChanged(object sender, bool isConnected)
        {
            // A disconnect leaves any existing error in place; only a new connection clears it.
            if (isConnected)
            {
                SyvatroError = null;
            }
        }

        private void LaunchMonitor_ControlLost(object sender, EventArgs e)
        {
            SyvatroError = "Connection lost.";
        }

        private void LaunchMonitor_WebSocketClosed(object sender, bool wasExpected)
        {
            // An unexpected close keeps whatever error is shown, such as "Connection lost." from
            // ControlLost.
            if (wasExpected)
            {
                SyvatroError = null;
            }
        }

        private void HandleException(Task t)
        {
            // Searches the faulted task's AggregateException for the first exception of each known
            // type. The three checks below are independent, so when several types are present,
            // later checks overwrite the caption and error, and NotSupportedException wins.
            var connectionFailedException = t.Exception?.InnerExceptions?.FirstOrDefault(exception => exception is ConnectionFailedException);
            var loginFailedException = t.Exception?.InnerExceptions?.FirstOrDefault(exception => exception is LoginFailedException) as LoginFailedException;
            var notSupportedException = t.Exception?.InnerExceptions?.FirstOrDefault(exception => exception is NotSupportedException);

            if (connectionFailedException != null)
            {
                SyvatroError = "Login failed. Make sure you are connected to SyvaTro WiFi hotspot.";
                ConnectSyvatroText = "login to syvatro";
            }

            if (loginFailedException != null)
            {
                // A first, unforced failure sets ForceLogin so the next ConnectSyvatro forces the
                // session. The error names the current operator only when a session status is
                // available; otherwise the error stays empty, as ConnectSyvatro left it, unless a
                // connection failure set it.
                if (!loginFailedException.WasForced)
                {
                    ConnectSyvatroText = "force login";
                    ForceLogin = true;
                    if (LaunchMonitor.SessionStatus != null)
                    {
                        SyvatroError = $"Device is in use by {LaunchMonitor.SessionStatus.Operator}";
                    }
                }
                else
                {
                    SyvatroError = "Error has occured. Please try again.";
                    ConnectSyvatroText = "login to syvatro";
                }
            }

            if (notSupportedException != null)
            {
                ConnectSyvatroText = "Ignore version and login";
                // The message shows the version LaunchMonitor reported.
                IgnoreApiVersion = true;
                SyvatroError = $"This SyvaTro version ({LaunchMonitor.ApiVersion}) is not supported. You can choose to ignore this and try anyway. Unexpected behaviour may occur";
            }
        }

        #endregion


        /// <summary>
        /// Go to the library
        /// </summary>
        public void BrowseLibrary()
        {
            _events.PublishOnCurrentThread("BrowseLibrary");
        }



        /// <summary>
        /// Edit the application settings.
        /// </summary>
        public void EditSettings()
        {
            var popup = new PopupViewModel<SettingsViewModel>("Settings", true, new SettingsViewModel());
            // Gives the settings content a reference to the popup hosting it.
            popup.Content.Parent = popup;
            popup.Show(true);
        }

        /// <summary>
        /// Opens a local capture.
        /// </summary>
        public void OpenCapture()
        {
            _events.PublishOnCurrentThread("OpenCapture");
        }

        /// <summary>
        /// Edits the application connected user profile.
        /// </summary>
        public void EditProfile()
        {
            var popup = new PopupViewModel<AddClientViewModel>("Edit profile", false, new AddClientViewModel());

            // Copies the current user's fields into the form before it is shown.
            ExtendedMapper.Map<User, AddClientViewModel>(User.Current, popup.Content);

            popup.Show(true);
        }

        public void Logout()
        {
            // Logs out and clears temporary data before asking for the login page.
            User.Logout();
            ResetTempData();
            _events.PublishOnCurrentThread("ShowLoginPage");
        }

        public DateTime SubscriptionFrom
        {
            get { return _subscriptionFrom; }
            set
            {
                _subscriptionFrom = value;
                NotifyOfPropertyChange("SubscriptionFrom");
            }
        }

        public string SubscriptionFromString
        {
            get
            {
                // Invariant culture keeps month and day names in the user's chosen format
                // independent of the machine locale.
                return SubscriptionFrom.ToString(User.Settings.DateFormat, CultureInfo.InvariantCulture);
            }
        }

        public string SubscriptionToString
        {
            get
            {
                return SubscriptionTo.ToString(User.Settings.DateFormat, CultureInfo.InvariantCulture);
            }
        }

        public DateTime SubscriptionTo
        {
            get { return _subscriptionTo; }
            set
            {
                _subscriptionTo = value;
                NotifyOfPropertyChange("SubscriptionTo");
            }
        }
        public string FullName { get { return User.Current.FullName; } }
    }
}
