/*
 * Declares the user-management contract, covering local accounts and the players they own. Users
 * can be looked up or checked for existence by local int id, by login, or by a string id from the
 * remote CALDAVIK API. Members also cover authentication, demo sign-in and synchronising a user
 * with that server. Server calls return CALDAVIKApiResult wrappers rather than bare results.
 */
using System;
using System.Collections.Generic;
using ValnoDor.Models.Entities;
using ValnoDor.Models.CALDAVIKApi;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    public interface IUserLogic
    {
        bool AddAccount(User user);
        bool AddPlayer(User user);

        void UpdateAccount(User user);
        /// <summary>
        /// Player updates carry the owning account's id, the same owner scoping used by
        /// GetPlayer(login, ownerId) and the PlayerExists overloads.
        /// </summary>
        void UpdatePlayer(User user, int ownerId);
        /// <summary>
        /// deleteOnline defaults to true when a caller omits it.
        /// </summary>
        void DeleteProfile(int userId, bool deleteOnline = true);

        List<User> GetAll(int? ownerId);
        User GetAccount(string login);
        User GetAccount(int userId);
        User GetPlayer(int playerId);
        User GetPlayer(string login, int ownerId);
        User GetPlayer(string caldavikPlayerId);
        
        /// <summary>
        /// The four PlayerExists overloads pair a login or an int id with an owner given either as
        /// a string server id or as an int local id.
        /// </summary>
        bool PlayerExists(string login, string caldavikOwnerId);
        bool PlayerExists(int id, string caldavikOwnerId);
        bool PlayerExists(string login, int ownerId);
        bool PlayerExists(int id, int ownerId);
        bool AccountExists(string login);
        bool AccountExists(int id);
        List<User> GetAllAccounts();
        
        User TryGetDemoUser(string login, string password);
        User Authenticate(string login, string password);
        void InvalidateUser(string login, string password);
        void UpdateUserOnServer(string login);
        /// <summary>
        /// Takes a token, user id and validity end date obtained from a server sign-in, together
        /// with the credentials, and returns a User.
        /// </summary>
        User SynchronizeUserWithServer(string xAuthToken, string xUserId, string login, string password, DateTime validationDateEnd);

        CALDAVIKApiResult<LoginResult> ServerLogin(string login, string password);
        /// <summary>
        /// ServerRegister has three overloads: from a User, from a prepared SignUpRequest, or from
        /// an existing local login plus password.
        /// </summary>
        CALDAVIKApiResult<SignUpResult> ServerRegister(User user);
        CALDAVIKApiResult<SignUpResult> ServerRegister(SignUpRequest requestModel);
        CALDAVIKApiResult<SignUpResult> ServerRegister(string localExistingLogin, string password);
    }
}
