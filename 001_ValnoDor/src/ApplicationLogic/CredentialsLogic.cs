using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

using Microsoft.Win32;

using ValnoDor.ApplicationLogic.Interfaces;

namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// Manages the logic of the credentials system
    /// </summary>
    [Export(typeof(ICredentialsLogic)), Export(typeof(CredentialsLogic))]
    public class CredentialsLogic : ICredentialsLogic
    {
        #region Constants and Fields

        /// <summary>
        /// Enum that represents each possible return result of the Windows Security dialog.
        /// </summary>
        public enum CredUIReturnCodes
        {
#pragma warning disable SA1602 // Enumeration items must be documented
            /// <summary>
            /// These values are Win32 error codes. One of them is passed back to the prompt as
            /// authError so the dialog shows why the last attempt failed.
            /// </summary>
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
            ERROR_BAD_ARGUMENTS = 160,
            ERROR_ACCESS_DENIED = 5,
            ERROR_INVALID_PASSWORD = 86
#pragma warning restore SA1602 // Enumeration items must be documented
        }

        /// <summary>
        /// The same key encrypts and decrypts the registry values. Changing it means values already
        /// stored are decrypted with a different key.
        /// </summary>
        private string _key = ConfigurationManager.AppSettings["saltEncryptionKey"];

        #endregion Constants and Fields

        #region Methods

        /// <summary>
        /// This releases the credential buffer that CredUIPromptForWindowsCredentials allocates.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr ptr);

        /// <summary>
        /// The StringBuilder capacities must be at least the character counts passed by ref.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern bool CredUnPackAuthenticationBuffer(int dwFlags, IntPtr pAuthBuffer, uint cbAuthBuffer, StringBuilder pszUserName, ref int pcchMaxUserName, StringBuilder pszDomainName, ref int pcchMaxDomainame, StringBuilder pszPassword, ref int pcchMaxPassword);

        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern CredUIReturnCodes CredUIPromptForWindowsCredentials(ref CREDUI_INFO notUsedHere, int authError, ref uint authPackage, IntPtr InAuthBuffer, uint InAuthBufferSize, out IntPtr refOutAuthBuffer, out uint refOutAuthBufferSize, ref bool fSave, int flags);

        /// <summary>
        /// Tries to get the stored credentials of the last user that logged on in this system
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="password">The password.</param>
        public void TryGetCredentials(out string login, out string password)
        {
            // Open the registry key for credentials
            var appKey =
                Registry.CurrentUser?.OpenSubKey("Software", false)?
                    .OpenSubKey("MelbeLix", false)?
                    .OpenSubKey("Dual Force Plates 3d", true);

            // Make sure the registry key exists, otherwise create it
            appKey = assertRegistryKey(appKey);

            // Get stored credentials from the registry key
            login = appKey.GetValue("0") as string;
            // Value "0" holds the login and "1" the password. A missing or non-string value gives
            // null.
            password = appKey.GetValue("1") as string;

            // Decrypt credentials
            if (!string.IsNullOrWhiteSpace(login))
                login = EncryptionService.Decrypt(login, this._key);

            // Only non-blank values are decrypted. Blank ones are returned exactly as stored.
            if (!string.IsNullOrWhiteSpace(password))
                password = EncryptionService.Decrypt(password, this._key);
        }

        /// <summary>
        /// When the key is missing, the whole path is created. CreateSubKey opens any level that
        /// already exists, and the returned key is writable.
        /// </summary>
        private static RegistryKey assertRegistryKey(RegistryKey appKey)
        {
            if (appKey == null)
            {
                return Registry.CurrentUser.OpenSubKey("Software", true)
                    .CreateSubKey("MelbeLix")
                    .CreateSubKey("Dual Force Plates 3d");
            }

            return appKey;
        }

        /// <summary>
        /// Saves the login credentials to the registry if the server method returned isAuthenticated = true
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="password">The password.</param>
        /// <param name="rememberLogin">if set to <c>true</c> [remember login].</param>
        /// <param name="rememberPassword">if set to <c>true</c> [remember password].</param>
        public void TrySaveCredentials(string login, string password, bool rememberLogin = true, bool rememberPassword = false)
        {
            // Open the registry key for credentials
            var appKey =
                Registry.CurrentUser.OpenSubKey("Software", false)?
                    .OpenSubKey("MelbeLix", false)?
                    .OpenSubKey("Dual Force Plates 3d", true);

            // Make sure the registry key exists, otherwise create it
            appKey = assertRegistryKey(appKey);

            // Remove current stored credentials
            if (appKey.GetValue("0") != null)
                appKey.DeleteValue("0");

            // Both values are cleared first, so saving with remember unchecked removes credentials
            // stored earlier.
            if (appKey.GetValue("1") != null)
                appKey.DeleteValue("1");

            // Stored the encrypted login and password into the registry if remember me is checked
            if (rememberLogin == true && !string.IsNullOrWhiteSpace(login))
                appKey.SetValue("0", EncryptionService.Encrypt(login, this._key));

            // The password is stored only when the login is remembered as well.
            if (rememberLogin && rememberPassword && !string.IsNullOrWhiteSpace(password))
                appKey.SetValue("1", EncryptionService.Encrypt(password, this._key));
        }

        /// <summary>
        /// Runs the authorization dialog of the calling windows user.
        /// </summary>
        /// <param name="prevError">The prev error.</param>
        /// <returns>True if authorization succeeded</returns>
        public bool AuthorizeWindowsCredentials(CredUIReturnCodes prevError = CredUIReturnCodes.NO_ERROR)
        {
            // Create the windows security dialog
            var CredUI = new CREDUI_INFO { pszCaptionText = "Dual Force Plates 3d", pszMessageText = "Please enter your password to confirm your identity" };

            // cbSize must hold the marshalled size of the structure before the call.
            CredUI.cbSize = Marshal.SizeOf(CredUI);
            var AuthPackage = 0U;
            var outCredBuffer = new IntPtr();
            var outCredSize = 0U;
            var SaveChecked = false;
            // No input buffer is given, so the dialog starts empty. prevError selects the error
            // the dialog shows.
            var result = CredUIPromptForWindowsCredentials(ref CredUI, (int)prevError, ref AuthPackage, IntPtr.Zero, 0, out outCredBuffer, out outCredSize, ref SaveChecked, 0x200);
            // 500 characters per field, matching the max counts passed by ref below.
            var usernameBuf = new StringBuilder(500);
            var passwordBuf = new StringBuilder(500);
            var domainBuf = new StringBuilder(500);
            var maxUserName = 500;
            var maxPassword = 500;
            var maxDomain = 500;

            // In case the return value is OK (did not close the system's authentication window)
            if (result == CredUIReturnCodes.NO_ERROR)
            {
                if (CredUnPackAuthenticationBuffer(0, outCredBuffer, outCredSize, usernameBuf, ref maxUserName, domainBuf, ref maxDomain, passwordBuf, ref maxPassword))
                {
                    // Clear the memory allocated for the credentials
                    CoTaskMemFree(outCredBuffer);

                    // Verify the entered username and password against the local machine
                    var pc = new PrincipalContext(ContextType.Machine); 
                    // The credentials are validated against the local machine's accounts.
                    var isValid = pc.ValidateCredentials(usernameBuf.ToString(), passwordBuf.ToString()); 
                    if (!isValid)
                    {
                        // If invalid, loop till username & password are correct
                        return this.AuthorizeWindowsCredentials(CredUIReturnCodes.ERROR_INVALID_PASSWORD);
                    }

                    // Verify that the current logged Windows user is used for credentials
                    if (usernameBuf.ToString() != WindowsIdentity.GetCurrent().Name)
                    {
                        // If invalid, loop till username & password are correct
                        return this.AuthorizeWindowsCredentials(CredUIReturnCodes.ERROR_ACCESS_DENIED);
                    }
                    else
                    {
                        // return true if authentication passed
                        return true;
                    }

                }
                else
                {
                    // An unpack failure ends the check as not authorized.
                    return false;
                }
            }
            else
            {
                // Cancel or any other prompt result counts as not authorized.
                return false;
            }
        }

        #endregion Methods

        /// <summary>
        /// Declaration of the Windows CredUI structure and it's types
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct CREDUI_INFO
        {
#pragma warning disable SA1307 // Accessible fields must begin with upper-case letter

#pragma warning disable SA1600 // Elements must be documented
            /// <summary>
            /// Field order must match the native CREDUI_INFO, because the layout is sequential.
            /// </summary>
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
#pragma warning restore SA1600 // Elements must be documented

#pragma warning restore SA1307 // Accessible fields must begin with upper-case letter
        }
    }
}
