/*
 * Signs a user in and holds the session state: the account entity, its local settings, and the
 * server token and id. Login tries a demo account first, then the server; when the server cannot
 * be reached it falls back to a local account. After a server success it syncs the local record
 * before loading settings. IsConnected and IsDemoUser are derived from this state.
 * IsConnectedChanged fires after a demo or server login and on Logout, but not after an offline
 * login or any failure. RefreshSettings and Refresh need a logged-in user and throw otherwise.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.Models;
using ValnoDor.Models.Entities;
using ValnoDor.Models.CALDAVIKApi;

namespace ValnoDor.ApplicationLogic
{
    [Export(typeof(IAuthenticatable<User, LocalSettings>))]
    [Export(typeof(AuthenticatableUser))]
    public sealed class AuthenticatableUser : IAuthenticatable<User, LocalSettings>
    {
        public event EventHandler IsConnectedChanged;

        private User _user;
        private LocalSettings _settings;
        private readonly IUserLogic _userLogic;
        private readonly IUserSettingsLogic _userSettingsLogic;

        [ImportingConstructor]
        public AuthenticatableUser(
            [Import] IUserLogic userLogic, 
            [Import] IUserSettingsLogic userSettingsLogic)
        {
            _userLogic = userLogic;
            _userSettingsLogic = userSettingsLogic;
        }

        /// <summary>
        /// True only for a non-demo session holding a non-blank server id and token, and only the
        /// server login path sets those.
        /// </summary>
        public bool IsConnected =>
            IsLoggedIn && !IsDemoUser && !string.IsNullOrWhiteSpace(ServerUserId) && !string.IsNullOrWhiteSpace(XAuthToken);

        /// <summary>
        /// Demo accounts carry negative ids; when no user is held, the lifted comparison yields
        /// false.
        /// </summary>
        public bool IsDemoUser => IsLoggedIn && _user?.Id < 0;

        public bool IsLoggedIn { get; private set; }

        public string XAuthToken { get; private set; }

        public string ServerUserId { get; private set; }

        public OperationStatus Login(string login, string password)
        {
            // A matching demo account skips the server entirely and is finished at the end of the
            // method.
            _user = _userLogic.TryGetDemoUser(login, password);

            var status = new OperationStatus { IsSuccess = true };

            if (_user == null)
            {
                var loginResult = new CALDAVIKApiResult<LoginResult>();
                try
                {
                    loginResult = _userLogic.ServerLogin(login, password);
                }
                catch (ConnectionFailedException)
                {
                    // Offline fallback: a matching local account is accepted only if it was
                    // validated earlier. When none matches, control goes on to the checks below
                    // with the result created above.
                    _user = _userLogic.Authenticate(login, password);

                    if (_user != null)
                    {
                        if (!_user.IsValidated)
                        {
                            status.IsSuccess = false;
                            status.ErrorMessage = "Please connect to the Internet to validate your account.";
                            _userLogic.InvalidateUser(login, password);
                            return status;
                        }

                        IsLoggedIn = true;
                        _settings = _userSettingsLogic.GetOrCreateForUser(_user.Id);
                        
                        status.IsSuccess = true;
                        return status;
                    }
                }

                // A server success is still refused while validation is pending or once the
                // subscription end date, compared in UTC, has passed. In either case the
                // credentials are marked invalid locally.
                if (loginResult.Success)
                {
                    if (!loginResult.Data.IsValidated || loginResult.Data.EndDateSubscription < DateTime.UtcNow)
                    {
                        status.IsSuccess = false;
                        status.ErrorMessage = "Validation pending";
                        _userLogic.InvalidateUser(login, password);
                        return status;
                    }

                    XAuthToken = loginResult.Data.AuthToken;
                    ServerUserId = loginResult.Data.UserId;

                    IsLoggedIn = true;
                    
                    // The token and server id must be set before this call. It returns the local
                    // user, whose id is then used to load settings.
                    _user = _userLogic.SynchronizeUserWithServer(XAuthToken, ServerUserId, login, password, loginResult.Data.EndDateSubscription);
                    _settings = _userSettingsLogic.GetOrCreateForUser(_user.Id);
                    
                    status.IsSuccess = true;
                    IsConnectedChanged?.Invoke(this, null);
                    return status;
                }

                DebugHelpers.Log(status, EventLogEntryType.Error);
                // A failed server login is sorted into three cases. A wrong password invalidates
                // the local credentials. An unknown user triggers an online registration, which
                // still reports failure until validation. Anything else gets a generic error.
                if (loginResult.IsPasswordIncorrect())
                {
                    status.IsSuccess = false;
                    status.ErrorMessage = "Your password has changed on the server. Please try again.";
                    _userLogic.InvalidateUser(login, password);
                    return status;
                }

                if (loginResult.UserNotFound())
                {
                    var newUser = _userLogic.ServerRegister(login, password);
                    if (newUser.Success)
                    {
                        status.IsSuccess = false;
                        status.ErrorMessage = "Validation pending. Please try again later.";
                        return status;
                    }
                    DebugHelpers.Log(newUser, EventLogEntryType.Error);
                    status.IsSuccess = false;
                    status.ErrorMessage = "Failed to register online. Please try again";
                    return status;
                }

                status.IsSuccess = false;
                status.ErrorMessage = "Unknown error encountered. Please try again.";
                return status;
            }
            
            if (_user != null)
            {
                IsLoggedIn = true;
                _settings = _userSettingsLogic.GetOrCreateForUser(_user.Id);

                status.IsSuccess = true;
            }

            IsConnectedChanged?.Invoke(this, null);
            return status;
        }

        public void Logout()
        {
            // Clears every piece of session state before raising the event, so handlers see
            // IsLoggedIn and IsConnected as false.
            _user = null;
            IsLoggedIn = false;
            XAuthToken = null;
            ServerUserId = null;
            _settings = null;
            IsConnectedChanged?.Invoke(this, null);
            GC.Collect();
        }

        public void RefreshSettings()
        {
            // Both refresh methods reload by the current user's id, so they throw rather than run
            // without a logged-in user.
            if (IsLoggedIn)
                _settings = _userSettingsLogic.GetOrCreateForUser(_user.Id);
            else
                throw new Exception("Cannot refresh if user is not logged in");
        }

        public void Refresh()
        {
            if(IsLoggedIn)
                _user = _userLogic.GetAccount(_user.Id);
            else
                throw new Exception("Cannot refresh current user if none is logged in");
        }

        public User Current => _user;

        public LocalSettings Settings => _settings;
    }
}
