/*
 * Declares loading and saving login credentials and a Windows credential check; by default only
 * the login is remembered, not the password.
 */
using System.Security.Principal;
using static System.Security.Principal.WindowsBuiltInRole;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    public interface ICredentialsLogic
    {
        void TryGetCredentials(out string login, out string password);
        void TrySaveCredentials(string login, string password, bool rememberLogin = true,
            bool rememberPassword = false);

        /// <summary>
        /// prevError carries an earlier CredentialsLogic.CredUIReturnCodes result, NO_ERROR by
        /// default.
        /// </summary>
        bool AuthorizeWindowsCredentials(CredentialsLogic.CredUIReturnCodes prevError = CredentialsLogic.CredUIReturnCodes.NO_ERROR);
    }
}
