/*
 * Provides a base for the application's view models. It resolves services lazily from the IoC
 * container and keeps shared state in a session dictionary also taken from the container. It also
 * passes event-aggregator messages on to methods chosen by name through reflection. The
 * constructor refuses any type that is not on the unauthorized whitelist while no user is logged
 * in, and can subscribe the instance to the aggregator until it is deactivated. Session-backed
 * properties hold the player's weight, the current profile, Windows credential checks, and whether
 * the plates are reversed, which CheckPlatesReversal derives from settings, the profile or a
 * prompt.
 */
using Caliburn.Micro;
using Action = System.Action;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels.Shared.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Reflection;
using SelviVel;
using System.Diagnostics;

namespace ValnoDor.ViewModels
{
    /// <summary>
    /// Handles every aggregator message through Handle(object), which maps a message to a public
    /// method of the concrete type.
    /// </summary>
    public class CoreViewModel : Conductor<object>,
        IHandle<object>, IHandle
    {
        #region Fields

        private IUserLogic _userLogic; // the account logic
        private IUserSettingsLogic _userSettingsLogic;
        private IRepository _repository;
        private IWindowManager _windowManager;
        private ICredentialsLogic _credentialsLogic;
        private ICaptureLogic _captureLogic;

        private IDictionary<string, object> _session;

        protected readonly IEventAggregator _events;
        protected readonly Type _myType;

        /// <summary>
        /// Taken from GetHashCode at construction. This value is stamped into the Senders of
        /// sender-aware events, so a view model can recognise events it has already handled.
        /// </summary>
        protected internal readonly int Id;


        #endregion


        /// <summary>
        /// These are the only types that can be constructed without a logged-in user. The check
        /// compares exact types, so a subclass of a listed type is not allowed, and each closed
        /// generic popup type is listed on its own.
        /// </summary>
        private static Type[] _allowedUnathorized = {
            typeof(LoginPage.LoginPageViewModel),
            typeof(ShellViewModel),
            typeof(LoginPage.RegisterViewModel),
            typeof(MessageViewModel),
            typeof(LoginPage.UnitSelectionViewModel),
            typeof(PopupViewModel<MessageViewModel>),
            typeof(PopupViewModel<LoginPage.UnitSelectionViewModel>)
        };
        private IMarkersLogic _markersLogic;
        private LaunchMonitor _launchMonitor;
        private LaunchMonitorManager _launchMonitorManager;
        private IArchiveLogic _archiveLogic;

        #region IoC

        protected AuthenticatableUser User { get; }

        /// <summary>
        /// All four conditions must hold: the user is logged in, is not a demo user, and has both a
        /// server user id and a token that are not blank.
        /// </summary>
        protected internal bool IsConnected => User.IsLoggedIn && !User.IsDemoUser && !String.IsNullOrWhiteSpace(User.ServerUserId) && !String.IsNullOrWhiteSpace(User.XAuthToken);
        
        /// <summary>
        /// Each service is fetched from IoC on first access and then kept in its field for the life
        /// of this instance.
        /// </summary>
        protected IWindowManager WindowManager => _windowManager ?? (_windowManager = IoC.Get<IWindowManager>());

        protected IRepository Repository => _repository ?? (_repository = IoC.Get<IRepository>());

        protected IUserLogic UserLogic => _userLogic ?? (_userLogic = IoC.Get<IUserLogic>());

        protected IArchiveLogic ArchiveLogic => _archiveLogic ?? (_archiveLogic = IoC.Get<IArchiveLogic>());

        protected IMarkersLogic MarkersLogic => _markersLogic ?? ( _markersLogic = IoC.Get<IMarkersLogic>());

        protected ICredentialsLogic CredentialsLogic => _credentialsLogic ?? (_credentialsLogic = IoC.Get<ICredentialsLogic>());

        protected IUserSettingsLogic UserSettingsLogic => _userSettingsLogic ?? (_userSettingsLogic = IoC.Get<IUserSettingsLogic>());

        protected ICaptureLogic CaptureLogic => _captureLogic ?? (_captureLogic = IoC.Get<ICaptureLogic>());

        protected LaunchMonitor LaunchMonitor => _launchMonitor ?? (_launchMonitor = IoC.Get<LaunchMonitor>());

        protected LaunchMonitorManager LaunchMonitorManager => _launchMonitorManager ?? (_launchMonitorManager = IoC.Get<LaunchMonitorManager>());
        
        #endregion


        #region Mini cache:
        /// <summary>
        /// This returns null when the key is absent or does not hold a string array.
        /// </summary>
        protected string[] StartUpArgs => GetFromSession("StartUpArgs") as string[];

        public void ClearStartUpArgs()
        {
            Session.Remove("StartUpArgs");
        }

        protected IDictionary<string, object> Session
        {
            get
            {
                // The dictionary is requested from IoC under the key "Session" and stored, so each
                // later access reuses the same instance.
                return _session ?? (_session = IoC.Get<IDictionary<string, object>>("Session"));
            }
        }

        /// <summary>
        /// A missing key returns null instead of throwing, so callers can chain "as" casts and "??"
        /// defaults.
        /// </summary>
        protected object GetFromSession(string key)
        {
            if (!Session.ContainsKey(key))
            {
                return null;
            }

            return Session[key];
        }

        public void SetTempData(string key, object data)
        {
            Session[key] = data;
        }

        public void ResetTempData()
        {
            Session.Clear();
        }

        /// <summary>
        /// Reading is destructive: the key is set to null instead of removed, so a second read
        /// returns null.
        /// </summary>
        public object GetTempData(string key)
        {
            var res = GetFromSession(key);
            Session[key] = null;

            return res;
        }

        /// <summary>
        /// This gives the milliseconds since the stopwatch stored by AuthorizeWindowsAccount
        /// started. It returns int.MaxValue when none is stored, which forces a new check.
        /// </summary>
        public long LastWindowsAuthorization
        {
            get
            {
                var sw = GetFromSession("LastWindowsAuthorization") as Stopwatch;
                return sw?.ElapsedMilliseconds ?? int.MaxValue;
            }
        }

        /// <summary>
        /// The cached result is reused only when all three hold: no force, a last check at most
        /// 300000 ms old, and a last status of true. For example, a successful check 120000 ms ago
        /// returns true without calling CredentialsLogic. A failed check is always repeated.
        /// </summary>
        protected bool AuthorizeWindowsAccount(bool force = false)
        {
            var status = GetFromSession("AuthorizeWindowsAccount") as bool? ?? false;

            if (force || LastWindowsAuthorization > 300000 || !status)
            {
                status = CredentialsLogic.AuthorizeWindowsCredentials();
                
                var sw = new Stopwatch();
                sw.Start();

                Session["AuthorizeWindowsAccount"] = status;
                Session["LastWindowsAuthorization"] = sw;
                
            }

            return status;
        }

       

        /// <summary>
        /// Defaults to 1 when nothing is stored or the stored value is not a double.
        /// </summary>
        public double PlayerWeight
        {
            get
            {
                return GetFromSession("PlayerWeight") as double? ?? 1;
            }
            set
            {
                Session["PlayerWeight"] = value;
            }
        }

        public User CurrentProfile
        {
            get
            {
                return GetFromSession("CurrentProfile") as User;
            }
            set
            {
                Session["CurrentProfile"] = value;
            }
        }

        /// <summary>
        /// The getter goes through GetTempData, so reading the flag clears it. A true value is seen
        /// only once, and later reads return false.
        /// </summary>
        public bool PreventSettingCurrentProfile
        {
            get
            {
                return GetTempData("PreventSettingCurrentProfile") as bool? ?? false;
            }
            set
            {
                SetTempData("PreventSettingCurrentProfile", value);
            }
        }

        protected bool? ChosenReversal
        {
            get { return GetFromSession("ChosenReversal") as bool?; }
            set
            {
                Session["ChosenReversal"] = value;
            }
        }


        public bool ReversePlates
        {
            get
            {
                return GetFromSession("ReversePlates") as bool? ?? false;
            }
            private set
            {
                Session["ReversePlates"] = value;
            }
        }

        /// <summary>
        /// When software reversal is not allowed, the plates are never reversed. When the setting
        /// overrides the profile, the default side decides: Left reverses, Right does not, and
        /// Unknown prompts.
        /// </summary>
        public void CheckPlatesReversal()
        {
            if (User.Settings.AllowSoftwarePlatesReversal)
            {
                if (User.Settings.OverrideProfileLaterality)
                {
                    switch (User.Settings.DefaultLaterality)
                    {
                        case LeftRight.Left:
                            ReversePlates = true;
                            break;
                        case LeftRight.Right:
                            ReversePlates = false;
                            break;
                        case LeftRight.Unknown:
                            AskPlatesReversal();
                            break;
                    }
                }
                else
                {
                    // Asks only when neither the profile nor the default gives a side. Otherwise
                    // a profile with a known side decides, and the default decides without one.
                    if (CurrentProfile == null || CurrentProfile.GolfLaterality == LeftRight.Unknown)
                    {


                        if (User.Settings.DefaultLaterality == LeftRight.Unknown)
                        {
                            AskPlatesReversal();
                            return;
                        }
                    }

                    // Example: a profile with Left gives true even if the default is Right. With
                    // no profile and a default of Left, the result is also true.
                    ReversePlates = CurrentProfile != null && CurrentProfile.GolfLaterality != LeftRight.Unknown ? CurrentProfile.GolfLaterality == LeftRight.Left :
                                User.Settings.DefaultLaterality == LeftRight.Left;
                }
            }
            else
            {
                ReversePlates = false;
            }
        }

        /// <summary>
        /// After Show returns, the choice is read from ChosenReversal in the session. If that is
        /// null, the code falls back to the profile side, or to the default side when there is no
        /// profile. In both cases only Left gives true.
        /// </summary>
        private void AskPlatesReversal()
        {
            var mw = new PopupViewModel<AskReversalViewModel>("Please choose player's laterality",false, new AskReversalViewModel());
            mw.Show(true);

            ReversePlates = ChosenReversal ?? (CurrentProfile != null ? CurrentProfile.GolfLaterality == LeftRight.Left : User.Settings.DefaultLaterality == LeftRight.Left);
        }

        #endregion


        #region Localization

        protected readonly CultureInfo enUs = new CultureInfo("en-US");
       

        #endregion

        /// <summary>
        /// The type check runs before subscribing, so a refused instance is never registered with
        /// the aggregator.
        /// </summary>
        public CoreViewModel(bool subscribe = true)
        {
            Id = GetHashCode();
            _myType = GetType();

            _events = IoC.Get<IEventAggregator>();

            User = IoC.Get<AuthenticatableUser>();

            if (!_allowedUnathorized.Contains(_myType) && !User.IsLoggedIn)
                throw new UnauthorizedAccessException();

            if (subscribe)
                _events.Subscribe(this);

            // The subscription is removed on the first deactivation and only the constructor adds
            // it, so a view model that is activated again stops receiving events.
            if (subscribe)
                Deactivated += (s, e) =>
                {
                    _events.Unsubscribe(this);
                };

        }

        /// <summary>
        /// The action runs on the calling thread while the popup is shown. The popup is closed and
        /// the main window refocused even when the action throws, and the exception then passes on
        /// to the caller.
        /// </summary>
        public void WaitFor(Action action, string message = "Please wait for the current operation to complete", string customTitle = null)
        {
            var mw = new PopupViewModel<MessageViewModel>(customTitle ?? "Please wait...", false, new MessageViewModel(message));
            mw.Show(false);
            try
            {
                action();
            }
            finally
            {
                mw.TryClose();
                Application.Current.MainWindow.Focus();
            }
        }

        /// <summary>
        /// Same as WaitFor(Action). The default(T) initial value is never returned, because a
        /// throwing func skips the return.
        /// </summary>
        public T WaitFor<T>(Func<T> func, string message = "Please wait for the current operation to complete", string customTitle = null)
        {
            var mw = new PopupViewModel<MessageViewModel>(customTitle ?? "Please wait...", false, new MessageViewModel(message));
            mw.Show(false);
            T obj = default(T);
            try
            {
                obj = func();
            }
            finally
            {
                mw.TryClose();
                Application.Current.MainWindow.Focus();
            }

            return obj;
        }

        #region EventAggregator realizations


        /// <summary>
        /// The method is looked up by public name on the concrete type. If no such method exists,
        /// nothing happens. The parameter count and types must fit that method, or Invoke throws.
        /// </summary>
        public void Handle(string methodName, params Object[] parameters)
        {
            _myType
                .GetMethod(methodName)
                ?.Invoke(this, parameters);
        }

        /// <summary>
        /// Adding its own Id before publishing on the current thread makes this instance's own
        /// Handle ignore the event. For example, Id 42 publishes with Senders [42], Id 42 skips it,
        /// and Id 7 handles it with Senders [42, 7].
        /// </summary>
        public void Publish(SenderAwareEventEntity eventEntity)
        {
            var senders = eventEntity.Senders?.ToList() ?? new List<int>();
            senders.Add(Id);

            eventEntity.Senders = senders;

            _events.PublishOnCurrentThread(eventEntity);
        }

        /// <summary>
        /// Objects that match none of the cases are ignored. A plain string is called as a method
        /// name with no parameters.
        /// </summary>
        public void Handle(object eventObject)
        {
            switch (eventObject)
            {
                // An event already carrying this Id is dropped. This stops an event from being
                // handled twice by the same instance and stops republished events from looping
                // back.
                case SenderAwareEventEntity se when se.Senders?.Contains(Id) == true:
                    break;
                case SenderAwareEventEntity se:
                    var senders = se.Senders?.ToList() ?? new List<int>();
                    senders.Add(Id);

                    se.Senders = senders.Distinct();

                    Handle(se.MethodName, se.MethodParameters?.ToArray());

                    break;
                case EventEntity eventEntity:
                    Handle(eventEntity.MethodName, eventEntity.MethodParameters?.ToArray());
                    break;
                case string methodName:
                    Handle(methodName);
                    break;
            }
        }

        #endregion
    }
}
