// Stand-in for the CALDAVIK account web API (a sign-in and subscription service): serves on 127.0.0.1 the
// requests under 001_ValnoDor/src/Models/CALDAVIKApi from an in-memory store. It grants no subscription: an
// account it registers is not validated and its subscription ends when it signs up.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaldavikApi
{
    /// <summary>An account as the service keeps it.</summary>
    public class Account
    {
        public string Id { get; } = Guid.NewGuid().ToString("N");
        public string Email { get; set; }
        /// <summary>As the client sends it (hex SHA-256).</summary>
        public string Password { get; set; }
        public JObject Profile { get; set; }
        public string[] Serials { get; set; }
        public bool IsValidated { get; set; }
        public DateTime ValidationDate { get; set; }
        public DateTime EndDateSubscription { get; set; }
        public DateTime LastSynchronizationDate { get; set; }
        public HashSet<string> Tokens { get; } = new HashSet<string>();
        public Dictionary<string, JObject> Players { get; } = new Dictionary<string, JObject>();
    }

    public class Service : IDisposable
    {
        private static readonly string[] ProfileFields = { "firstName", "lastName", "phoneCode", "phone", "gender", "birthDate", "address", "hasPicture", "updatedAt" };
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Accounts by e-mail.</summary>
        public Dictionary<string, Account> Accounts { get; } = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

        public string BaseUrl { get; }

        public Service(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _listener.BeginGetContext(_onRequest, null);
        }

        private void _onRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = _listener.EndGetContext(ar); }
            catch (Exception) { return; }
            _listener.BeginGetContext(_onRequest, null);

            var reply = new JObject { ["status"] = "success", ["message"] = "" };
            try
            {
                var text = new StreamReader(context.Request.InputStream).ReadToEnd();
                var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                lock (Accounts)
                    reply["data"] = JToken.FromObject(_serve(context.Request, body) ?? new object());
            }
            catch (Exception e)
            {
                context.Response.StatusCode = (e as Refused)?.Code ?? 500;
                reply["status"] = "error";
                reply["message"] = e.Message;
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object _serve(HttpListenerRequest request, JObject body)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            Accounts.TryGetValue((string)body["email"] ?? "", out var account);

            if (request.HttpMethod == "POST" && path == "signin")
            {
                if (account == null) throw new Refused(404, "user not found");
                if (account.Password != (string)body["password"]) throw new Refused(401, "incorrect password");
                var token = Guid.NewGuid().ToString("N");
                account.Tokens.Add(token);
                return new
                {
                    userId = account.Id, authToken = token, lastDeviceSynchronized = Guid.Empty,
                    lasSynchronizationDate = account.LastSynchronizationDate,
                    endDateSubscription = account.EndDateSubscription, isValidated = account.IsValidated
                };
            }

            if (request.HttpMethod == "POST" && path == "signup")
            {
                if (account != null) throw new Refused(409, "user already exists");
                account = new Account
                {
                    Email = (string)body["email"], Password = (string)body["password"],
                    Serials = body["forcePlatesSerialsNumber"]?.ToObject<string[]>(), EndDateSubscription = DateTime.UtcNow
                };
                account.Profile = _pick(body, ProfileFields);
                Accounts[account.Email] = account;
                account.Tokens.Add(Guid.NewGuid().ToString("N"));
                return new { userId = account.Id, authToken = account.Tokens.First() };
            }

            // The rest needs the headers that signin or signup gave.
            account = Accounts.Values.FirstOrDefault(x => x.Id == request.Headers["X-User-Id"] && x.Tokens.Contains(request.Headers["X-Auth-Token"] ?? ""))
                      ?? throw new Refused(401, "unauthorized");

            if (request.HttpMethod == "GET" && path == "account/" + account.Id)
            {
                account.LastSynchronizationDate = DateTime.UtcNow;
                return new
                {
                    isValidated = account.IsValidated, account = account.Profile,
                    devices = new { threeDualForcePlatesSerialsNumber = new[] { account.Serials ?? new string[0] } },
                    threeDualForcePlates = new { isValidated = account.IsValidated, validationDate = account.ValidationDate },
                    users = account.Players.Values, accountId = account.Id, email = account.Email
                };
            }

            if (request.HttpMethod == "POST" && path == "account" && (string)body["id"] == account.Id)
            {
                account.Profile.Merge(_pick(body, ProfileFields));
                account.Serials = body["forcePlatesSerialsNumber"]?.ToObject<string[]>() ?? account.Serials;
                return null;
            }

            if (request.HttpMethod == "POST" && path == "user" && (string)body["accountId"] == account.Id)
            {
                var id = (string)body["userId"] ?? Guid.NewGuid().ToString("N");
                var player = _pick(body, "email", "firstName", "lastName", "phoneCode", "phone", "gender", "birthDate", "address",
                    "impulseLeg", "handed", "shoeSize", "golfLaterality", "hasPicture");
                // Height and weight arrive as text and are kept as numbers.
                foreach (var key in new[] { "height", "weight" })
                    player[key] = double.TryParse((string)body[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
                player["id"] = id;
                player["createdAt"] = account.Players.TryGetValue(id, out var old) ? old["createdAt"] : DateTime.UtcNow;
                player["updatedAt"] = DateTime.UtcNow;
                account.Players[id] = player;
                return new { userId = id };
            }

            if (request.HttpMethod == "POST" && path == "delete-user" && (string)body["accountId"] == account.Id)
            {
                if (!account.Players.Remove((string)body["userId"] ?? "")) throw new Refused(404, "user not found");
                return null;
            }

            throw new Refused(404, "not found");
        }

        private static JObject _pick(JObject body, params string[] names)
        {
            return new JObject(names.Where(x => body[x] != null).Select(x => new JProperty(x, body[x])));
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private class Refused : Exception
        {
            public int Code { get; }

            public Refused(int code, string message) : base(message)
            {
                Code = code;
            }
        }
    }
}
