namespace ValnoDor.ApplicationLogic.Interfaces
{
    /// <summary>
    /// Session of one signed-in user and its settings. Login reports its outcome as an
    /// OperationStatus.
    /// </summary>
    public interface IAuthenticatable<TUser, TSettings>
    {
        /// <summary>
        ///     Current user assigned to app
        /// </summary>
        TUser Current { get; }

        TSettings Settings { get; }

        void Refresh();
        void RefreshSettings();
        /// <summary>
        ///     Login credentials to Db for authorization of reading/writing
        /// </summary>
        /// <returns>True if login succeeds</returns>
        OperationStatus Login(string username, string password);

        void Logout();

        bool IsLoggedIn { get; }
        bool IsDemoUser { get; }
    }
}
