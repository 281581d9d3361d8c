/*
 * Drives a login screen. The constructor reads stored credentials and fills in the user name, and
 * when auto-login is allowed and a password was stored it starts a login straight away. Login
 * authenticates on a background task; on success it hands the credentials to CredentialsLogic and
 * publishes a "Login" message, and on failure it shows a message box. Once the view is attached, a
 * key handler on the window lets Return start a login whenever CanLogin holds.
 */
using Caliburn.Micro;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Helpers;
using System;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;


namespace ValnoDor.ViewModels.LoginPage
{
    public class LoginPageViewModel : CoreViewModel
    {
        private string _password;
        private Window _window;
        private bool _authenticationInProgress;
        private string _username;
        private bool  _autoLogin;
        private bool _rememberLogin;

        public LoginPageViewModel(bool rememberUser = true, bool allowAutoLogin = true) : base(false)
        {
            var registryUser = string.Empty;
            var registryPassword = string.Empty;
            // The return value is ignored, so the checks below depend only on whether the outputs
            // are blank.
            CredentialsLogic.TryGetCredentials(out registryUser, out registryPassword);

            if (!string.IsNullOrWhiteSpace(registryUser))
            {
                Username = registryUser;
                RememberLogin = true;
            }

            if (allowAutoLogin)
            {
                //If they can remember password, then log in using it
                if (!string.IsNullOrWhiteSpace(registryPassword))
                {
                    Password = registryPassword;
                    AutoLogin = true;
                    // This login starts before the view is attached. Because
                    // AuthenticationInProgress is already true, CanLogin is false and Return
                    // cannot start a second login.
                    Login();
                }
            }
            else
            {
                // With auto-login disallowed, the stored user name is saved again with a null
                // password and auto-login off, and rememberUser becomes the remember flag.
                CredentialsLogic.TrySaveCredentials(registryUser, null, rememberUser, false);
            }

            ViewAttached += AttachKeyCapture;
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                NotifyOfPropertyChange(() => Username);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }
        public string Password
        {
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanLogin);
            }
            get { return _password; }
        }
        public bool CanLogin
        {
            // The user name needs a non-blank character, but a password of only spaces still
            // counts. No second login starts while one is running.
            get { return !(string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password)) && !AuthenticationInProgress; }
        }

        public bool AuthenticationInProgress
        {
            get { return _authenticationInProgress; }
            set
            {             
                _authenticationInProgress = value;
                NotifyOfPropertyChange(() => AuthenticationInProgress);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        public bool AutoLogin
        {
            get { return _autoLogin; }
            set
            {
                _autoLogin = value;
                NotifyOfPropertyChange(() => AutoLogin);
            }
        }
        public bool RememberLogin
        {
            get { return _rememberLogin; }
            set
            {
                _rememberLogin = value;
                // Unticking remember saves the current user name again with a null password and
                // both flags false. Setting it to true saves nothing until a login succeeds.
                if (!value)
                {
                    //We probably never want to save the password
                    CredentialsLogic.TrySaveCredentials(Username, null, false, false);
                }
                NotifyOfPropertyChange(() => RememberLogin);
            }
        }

        public void Login()
        {
            // This is set before the task starts, so CanLogin drops at once and a quick second
            // Return press is ignored.
            AuthenticationInProgress = true;
            Task.Run(() =>
            {
                var status = DebugHelpers.TryAndLog(() => User.Login(Username, Password));
                // TryAndLog gives null when the login threw; that counts as a failed login.
                if (status?.IsSuccess == true)
                {
                    // A demo user is never saved with remember or auto-login, whatever the
                    // checkboxes say.
                    CredentialsLogic.TrySaveCredentials(Username, Password, !User.IsDemoUser && RememberLogin, !User.IsDemoUser && AutoLogin);
                    // Writing the field directly skips the setter, so no notifications are raised.
                    // AuthenticationInProgress stays true after success, which keeps login
                    // disabled.
                    _password = null;
                    _events.PublishOnUIThread("Login");
                }
                else
                {
                    // The flag is reset only on failure, and that re-enables login so the user can
                    // retry.
                    AuthenticationInProgress = false;
                    MessageBox.Show(status?.ErrorMessage ?? "Login failed. Please re-enter your credentials.");
                }
            });
        }
        private void AttachKeyCapture(object sender, EventArgs args)
        {
            _window = Window.GetWindow(GetView() as DependencyObject);
            _window.Focusable = true;
            _window.Focus();

            // PreviewKeyDown on the window catches Return before the focused child control handles
            // it.
            _window.PreviewKeyDown += KeyDown;
        }

        public void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && CanLogin)
                Login();
        }

        public void ShowRegister()
        {
            _events.PublishOnCurrentThread("ShowRegister");
        }
    }
}
