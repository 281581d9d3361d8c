/*
 * Keeps local user records and syncs them with a remote service: an account is a User whose Salt
 * and Password are both non-blank, and a player is a User without them, linked to an account
 * through OwnerId. When an account is created with a password, a random salt is encrypted with a
 * configured key and stored, and the password is stored as a Base64 SHA-512 hash of salt, password
 * and the ticks of ValidationDateEnd when set; Authenticate and _tryLocalLogin rebuild that hash
 * to check a login. Server calls map User data into request models with ExtendedMapper and execute
 * them over REST. SynchronizeUserWithServer fetches the server account, then either pulls it into
 * the local row or pushes the local row up, and reconciles players through SynchronizePlayers.
 * DeleteProfile removes owned players, captures with their files, and layout settings before the
 * user row, and all storage goes through the injected IRepository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.DAL;
using ValnoDor.Models;
using ValnoDor.Models.Entities;
using ValnoDor.Models.CALDAVIKApi;
using Caliburn.Micro;
using Newtonsoft.Json;
using RestSharp;

namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// Exported under both the interface and the concrete type, so either can be imported; the
    /// container supplies IRepository through the importing constructor.
    /// </summary>
    [Export(typeof(IUserLogic))]
    [Export(typeof(UserLogic))]
    public class UserLogic : IUserLogic
    {
        /// <summary>
        /// Every query, insert, update and delete in this class goes through this repository.
        /// </summary>
        private readonly IRepository _repository;
        /// <summary>
        /// The key is read from app settings once per instance and used only to encrypt and decrypt
        /// stored salts; if it changes, existing salts can no longer be decrypted, so no stored
        /// password hash can be rebuilt.
        /// </summary>
        private readonly string _key = ConfigurationManager.AppSettings["saltEncryptionKey"];

        [ImportingConstructor]
        public UserLogic([Import] IRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>
        /// The login must belong to an existing account (non-blank Salt and Password), since the
        /// stored row is looked up by it and then patched by reflection.
        /// </summary>
        public void UpdateAccount(User user)
        {
            if(user == null) throw new ArgumentNullException(nameof(user));

            var account = GetAccount(user.Login);

            // Every writable property is copied whose value is not null, so a null reference or a
            // null Nullable keeps the stored value; value-type properties box to non-null and are
            // always copied, including Id.
            var properties = typeof(User).GetProperties().Where(x => x.CanWrite);

            foreach (var prop in properties)
            {
                var newVal = prop.GetValue(user);
                if (newVal != null)
                prop.SetValue(account, newVal);
            }

            // Stamped after the copy, so any LastEdit the caller passed is replaced;
            // SynchronizeUserWithServer compares this stamp with the server's LastUpdate.
            account.LastEdit = DateTime.UtcNow;

            // Owner and Players are cleared on the entity handed to Update, while the OwnerId
            // value is kept.
            account.Owner = null;
            account.Players = null;

            _repository.Update(account);
        }


        public void UpdatePlayer(User user, int ownerId)
        {
            if(user == null) throw new ArgumentNullException(nameof(user));

            // An edited client carries its id, as its e-mail may have changed; a synced one only its e-mail.
            var player = user.Id != 0 ? GetPlayer(user.Id) : GetPlayer(user.Login, ownerId);

            // The reflection copy below also copies user.Id; for a synced player that is 0, so the
            // stored key is saved here and restored afterwards. Example: the row found by login
            // and owner has Id 42, the copy sets Id to 0, and the assignment after the loop sets
            // it back to 42.
            var id = player.Id;

            var properties = typeof(User).GetProperties().Where(x => x.CanWrite);

            foreach (var prop in properties)
            {
                var newVal = prop.GetValue(user);
                if (newVal != null)
                    prop.SetValue(player, newVal);
            }

            player.Id = id;

            player.LastEdit = DateTime.UtcNow;

            player.Owner = null;
            player.Players = null;

            _repository.Update(player);
        }

        /// <summary>
        /// Logins are trimmed before matching; this overload and the id/string one match the owner
        /// through the Owner navigation's CALDAVIKApiUserId, the int overloads through OwnerId.
        /// </summary>
        public bool PlayerExists(string login, string caldavikOwnerId)
        {
            if (login == null) throw new ArgumentNullException(nameof(login));

            login = login.Trim();
            return _repository.Get<User>(x => x.Login.Equals(login) && x.Owner.CALDAVIKApiUserId == caldavikOwnerId).Any();
        }
        public bool PlayerExists(string login, int ownerId)
        {
            if (login == null) throw new ArgumentNullException(nameof(login));

            login = login.Trim();
            return _repository.Get<User>(x => x.Login.Equals(login) && x.OwnerId == ownerId).Any();
        }
        public bool PlayerExists(int id, string caldavikOwnerId)
        {
            return _repository.Get<User>(x => x.Id == id && x.Owner.CALDAVIKApiUserId == caldavikOwnerId).Any();
        }
        public bool PlayerExists(int id, int ownerId)
        {
            return _repository.Get<User>(x => x.Id == id && x.OwnerId == ownerId).Any();
        }
        /// <summary>
        /// Only rows with non-blank Salt and Password count, so a player sharing the login does not
        /// make the account exist.
        /// </summary>
        public bool AccountExists(string login)
        {
            if (login == null) throw new ArgumentNullException(nameof(login));
            login = login.Trim();
            return _repository.Get<User>(user =>
                                        user.Login.Equals(login) &&
                                        user.Salt != null && user.Salt.Trim() != "" &&
                                        user.Password != null && user.Password.Trim() != "").Any();
        }

        public bool AccountExists(int id)
        {
            return _repository.Get<User>(user => user.Id == id 
                                         && user.Salt != null && user.Salt.Trim() != "" 
                                         && user.Password != null && user.Password.Trim() != "").Any();
        }

        public List<User> GetAll(int? ownerId)
        {
            // Rows with Id 0 or below are always dropped; with ownerId null every other row is
            // returned, otherwise only rows whose OwnerId equals it. Example: ownerId 5 returns
            // the players of account 5, and the account row too once AssignPlayers has set its
            // OwnerId to 5.
            return _repository.Get<User>(x => true).Where(x => x.Id > 0 ? ownerId != null? x.OwnerId == ownerId : true : false).ToList();
        }

        public List<User> GetAllAccounts()
        {
            // Same account test as AccountExists, restricted to positive ids.
            return _repository.Get<User>(user => user.Salt != null && user.Salt.Trim() != "" &&
                                                 user.Password != null && user.Password.Trim() != "" && user.Id>0).ToList<User>();
        }

        /// <summary>
        /// Gives every unowned player to accountId; since &amp;&amp; binds tighter than ||, the
        /// filter reads (the account's own row with no owner) or (blank Salt and blank Password, no
        /// owner, Id above 0).
        /// </summary>
        private void AssignPlayers(int accountId)
        {
            // The account's own row is included, so after this call its OwnerId equals its Id; the
            // callers' OwnerId == null checks then skip this on later logins, and the row appears
            // in its own Players.
            var playersNotAssigned = _repository.Get<User>(user => (user.Id == accountId && !user.OwnerId.HasValue) ||
                                                                   (user.Salt == null || user.Salt.Trim() == "") &&
                                                                   (user.Password == null || user.Password.Trim() == "") &&
                                                                    !user.OwnerId.HasValue && user.Id>0).Select(x => x.Id);

            // One timestamp is shared so all rows adopted in this call carry the same LastEdit.
            var date = DateTime.UtcNow;
            foreach (var playerId in playersNotAssigned)
            {
                _repository.Update<User>(new
                {
                    OwnerId = accountId, 
                    LastEdit = date
                }, profile => profile.Id == playerId);
            }
        }

        /// <summary>
        /// SingleOrDefault gives null when no account matches and throws when more than one row
        /// passes the filter.
        /// </summary>
        public User GetAccount(string login)
        {
            if (login == null) throw new ArgumentNullException(nameof(login));
            return _repository.Get<User>(user => user.Login.Equals(login) && 
                                                 user.Salt != null && user.Salt.Trim() != "" && 
                                                 user.Password != null && user.Password.Trim() != "").SingleOrDefault();
        }
        public User GetAccount(int userId)
        {
            return _repository.Get<User>(user => user.Id == userId && 
                                                 user.Salt != null && user.Salt.Trim() != "" && 
                                                 user.Password != null && user.Password.Trim() != "").SingleOrDefault();
        }

        /// <summary>
        /// Matches on the server player id alone, with no account or player test, so any row
        /// carrying that id is returned.
        /// </summary>
        public User GetPlayer(string caldavikPlayerId)
        {
            return _repository.Get<User>(user => user.CALDAVIKApiPlayerId.Equals(caldavikPlayerId)).SingleOrDefault();
        }

        public User GetPlayer(int playerId)
        {
            // Matches any row by Id, account or player.
            return _repository.Get<User>(user => user.Id == playerId).SingleOrDefault();
        }

        public User GetPlayer(string login, int ownerId)
        {
            if (login == null) throw new ArgumentNullException(nameof(login));
            // Unlike PlayerExists, the login is not trimmed here.
            return _repository.Get<User>(user => user.Login.Equals(login) && user.OwnerId == ownerId).SingleOrDefault();
        }

        public bool AddAccount(User user)
        {
            return Add(user, false);
        }

        /// <summary>
        /// Add reads OwnerId.Value for the uniqueness check, so a player without an owner is
        /// refused here with ArgumentException.
        /// </summary>
        public bool AddPlayer(User user)
        {
            if (user.OwnerId == null)
                throw new ArgumentException("Player must have an owner account assigned");
            return Add(user, true);
        }

        /// <summary>
        /// Inserts a new account or player after checking the login is free for its kind; returns
        /// false without inserting when the login is taken or, for accounts only, IsValid(false)
        /// fails.
        /// </summary>
        private bool Add(User user, bool isPlayer)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            // The plain password is kept because user.Password is replaced by its hash before
            // insert, and server registration needs the plain value.
            var pass = user.Password;

            bool loginValid = isPlayer ? !PlayerExists(user.Login, user.OwnerId.Value) : !AccountExists(user.Login);

            // The non-short-circuit | always runs IsValid(false), but for a player the condition
            // holds whatever it returns.
            if ((user.IsValid(false) | isPlayer) && loginValid)
            {
                if (!string.IsNullOrWhiteSpace(user.Password))
                {
                    // The salt is an uppercase GUID string; only its encrypted form is stored, and
                    // the hash is built from the plain salt, so decryption with the same key is
                    // needed at every login.
                    var salt = Guid.NewGuid().ToString().ToUpper();
                    user.Salt = _encrypt(salt);
                    user.Password = _hashPasswordSha512(user.Password, salt, user.ValidationDateEnd?.Ticks.ToString());
                }

                var res = _repository.Insert(user);

                // The branch follows whether a password was given, not isPlayer: a row with a
                // password is registered as an account, one without is pushed as a player. Only
                // ConnectionFailedException is caught; any other exception escapes after the row
                // is already inserted.
                if (!string.IsNullOrWhiteSpace(pass))
                {
                    //link local newly created user with server
                    _repository.Update<User>(new {OnlineProfileId = res.Id},u => u.Id == res.Id); //save the actual id of the account in OnlineProfileId
                    try
                    {
                        ServerRegister(user.Login, pass);
                    }
                    catch (ConnectionFailedException)
                    {
                        // no connection. will be handled when the user is updated
                    }
                }
                else
                {
                    //local player. 
                    //the server id will be updated later when server registers the profile
                    try
                    {
                        // This returns at once when offline, and on success writes the server
                        // player id back into the row.
                        AddOrUpdatePlayerServer(new[] {res});
                    }
                    catch (ConnectionFailedException)
                    {
                        //it doesn't matter, it will be handled with the account update later
                    }
                }
                return true;
            }

            return false;
        }

        public User TryGetDemoUser(string login, string password)
        {
            // Only one fixed login is accepted, compared case-insensitively; a null login yields
            // null because the ?. result is not true.
            if (login?.Equals("demo@demo.example", StringComparison.InvariantCultureIgnoreCase) != true) return null;
            var res = GetAccount(login);
            // The hash is rebuilt without validation ticks, so this matches only a stored hash
            // made while ValidationDateEnd was null.
            if (res != null && res.Password == _hashPasswordSha512(password,_decrypt(res.Salt))) return res;
            return null;
        }

        #region server

        public CALDAVIKApiResult<SignUpResult> ServerRegister(User user)
        {
            var requestModel = ExtendedMapper.Map<User, SignUpRequest>(user);
            return requestModel.Execute<SignUpResult>(Method.POST);
        }

        public CALDAVIKApiResult<SignUpResult> ServerRegister(SignUpRequest requestModel)
        {
            return requestModel.Execute<SignUpResult>(Method.POST);
        }

        /// <summary>
        /// Plain Password and null Salt are set on the loaded entity only to build the request;
        /// nothing here saves it back. Throws when the login has no local account.
        /// </summary>
        public CALDAVIKApiResult<SignUpResult> ServerRegister(string localExistingLogin, string password)
        {
            var profile = GetAccount(localExistingLogin);

            if (profile == null)
                throw new Exception("user not found");

            profile.Password = password;
            profile.Salt = null;

            var requestModel = ExtendedMapper.Map<User, SignUpRequest>(profile);
            return requestModel.Execute<SignUpResult>(Method.POST);
        }

        public void UpdateUserOnServer(string login)
        {
            if (login == null) throw new ArgumentNullException(nameof(login));

            var profile = GetAccount(login);
            if (profile == null)
                throw new Exception("user not found");

            var requestModel = ExtendedMapper.Map<User, UpdateAccountRequest>(profile);
            requestModel.Execute<object>(Method.POST);
            // LastCloudUpload is stamped before UpdateAccount, which then stamps LastEdit a moment
            // later on the same row.
            profile.LastCloudUpload = DateTime.UtcNow;

            UpdateAccount(profile);
        }

        #endregion server

        /// <summary>
        /// Returns null for an unknown login or a wrong password; blank arguments throw
        /// ArgumentException instead.
        /// </summary>
        public User Authenticate(string login, string password)
        {
            if (string.IsNullOrWhiteSpace(login)) throw new ArgumentException("message", nameof(login));
            if (string.IsNullOrWhiteSpace(password)) throw new ArgumentException("message", nameof(password));
            
            var localAccount = GetAccount(login);

            // On a match _tryLocalLogin writes LastLoginDate; on a mismatch it returns null.
            if (localAccount != null)
                localAccount = _tryLocalLogin(password, localAccount);

            if (localAccount != null)
            {
                // An account with no owner adopts every unowned player; the call also sets the
                // account's own OwnerId, so this runs on the first successful login only.
                if (localAccount.OwnerId == null)
                    AssignPlayers(localAccount.Id);
            }

            return localAccount;
        }
        
        /// <summary>
        /// Order matters: the server is asked first, owned players are removed recursively, then
        /// captures and layout settings, and the user row last. Example: an offline player with a
        /// server id gets ToDelete set by DeletePlayerOnline, and its row is kept for a later
        /// SynchronizePlayers to retry.
        /// </summary>
        public void DeleteProfile(int userId, bool deleteOnline = true)
        {
            var user = _repository.Get<User>(userId);
            // Connection state is read once here and used for the final decision about the user
            // row.
            var isConnected = IoC.Get<AuthenticatableUser>().IsConnected;
            var onlineError = false;
            if (deleteOnline)
            {
                //it exists online
                if (!string.IsNullOrEmpty(user?.CALDAVIKApiPlayerId))
                {
                    // DeletePlayerOnline returns true when the server request went through, so
                    // onlineError holds true on success.
                    onlineError = DeletePlayerOnline(user.CALDAVIKApiPlayerId, false);
                }
            }
            
            // The user's own Id is excluded because an account's row can appear in its own Players
            // after AssignPlayers; recursing on it would repeat this call without end.
            if (user.Players.Any(x => x.Id != userId))
            {foreach (var player in user.Players.Where(x => x.Id != userId))
            {
                DeleteProfile(player.Id, deleteOnline);
            }}
            DeleteAllCaptures(userId);
            // Children are deleted before parents: chart series, then charts, then the layout,
            // units and the settings row; both layouts are deleted by the settings row's Id.
            foreach (var localSettings in _repository.Get<LocalSettings>(x => x.UserId == userId))
            {
                if (localSettings.LiveLayout != null)
                {
                    foreach (var chart in localSettings.LiveLayout.Charts)
                    { 
                        foreach (var chartSeries in chart.ChartSeries)
                        {
                            _repository.Delete<ChartSeries>(chartSeries.Id);
                        }
                        _repository.Delete<Chart>(chart.Id);
                    }
                    _repository.Delete<LiveLayout>(localSettings.Id);
                }

                if (localSettings.ReplayLayout != null)
                {
                    foreach (var chart in localSettings.ReplayLayout.Charts)
                    {
                        foreach (var chartSeries in chart.ChartSeries)
                        {
                            _repository.Delete<ChartSeries>(chartSeries.Id);
                        }
                        _repository.Delete<Chart>(chart.Id);
                    }
                    _repository.Delete<ReplayLayout>(localSettings.Id);
                }

                if (localSettings.ChartsUnits != null)
                    _repository.Delete<ChartsUnits>(localSettings.ChartsUnits.Id);

                if (localSettings.ProfileUnits != null)
                    _repository.Delete<ProfileUnits>(localSettings.ProfileUnits.Id);

                _repository.Delete<LocalSettings>(localSettings.Id);
            }

            DeleteAllCaptures(userId);
            // The row is deleted when it has no server id, or when connected and either online
            // deletion was not asked or it succeeded, or when the user is not player-only;
            // otherwise it stays, flagged ToDelete by DeletePlayerOnline.
            if (string.IsNullOrEmpty(user.CALDAVIKApiPlayerId) || (isConnected && (!deleteOnline || onlineError)) || !user.IsPlayerOnly)
                _repository.Delete<User>(userId);
        }

        private void DeleteAllCaptures(int userId)
        {
            // Captures are matched where the user is either the capturing user or the captured
            // player.
            foreach (var capture in _repository.Get<Capture>(cap => cap.UserId == userId || cap.PlayerId == userId))
            {
                // File removal is best effort: any exception is ignored so a locked or missing
                // file does not stop the rows from being deleted.
                if (File.Exists(capture.Thumbnail))
                {
                    try { File.Delete(capture.Thumbnail); }
                    catch { }
                }
                foreach (var video in capture.Videos)
                {
                    if (File.Exists(video.LocalPath))
                    {
                        try { File.Delete(video.LocalPath); }
                        catch { }
                    }
                }

                // Video and marker rows go before their capture, and the readouts row after the
                // capture that holds its id.
                foreach (var video in capture.Videos)
                {
                    _repository.Delete<Video>(video.Id);
                }

                foreach (var marker in capture.Markers)
                {
                    _repository.Delete<Marker>(marker.Id);
                }

                _repository.Delete<Capture>(capture.Id);

                if (capture.ReadoutsEntityId != null)
                    _repository.Delete<ReadoutsEntity>((int)capture.ReadoutsEntityId);
            }
        }

        /// <summary>
        /// Throws when no local row has this Id; otherwise the server id is passed with isConnected
        /// false, so the app's connection state decides.
        /// </summary>
        public bool DeletePlayerOnline(int playerId)
        {
            var onlinePlayer = GetPlayer(playerId);
            if (onlinePlayer != null)
                return DeletePlayerOnline(onlinePlayer.CALDAVIKApiPlayerId, false);
            else
                throw new Exception("Player does not exist");
        }
        public bool DeletePlayerOnline(string caldavikPlayerId, bool isConnected = false)
        {
            //delete the player from server, should be launched when deleting a local account linked to an online account
            var requestFailed = false;
            // The isConnected argument can only force an attempt, never block one.
            var connected = IoC.Get<AuthenticatableUser>().IsConnected || isConnected;

            if (connected)
            {
                var request = new DeletePlayerRequest(caldavikPlayerId);
                try
                {
                    request.Execute<object>(Method.POST);
                }
                catch (ConnectionFailedException)
                {
                    // Only a connection failure is caught; any other exception propagates before
                    // rows are flagged.
                    requestFailed = true;
                }
            }


            if (!connected || requestFailed)
            {
                // Offline or failed, every row with this server id is flagged ToDelete, and the
                // next SynchronizePlayers deletes it through DeleteProfile.
                _repository.Update<User>(new { ToDelete = true }, x => x.CALDAVIKApiPlayerId == caldavikPlayerId);
            }

            // True only when connected and the request raised no ConnectionFailedException.
            return !requestFailed && connected;
        }

        private void SynchronizePlayers(string xAuthToken, string xUserId, string login)
        {
            // GetPlayer(string) matches its argument against CALDAVIKApiPlayerId, so login is
            // looked up as a server player id here.
            var local = GetPlayer(login);
            var account = new AccountRequest(xUserId, xAuthToken).Execute<AccountResult>();

            SynchronizePlayers(local, account.Data);
        }

        //one way sync only
        //online is a two way sync for players deletion, deletion can only occur online
        private void AddOrUpdatePlayerServer(params User[] playerProfiles)
        {
            // Offline, nothing is sent and no error is raised, so callers need no connection
            // check.
            if (!IoC.Get<AuthenticatableUser>().IsConnected)
                return;
            foreach (var player in playerProfiles)
            {
                var res = ExtendedMapper.Map<User, PlayerAddOrUpdateRequest>(player).Execute<PlayerAddOrUpdateResult>(Method.POST);
                // A result without Success leaves the row without a server id, so
                // SynchronizePlayers finds it missing online by email and uploads it again.
                if (res.Success)
                    _repository.Update<User>(new
                    {
                        CALDAVIKApiPlayerId = res.Data.UserId, LastCloudUpload = DateTime.UtcNow
                    }, x => x.Id == player.Id);
            }
        }

        private void AddOrUpdatePlayerLocal(int ownerId, params PlayerProfile[] playerProfiles)
        {
            // One profile per Email is kept, so one login cannot be both created and updated in a
            // single call.
            playerProfiles = playerProfiles.DistinctBy(x => x.Email).ToArray();

            // ToList fixes the create set before any insert; left lazy, the Except below would
            // re-run PlayerExists after the inserts, find every email present, and send new
            // players to the update loop as well.
            var playersToCreate = playerProfiles.Where(player => !PlayerExists(player.Email, ownerId)).ToList();
            var playersToUpdate = playerProfiles.Except(playersToCreate);

            foreach (var player in playersToCreate)
            {
                var usr = ExtendedMapper.Map<PlayerProfile, User>(player);
                // OwnerId is set on both paths so AddPlayer's owner check passes and
                // UpdatePlayer's copy keeps the owner.
                usr.OwnerId = ownerId;
                AddPlayer(usr);
            }

            foreach (var player in playersToUpdate)
            {
                var usr = ExtendedMapper.Map<PlayerProfile, User>(player);
                usr.OwnerId = ownerId;
                UpdatePlayer(usr, ownerId);
            }
        }


        private void SynchronizePlayers(User localUser, AccountResult serverUser)
        {
            // Returns early on null server data.
            if (serverUser == null) return;

            //delete pending players
            var localPlayerToDelete = _repository.Get<User>(x => x.ToDelete);
            foreach (var user in localPlayerToDelete)
            {
                DeleteProfile(user.Id);
            }

            // A player is uploaded when edited more than 10 seconds after its last upload or when
            // no server player has its login as Email. Example: upload at 12:00:00 and edit at
            // 12:00:15 uploads; an edit at 12:00:05 does not. A null LastCloudUpload or LastEdit
            // makes the lifted > false, so such a player goes up only through the email test.
            var playersToUpload = localUser.Players.Where(localPlayer =>
                localPlayer.ToDelete == false &&
                (localPlayer.LastEdit > localPlayer.LastCloudUpload?.AddSeconds(10) ||
                serverUser.Players.All(onlinePlayer => onlinePlayer.Email != localPlayer.Login))).ToArray();

            AddOrUpdatePlayerServer(playersToUpload);

            // A server player is pulled when its local match is not flagged ToDelete and either
            // that match's LastCloudDownload is at or before UpdatedAt, or no local player shares
            // its email or server id; a null LastCloudDownload makes the lifted <= false.
            var playerToDownload = serverUser.Players.Where(online =>
                localUser.Players.FirstOrDefault(local => local.Login == online.Email)?.ToDelete != true &&
                (localUser.Players.Any(local => local.Login == online.Email) && 
                    (localUser.Players.FirstOrDefault(local => local.Login==online.Email)?.LastCloudDownload <= online.UpdatedAt)
                || !localUser.Players.Any(local => local.Login == online.Email || local.CALDAVIKApiPlayerId == online.Id)
                )).ToArray();

            // Uploads happen before downloads, so players just pushed get a server id before the
            // pull.
            AddOrUpdatePlayerLocal(localUser.Id, playerToDownload);
        }




        public User SynchronizeUserWithServer(string xAuthToken, string xUserId, string login, string password,
            DateTime validationDateEnd)
        {
            var localAccount = GetAccount(login);

            // Any response without Success throws before the local row is touched.
            var account = new AccountRequest(xUserId, xAuthToken).Execute<AccountResult>();

            if(!account.Success)
                throw new Exception("Unexpected error occurred");

            // With no local account, the server profile becomes a new local row; because a
            // password is set, Add hashes it, sets OnlineProfileId and calls ServerRegister.
            if (localAccount == null)
            {
                localAccount = ExtendedMapper.Map<AccountResult, User>(account.Data);
                localAccount.Login = login;
                localAccount.ValidationDateEnd = validationDateEnd.Trim();
                // AddAccount salts and hashes the plain password.
                localAccount.Password = password;
                    
                localAccount.CALDAVIKApiUserId = xUserId;
                localAccount.LastLoginDate = DateTime.UtcNow;
                localAccount.LastCloudDownload = DateTime.UtcNow;

                AddAccount(localAccount);
                AddOrUpdatePlayerLocal(localAccount.Id, account.Data.Players);
                
                if (localAccount.OwnerId == null)
                {
                    AssignPlayers(localAccount.Id);
                }

                return GetAccount(login);
            }

            //on connexion update user
            //if user already exists on both local and server and date of server profile is older than local profile, then update user online
            var accountDate = account.Data?.Account?.LastUpdate ?? DateTime.UtcNow;
            // Falls back from LastEdit to LastLoginDate to LastCloudDownload; if all are null, the
            // lifted > is false and only IsValidated can force a pull.
            var localAccountLastEditDate = localAccount.LastEdit ?? localAccount.LastLoginDate ?? localAccount.LastCloudDownload;
            if (accountDate > localAccountLastEditDate || !localAccount.IsValidated)
            {
                //sync players, add / update players
                SynchronizePlayers(localAccount, account.Data);

                // Mapping into the existing instance overwrites it with server fields, so
                // local-only values such as Login and the server user id are set again afterwards.
                localAccount = ExtendedMapper.Map(account.Data, localAccount);

                localAccount.Login = login;
                localAccount.CALDAVIKApiUserId = xUserId;
                localAccount.ValidationDateEnd = validationDateEnd.Trim();
                // The hash includes the validation end ticks, so it must be rebuilt from the plain
                // password whenever that date changes; this is why the plain password is needed
                // here.
                localAccount.Password = _hashPasswordSha512(
                    password, 
                    _decrypt(localAccount.Salt), 
                    localAccount.ValidationDateEnd?.Ticks.ToString());
                localAccount.LastLoginDate = DateTime.UtcNow;
                localAccount.LastCloudDownload = DateTime.UtcNow;

                UpdateAccount(localAccount);
                
                if (localAccount.OwnerId == null)
                {
                    AssignPlayers(localAccount.Id);
                }

                return GetAccount(login);
            }
            else
            {
                //local account profile is more recent than server's
                //update server with latest changes
                //also update timestamps and id when adding new updated profile
                var requestModel = ExtendedMapper.Map<User, UpdateAccountRequest>(localAccount);
                var res = requestModel.Execute<object>(Method.POST);

                localAccount.ValidationDateEnd = validationDateEnd.Trim();
                // The push branch rehashes the same way; the ticks come from the trimmed argument,
                // matching the value just stored.
                localAccount.Password = _hashPasswordSha512(
                    password, 
                    _decrypt(localAccount.Salt), 
                    validationDateEnd.Trim().Ticks.ToString());
                localAccount.LastLoginDate = DateTime.UtcNow;
                localAccount.LastCloudUpload = DateTime.UtcNow;

                //sync players, add / update players
                SynchronizePlayers(localAccount, account.Data);

                UpdateAccount(localAccount);
                if (localAccount.OwnerId == null)
                {
                    AssignPlayers(localAccount.Id);
                }


                return GetAccount(login);
            }
        }

        /// <summary>
        /// After a password check, ValidationDateEnd is cleared and the hash rebuilt without ticks;
        /// this keeps it matching _tryLocalLogin, which appends no ticks when the date is null.
        /// </summary>
        public void InvalidateUser(string login, string password)
        {
            var user =  GetAccount(login);
            user = user != null && login != null ? _tryLocalLogin(password, user) : null;

            if (user != null)
            {
                _repository.Update<User>(new
                    {
                        ValidationDateEnd = default(DateTime?), 
                        Password =  _hashPasswordSha512(password, _decrypt(user.Salt))
                    }, 
                    x => x.Id == user.Id);
            }
        }

        private User _tryLocalLogin(string password, User res)
        {
            // LastLoginDate is written to the repository only, not to the returned object; a
            // mismatch returns null.
            if (res.Password == _hashPasswordSha512(
                    password, 
                    _decrypt(res.Salt), 
                    res.ValidationDateEnd?.Ticks.ToString()))
            {
                //connexion is secure
                _repository.Update<User>(new
                    {
                        LastLoginDate = DateTime.UtcNow
                    }, 
                    x => x.Id == res.Id);
            }
            else
            {
                res = null;
            }

            return res;
        }

        public CALDAVIKApiResult<LoginResult> ServerLogin(string login, string password)
        {
            // The server gets an unsalted SHA-256 hex digest of the password, unrelated to the
            // local salted SHA-512 hash.
            password = _hashPasswordSha256(password);

            var res = new LoginRequest(login,password).Execute<LoginResult>(Method.POST);

            return res;
        }

        private string _encrypt(string input)
        {
            // The same configured key must be used as in _decrypt, or stored salts cannot be read
            // back.
            return EncryptionService.Encrypt(input, _key);
        }

        private string _decrypt(string input)
        {
            return EncryptionService.Decrypt(input, _key);
        }

        private string _hashPasswordSha256(string password)
        {
            // UTF-8 here, whereas the local hash uses UTF-16; both encodings are fixed by what is
            // already stored and sent.
            byte[] input = Encoding.UTF8.GetBytes(password);
            var caldaVikSha256 = new SHA256CryptoServiceProvider();
            return HexStringConverter.ByteArrayToString(caldaVikSha256.ComputeHash(input));
        }

        /// <summary>
        /// Hashes UTF-16 bytes of salt, then password, then each non-null extra value in order;
        /// nulls are skipped, so hash(p, s, null) equals hash(p, s). Changing the encoding or the
        /// order makes every stored hash unmatchable.
        /// </summary>
        private string _hashPasswordSha512(string password, string salt, params string[] additionalParams)
        {
            var passwordBytes = Encoding.Unicode.GetBytes(password);
            var saltBytes = Encoding.Unicode.GetBytes(salt);
            var caldaVikSha256 = new SHA512CryptoServiceProvider();

            var concatBytes = saltBytes.Concat(passwordBytes);
            foreach (var value in additionalParams.Where(x => x != null))
            {
                concatBytes = concatBytes.Concat(Encoding.Unicode.GetBytes(value));
            }

            // A 64-byte SHA-512 digest gives an 88-character Base64 string.
            return Convert.ToBase64String(caldaVikSha256.ComputeHash(concatBytes.ToArray()));
        }
    }
}
