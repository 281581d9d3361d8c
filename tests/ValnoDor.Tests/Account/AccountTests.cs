/*
 * Drives account registration, online, offline and demo logins, remembered credentials and client
 * management through UserLogic and AuthenticatableUser, against an in-process Service whose
 * Accounts records the tests edit directly to play the server's side. The static constructor sets
 * up the mappings and the plates' configuration file once per run. Each test instance then builds
 * a fresh AuthenticatableUser and routes Caliburn's IoC so that a request for RestClient gets the
 * current _client. Because that routing reads the field on every lookup, GoOffline can swap the
 * client partway through a test. Dispose stops the service after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Caliburn.Micro;
using CaldavikApi;
using Microsoft.Win32;
using Nelibur.ObjectMapper;
using RestSharp;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.DAL;
using ValnoDor.Models.CALDAVIKApi;
using ValnoDor.Models.Entities;
using Xunit;

namespace ValnoDor.Tests.Account
{
    /// <summary>
    /// The account jobs through UserLogic and AuthenticatableUser, against the account API stand-in
    /// (reached through the RestClient that the requests take from IoC) and the database on Effort.
    /// </summary>
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Service with its
        /// own Accounts records.
        /// </summary>
        readonly Service _service = new Service();
        readonly UserLogic _logic = new UserLogic(new Repository());
        readonly AuthenticatableUser _user;
        /// <summary>
        /// Not readonly: GoOffline and the tests replace it, and the IoC routing reads the field
        /// rather than a copy.
        /// </summary>
        RestClient _client;

        /// <summary>
        /// Runs once, before the first test, so the bindings and the configuration file are shared
        /// by all tests.
        /// </summary>
        static AccountTests()
        {
            // Under Mono RegisterBindings stops at the view-model pairs (WPF types), before this one of its own.
            try { MapperBindings.RegisterBindings(); } catch (TypeLoadException) { }
            // Maps the three members whose names differ between User and PlayerAddOrUpdateRequest:
            // Login to Email, Birthday to BirthDate, CALDAVIKApiPlayerId to UserId.
            TinyMapper.Bind<User, PlayerAddOrUpdateRequest>(cfg =>
            {
                cfg.Bind(source => source.Login, target => target.Email);
                cfg.Bind(source => source.Birthday, target => target.BirthDate);
                cfg.Bind(source => source.CALDAVIKApiPlayerId, target => target.UserId);
            });
            // The plates' configuration file, whose serial numbers the account carries.
            var plates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALDAVIKForcePlates");
            // CreateDirectory does nothing if the folder exists, so a second run keeps the folder
            // as it is.
            Directory.CreateDirectory(plates);
            // Copied only when absent, so a configuration already on the machine is not
            // overwritten.
            if (!File.Exists(Path.Combine(plates, "config.xml")))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "config.xml"), Path.Combine(plates, "config.xml"));
        }

        /// <summary>
        /// Both logic objects get a new Repository, but the database behind it is shared by all
        /// tests, which is why logins are made unique.
        /// </summary>
        public AccountTests()
        {
            var settings = new UserSettingsLogic(new Repository());
            _user = new AuthenticatableUser(_logic, settings);
            _client = new RestClient(_service.BaseUrl);
            // Everything the requests and mappers resolve from IoC apart from RestClient;
            // JsonSerializer is registered both as itself and as RestSharp's ISerializer.
            var parts = new Dictionary<Type, object>
            {
                [typeof(AuthenticatableUser)] = _user,
                [typeof(IUserSettingsLogic)] = settings,
                [typeof(RestSharp.Serializers.ISerializer)] = new JsonSerializer(),
                [typeof(JsonSerializer)] = new JsonSerializer(),
                [typeof(IMappable<User, SignUpRequest>)] = new User_SignUpModel(),
                [typeof(IMappable<User, UpdateAccountRequest>)] = new User_UpdateUserModel(),
                [typeof(IMappable<AccountResult, User>)] = new Account_User(),
                [typeof(IMappable<PlayerProfile, User>)] = new PlayerProfile_User(),
                [typeof(IMappable<User, PlayerAddOrUpdateRequest>)] = new User_PlayerProfileAddOrUpdateRequest()
            };
            // The key is ignored; RestClient is looked up on each call so a later change to
            // _client takes effect, and an unlisted type yields null.
            IoC.GetInstance = (type, key) => type == typeof(RestClient) ? _client : parts.TryGetValue(type, out var part) ? part : null;
        }

        /// <summary>
        /// Stops the Service so its listener is released before the next test makes its own.
        /// </summary>
        public void Dispose() => _service.Dispose();

        /// <summary>Points the requests at a port where nothing listens.</summary>
        void GoOffline()
        {
            // Port 0 asks the OS for a free port; once Stop releases it nothing listens there, so
            // connections to that URL are refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _client = new RestClient($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
        }

        /// <summary>
        /// Without a login it makes a unique one from 32 hex digits of a new GUID, so accounts from
        /// earlier runs in the shared database never clash.
        /// </summary>
        static User NewAccount(string login = null) => new User
        {
            Login = login ?? Guid.NewGuid().ToString("N") + "@test.example", Password = "secret", FirstName = "Ann", LastName = "Lee",
            Address = "1 Road", Phone = "+33 612345678", Birthday = new DateTime(1990, 1, 2)
        };

        /// <summary>The service's records after a month's subscription is sold.</summary>
        void Subscribe(string login)
        {
            // Edits the server's record directly; the local account only learns of it at the next
            // online login.
            _service.Accounts[login].IsValidated = true;
            _service.Accounts[login].EndDateSubscription = DateTime.UtcNow.AddMonths(1);
        }

        /// <summary>Registers an account as the register page does, and subscribes it.</summary>
        string Register(string login = null)
        {
            // AddAccount is the same call the register page makes; it must succeed before the
            // server record exists to be subscribed.
            var account = NewAccount(login);
            Assert.True(_logic.AddAccount(account));
            Subscribe(account.Login);
            return account.Login;
        }

        /// <summary>
        /// A new account is refused until the server shows a subscription, and the refusal text
        /// differs between the first login and later ones.
        /// </summary>
        [Fact]
        public void Register_LoginRefusedUntilSubscribed()
        {
            // Registered offline: the first server login signs it up.
            GoOffline();
            var account = NewAccount();
            // A missing phone number makes AddAccount refuse the account, so the same object can
            // be retried once the phone is set.
            account.Phone = null;
            Assert.False(_logic.AddAccount(account));
            account.Phone = "+33 612345678";
            Assert.True(_logic.AddAccount(account));
            var login = account.Login;
            // Back to the live Service: the next login is the first one that reaches the server.
            _client = new RestClient(_service.BaseUrl);
            Assert.Equal("Validation pending. Please try again later.", _user.Login(login, "secret").ErrorMessage);

            // The second attempt, now already signed up, gets the shorter message and still does
            // not log in.
            var status = _user.Login(login, "secret");
            Assert.Equal("Validation pending", status.ErrorMessage);
            Assert.False(_user.IsLoggedIn);

            Subscribe(login);
            // Once subscribed, the login succeeds online and copies the server's names and
            // validation onto Current.
            Assert.True(_user.Login(login, "secret").IsSuccess);
            Assert.True(_user.IsConnected);
            Assert.Equal("Ann", _user.Current.FirstName);
            Assert.True(_user.Current.IsValidated);
        }

        /// <summary>
        /// A wrong password online is reported as a changed password, and an answer with no body
        /// gets the generic error.
        /// </summary>
        [Fact]
        public void Login_WrongPasswordRefused()
        {
            var login = Register();

            var status = _user.Login(login, "wrong");

            Assert.False(status.IsSuccess);
            Assert.Equal("Your password has changed on the server. Please try again.", status.ErrorMessage);
            Assert.False(_user.IsLoggedIn);

            // A reply without a body is refused as any unknown answer is.
            GoOffline();
            // Listens on the URL GoOffline chose, so the request now reaches something that
            // replies with nothing usable.
            using (var empty = new HttpListener { Prefixes = { _client.BaseUrl.ToString() } })
            {
                empty.Start();
                // Handles exactly one request: it answers 502 and closes the response without
                // writing a body.
                empty.BeginGetContext(ar => { var reply = empty.EndGetContext(ar).Response; reply.StatusCode = 502; reply.Close(); }, null);
                Assert.Equal("Unknown error encountered. Please try again.", _user.Login(login, "secret").ErrorMessage);
            }
        }

        /// <summary>
        /// An account first seen online is stored locally, and offline logins then check the stored
        /// password.
        /// </summary>
        [Fact]
        public void Login_OfflineChecksTheLocalAccount()
        {
            // A machine that first meets the account online keeps it for offline logins.
            var login = NewAccount().Login;
            // ServerRegister puts the account on the server only; the local copy is made by the
            // first successful online login.
            Assert.True(_logic.ServerRegister(NewAccount(login)).Success);
            Subscribe(login);
            // Counts IsConnectedChanged: one for the online login and one for Logout, hence 2.
            var signals = 0;
            _user.IsConnectedChanged += (s, e) => signals++;
            Assert.True(_user.Login(login, "secret").IsSuccess);
            _user.Logout();
            Assert.Equal(2, signals);
            GoOffline();

            // Offline, the wrong password is refused and the right one accepted from the local
            // account, logged in but not connected.
            Assert.False(_user.Login(login, "wrong").IsSuccess);
            Assert.True(_user.Login(login, "secret").IsSuccess);
            Assert.True(_user.IsLoggedIn);
            Assert.False(_user.IsConnected);
        }

        /// <summary>
        /// A lapsed subscription refused online also invalidates the local account, so offline
        /// logins are then refused too.
        /// </summary>
        [Fact]
        public void Login_EndedSubscriptionEndsOfflineLogins()
        {
            // A client of another account under the same login, stored first: the refusal must
            // invalidate the account itself.
            var coach = _logic.GetAccount(Register());
            var login = Guid.NewGuid().ToString("N") + "@test.example";
            // The client row is stored under the coach before the account with the same login
            // exists, so two local users share this login.
            Assert.True(_logic.AddPlayer(new User { Login = login, FirstName = "Bo", LastName = "Ray", OwnerId = coach.Id }));
            Register(login: login);
            Assert.True(_user.Login(login, "secret").IsSuccess);
            _user.Logout();

            // Ended yesterday, so the next online login sees no subscription and refuses it.
            _service.Accounts[login].EndDateSubscription = DateTime.UtcNow.AddDays(-1);
            Assert.Equal("Validation pending", _user.Login(login, "secret").ErrorMessage);
            GoOffline();

            // Authenticate checks only the local password: a wrong one gives null.
            Assert.Null(_logic.Authenticate(login, "wrong"));
            Assert.Equal("Please connect to the Internet to validate your account.", _user.Login(login, "secret").ErrorMessage);
        }

        /// <summary>
        /// The demo login is let in offline even though the account is never validated.
        /// </summary>
        [Fact]
        public void Login_DemoAccountNeedsNoServer()
        {
            GoOffline();
            // Guarded because the database is shared and a second AddAccount for the same login
            // would be a duplicate.
            if (!_logic.AccountExists("demo@demo.example"))
                _logic.AddAccount(new User { Login = "demo@demo.example", Password = "demo", FirstName = "Demo", LastName = "Demo", Address = "1 Road", Phone = "123456789" });

            // Not validated: only the demo check lets it in.
            Assert.True(_user.Login("demo@demo.example", "demo").IsSuccess);
            Assert.Equal("demo@demo.example", _user.Current.Login);
        }

        /// <summary>
        /// Saved credentials are read back as given, and saving with remember unticked leaves
        /// nothing to read.
        /// </summary>
        [Fact]
        public void Credentials_RememberedInTheRegistry()
        {
            var credentials = new CredentialsLogic();

            credentials.TrySaveCredentials("ann@test.example", "secret", true, true);
            credentials.TryGetCredentials(out var login, out var password);
            Assert.Equal(new[] { "ann@test.example", "secret" }, new[] { login, password });
            // The value under name "1" is not the plain password, so the registry does not hold it
            // as typed.
            Assert.NotEqual("secret", Registry.CurrentUser.OpenSubKey(@"Software\MelbeLix\Dual Force Plates 3d").GetValue("1"));

            // Remember unticked.
            credentials.TrySaveCredentials(login, null, false, false);
            credentials.TryGetCredentials(out login, out password);
            // The coalesced value is null only when both login and password came back null.
            Assert.Null(login ?? password);
        }

        /// <summary>
        /// A client added, renamed and deleted locally is mirrored in the server's record, and the
        /// next login does not bring back the old one.
        /// </summary>
        [Fact]
        public void Clients_AddedEditedDeletedOnTheServer()
        {
            var login = Register();
            Assert.True(_user.Login(login, "secret").IsSuccess);
            var email = Guid.NewGuid().ToString("N") + "@client.example";

            // AddPlayer also creates the client on the server; the server's Players are keyed by
            // the id stored in CALDAVIKApiPlayerId.
            Assert.True(_logic.AddPlayer(new User { Login = email, FirstName = "Cy", LastName = "Dee", Height = 180, OwnerId = _user.Current.Id }));
            var client = _logic.GetPlayer(email, _user.Current.Id);
            // The search passes over a client without names.
            var search = new User { Players = new List<User> { new User { Login = "bo@client.example" }, client } };
            Assert.Equal(client.Id, search.FindPlayer("Cy Dee").Id);
            var online = _service.Accounts[login].Players[client.CALDAVIKApiPlayerId];
            Assert.Equal(email, (string)online["email"]);
            Assert.Equal(180, (double)online["height"]);
            // Only the local row changes here; it reaches the server at the next login.
            client.Login = "new." + email;
            _logic.UpdatePlayer(client, _user.Current.Id);
            Assert.Equal("new." + email, _logic.GetPlayer(client.Id).Login);
            // The next login uploads the new e-mail and does not download the old one as a new client.
            Assert.True(_user.Login(login, "secret").IsSuccess);
            Assert.Equal("new." + email, _logic.GetPlayer(client.CALDAVIKApiPlayerId).Login);

            // The own profile, edited as a client is, then sent.
            var me = _logic.GetAccount(login);
            me.FirstName = "Bea";
            // The own profile is updated as a client of its owner, then UpdateUserOnServer sends
            // it.
            _logic.UpdatePlayer(me, me.OwnerId.Value);
            _logic.UpdateUserOnServer(login);
            Assert.Equal("Bea", (string)_service.Accounts[login].Profile["firstName"]);

            // Deleting removes the client both from the server's Players and from the local
            // database.
            _logic.DeleteProfile(client.Id);
            Assert.False(_service.Accounts[login].Players.ContainsKey(client.CALDAVIKApiPlayerId));
            Assert.Null(_logic.GetPlayer(client.Id));
        }
    }
}
