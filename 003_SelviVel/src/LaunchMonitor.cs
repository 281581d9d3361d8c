/*
 * Finds a networked measuring device by an SSDP multicast search and reads its XML description to
 * learn the REST, camera and WebSocket addresses. It checks the API major version and logs in to
 * get a session id. Logging in raises LoggedInChanged, whose handler, set in the constructor,
 * opens a WebSocket that turns pushed messages into events and builds the pixel/3D position
 * converter. The setters send partial setup objects through one POST helper, and they, the
 * snapshot and the conversions all require a login first. Status and session status are polled in
 * the background once connected, other device info is fetched on first read and cached, and Logout
 * stops the pollers, clears state and closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelviVel.Dictionaries;
using SelviVel.Exceptions;
using SelviVel.InternalLogic;
using SelviVel.InternalLogic.Helpers;
using SelviVel.InternalLogic.WebSocket;
using SelviVel.Models;
using SelviVel.Models.Measurement;
using SelviVel.Models.REST;
using SelviVel.Models.WebSocket;
using WebSocketSharp;

namespace SelviVel
{
    /// <summary>
    /// Holds one device connection and at most one session; its fields are shared between caller
    /// threads, thread-pool tasks and WebSocket callbacks.
    /// </summary>
    public class LaunchMonitor
    {
        /// <summary>
        /// Passed to every REST and camera request built in this class.
        /// </summary>
        private readonly RestSharp.Serializers.ISerializer _serializer = new InternalLogic.JsonSerializer();
        private PositionConverter _converter;
        /// <summary>
        /// Written from thread-pool tasks and WebSocket callbacks and read from callers, hence
        /// volatile.
        /// </summary>
        private volatile bool _isLoggedIn;
        private volatile bool _connected;
        /// <summary>
        /// Pollers created by _initStatus after a successful connect and stopped and set to null by
        /// Logout; Status and SessionStatus read null while these are null.
        /// </summary>
        private Refreshable<Status> _status;
        private Refreshable<SessionStatus> _sessionStatus;
        /// <summary>
        /// Cached replies filled lazily by the properties below; Logout clears _setupStatus and
        /// _systemInfo, while _apiVersion, _licenseStatus and _firmwareStatus are kept across
        /// sessions.
        /// </summary>
        private SystemInfo _systemInfo;
        private SetupStatus _setupStatus;
        private string _apiVersion;
        private LicenseStatus _licenseStatus;
        private FirmwareStatus _firmwareStatus;
        /// <summary>
        /// Reset at each login attempt and set just before the logout request, so the close and
        /// session-closed handlers can tell a requested logout from lost control.
        /// </summary>
        private bool _logoutRequested;
        /// <summary>
        /// Last socket opened; Logout takes it to close it.
        /// </summary>
        private WebSocket _webSocket;
        private CameraSetup _cameraSetup;
        private CameraStatus _cameraStatus;

        /// <summary>
        /// The first eight hex characters of a fresh GUID, fixed per instance; sent with the login
        /// and compared with SessionClosed.ClientId to spot the end of this client's own session.
        /// </summary>
        public readonly string ClientId = Guid.NewGuid().ToString().Substring(0, 8);

        #region Setters
        public async Task<bool> SetMode(MeasurementMode mode)
        {
            // The enum becomes its JSON string form; only the properties named in the anonymous
            // object go into the request body.
            JsonHelpers.TryGetEnumValue(mode, out string value);
            var toUpdate = new { MeasurementMode = value };
            return await _changeSetup(toUpdate);
        }

        public async Task<bool> SetClub(ClubType clubType)
        {
            JsonHelpers.TryGetEnumValue(clubType, out string value);
            // Nested to match the setup's Conditions section, so the club type is the only
            // condition sent.
            var toUpdate = new { Conditions = new { ClubType = value } };
            return await _changeSetup(toUpdate);
        }

        public async Task<bool> SetBall(BallType ballType)
        {
            JsonHelpers.TryGetEnumValue(ballType, out string value);
            var toUpdate = new { Conditions = new { BallType = value } };
            return await _changeSetup(toUpdate);
        }

        public async Task<bool> SetPlayerName(string playerName)
        {
            // Whitespace-only names are rejected here, before the login check in _changeSetup.
            if (string.IsNullOrWhiteSpace(playerName))
                throw new ArgumentException("Cannot set empty player name", nameof(playerName));

            var toUpdate = new { Conditions = new { PlayerName = playerName } };
            return await _changeSetup(toUpdate);
        }

        public async Task<bool> SetStartPosition(Vector3d position)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));

            var toUpdate = new { StartPosition = position };
            return await _changeSetup(toUpdate);
        }

        /// <summary>
        /// Builds the vector and defers to the overload above, so the null check there always
        /// passes.
        /// </summary>
        public async Task<bool> SetStartPosition(double x, double y, double z) =>
            await SetStartPosition(new Vector3d { X = x, Y = y, Z = z });


        public async Task<bool> SetTargetPosition(Vector3d position)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));

            var toUpdate = new { TargetPosition = position };
	        return await _changeSetup(toUpdate);
        }

        public async Task<bool> SetTargetPosition(double x, double y, double z) =>
            await SetTargetPosition(new Vector3d {X = x, Y = y, Z = z});


        /// <summary>
        /// Each null argument is left out of the request instead of being sent as null.
        /// </summary>
        public async Task<bool> SetWeatherConditions(
            double? altitude,
            double? humidity,
            double? latitude,
            double? longitude,
            double? pressure,
            double? temperature,
            Vector3d windVelocity)
        {

            // Members are added only for the values supplied; for example passing only temperature
            // 21.5 gives Weather with a single Temperature member.
            dynamic toUpdate = new ExpandoObject();

            if (altitude.HasValue)
                toUpdate.Altitude = altitude;
            if (humidity.HasValue)
                toUpdate.Humidity = humidity;
            if (latitude.HasValue)
                toUpdate.Latitude = latitude;
            if (longitude.HasValue)
                toUpdate.Longitude = longitude;
            if (pressure.HasValue)
                toUpdate.Pressure = pressure;
            if (temperature.HasValue)
                toUpdate.Temperature = temperature;
            if (windVelocity != null)
                toUpdate.WindVelocity = windVelocity;

            var request = new {
                Conditions = new {
                    Weather = toUpdate
                }
            };

            return await _changeSetup(request);
        }

        /// <summary>
        /// Measuring is switched through the same setup POST as the other setters.
        /// </summary>
        public async Task<bool> EnableMeasuring()
        {
            var toUpdate = new {IsMeasuring = true};
            return await _changeSetup(toUpdate);
        }

        public async Task<bool> DisableMeasuring()
        {
            var toUpdate = new {IsMeasuring = false};
            return await _changeSetup(toUpdate);
        }
        #endregion

        #region Extended methods
        /// <summary>
        /// Switches the camera to profile "2" with target selection, fetches a snapshot
        /// synchronously, stores it, hands its metadata to the converter and raises
        /// SnapshotReceived; the result of EnableTargetSelection is not checked.
        /// </summary>
        public async Task GetSnapshot()
        {
            AssertLoggedIn();
            await EnableTargetSelection("2");
            var request = new CameraSnapshotRequest(SessionId, CameraApiBaseUrl, _serializer);
            var snapshot = request.Execute();
            LastSnapshotAcquired = snapshot;
            // The conversion methods below rely on the converter, and this is where it receives
            // snapshot metadata.
            _converter.Metadata = LastSnapshotAcquired?.Metadata;
            SnapshotReceived?.Invoke(this, LastSnapshotAcquired);
        }
        /// <summary>
        /// Runs the conversion on the thread pool and copies its out values into a new vector once
        /// it finishes.
        /// </summary>
        public async Task<Vector3d> ConvertPixelPositionTo3dRcs(double x, double y, double distance)
        {
            AssertLoggedIn();
            var res = new Vector3d();
            double resX = 0;
            double resY = 0;
            double resZ = 0;
            // Out parameters cannot be captured by a lambda, so the results pass through these
            // captured locals.
            await Task.Run(() =>
            {
                _converter.Convert2dWithDistanceTo3d(x, y, distance, out resX, out resY, out resZ);
            });
            res.X = resX;
            res.Y = resY;
            res.Z = resZ;
            return res;
        }

        /// <summary>
        /// Inverse of the conversion above: a 3D point becomes a pixel position, obtained the same
        /// way through captured locals.
        /// </summary>
        public async Task<Vector2d> Convert3dRcsToPixelPosition(double x, double y, double z)
        {
            AssertLoggedIn();
            var res = new Vector2d();
            double resX = 0;
            double resY = 0;
            await Task.Run(() =>
            {
                _converter.Convert3dToPixelPosition(x, y, z, out resX, out resY);
            });
            res.X = resX;
            res.Y = resY;
            return res;
        }
        #endregion

        #region Setup
        /// <summary>
        /// Posts a camera setup that makes the profile visible, enables target selection at zoom
        /// level 80 and turns the magic target off; true means only that a response came back.
        /// </summary>
        private async Task<bool> EnableTargetSelection(string profileId = "1")
        {
            var toUpdate = new
            {
                Profile = new { Id = profileId, Visible = true },
                TargetSelection = new
                {
                    IsTargetSelectionEnabled = true,
                    TargetSelectionZoomLevel = 80
                },
                MagicTarget = new { IsMagicTargetEnabled = false }
            };

            var request = new CameraSetupRequest(SessionId, CameraApiBaseUrl, _serializer);

            var result = await Task.Run(() => request.ExecuteWithBody<Camera>(toUpdate));

            return result.HasResponse;
        }

        /// <summary>
        /// Shared path for every setter: login check, then a POST carrying only the given
        /// properties; a null result or Success other than true gives false.
        /// </summary>
        private async Task<bool> _changeSetup(object toUpdate)
        {
            AssertLoggedIn();
            var request = new SetupRequestPost(SessionId, ApiBaseUrl, _serializer) { PropertiesToUpdate = toUpdate };
            var result = await Task.Run(() => request.Execute());
            return result?.Success == true;
        }
        #endregion

        /// <exception cref="InvalidOperationException" />
        protected void AssertLoggedIn()
        {
            if (!IsLoggedIn)
                throw new InvalidOperationException("You need to be logged in to do this");
        }


        #region Login/Logout
        /// <summary>
        /// Discovers the device if no Location is known, loads its description, which also checks
        /// the API version, sets IsConnected and starts the pollers.
        /// </summary>
        private async Task<bool> Connect(bool ignoreApiVersion = false)
        {
            bool connected = true;

            try
            {
                if (!IsDeviceDiscovered) await DiscoverAsync();
                // The initial true is always overwritten here or the method leaves through a
                // catch.
                connected = _loadInfo();

                IsConnected = connected;

                if (connected) _initStatus();
                return connected;
            }
            catch (NotSupportedException)
            {
                // DeviceInfo is already set when the version check throws, so the URLs work and
                // connecting goes ahead.
                if (ignoreApiVersion)
                {
                    IsConnected = true;
                    _initStatus();
                    return true;
                }

                throw;
            }
            catch
            {
                // Any other failure, such as no reply to discovery or an HTTP error, gives false
                // and leaves IsConnected unchanged.
                return false;
            }
        }
        /// <exception cref="InvalidOperationException">If already logged in.</exception>
        /// <exception cref="ConnectionFailedException">Could not connect to device.</exception>
        /// <exception cref="LoginFailedException">Login failed. Possibly other client is already connected (check InnerException for more details).</exception>
        /// <exception cref="ArgumentException"><paramref name="operatorName"/> was null or empty.</exception>
        public async Task Login(string operatorName, bool force = false, bool ignoreApiVersion = false)
        {
            // Checks arguments and login state, connects, then tries a normal login and, only when
            // force is set, a second login that takes over an existing session.
            if (string.IsNullOrWhiteSpace(operatorName))
                throw new ArgumentException("You must provide operator name", nameof(operatorName));
            if (IsLoggedIn)
                throw new InvalidOperationException("You are already logged in");

            var connectTask = Connect(ignoreApiVersion);

            if (!await connectTask)
                throw new ConnectionFailedException();

            var notSupportedException = connectTask.Exception?.InnerExceptions?.FirstOrDefault(exc => exc is NotSupportedException);

            if (connectTask.IsFaulted && !ignoreApiVersion && notSupportedException != null)
            {
                throw notSupportedException;
            }

            // The first attempt never forces, so another client's session is only taken over when
            // the caller asked for it.
            var login = new LoginRequest(ApiBaseUrl, _serializer)
            {
                Operator = operatorName,
                Software = SoftwareName,
                ClientId = ClientId,
                Force = false
            };

            if (await _tryLogin(login))
                return;

            // The flag passed to LoginFailedException says whether the forced attempt had also
            // been made.
            if (force)
            {
                login.Force = true;
                if (await _tryLogin(login))
                    return;
                throw new LoginFailedException(true);
            }

            throw new LoginFailedException(false);
        }
        /// <summary>
        /// Runs the login on the thread pool and parses the reply text, which is the string
        /// response or else the raw one.
        /// </summary>
        private Task<bool> _tryLogin(LoginRequest login)
        {
            // No need for async
            return Task.Run(() =>
            {
                _logoutRequested = false;
                var response = login.Execute<object>();
                var loginResponse = new LoginResponseHandler(response.Response as string ?? response.OriginalResponse);


                if (loginResponse.Success)
                {
                    // SessionId is set before IsLoggedIn because the LoggedInChanged handler uses
                    // it for the WebSocket cookie and the converter.
                    SessionId = loginResponse.ParsedSessionId.ToString();
                    IsLoggedIn = true;
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Does nothing when not logged in, so a second call from the socket handlers ends there.
        /// </summary>
        public async Task Logout()
        {
            if (IsLoggedIn)
            {
                // The request and socket are captured first because SessionId and the fields are
                // cleared before they are used.
                var logout = new LogoutRequest(SessionId, ApiBaseUrl, _serializer);
                var webSocket = _webSocket;
                SessionId = null;
                // Raises LoggedInChanged(false); the constructor's handler acts only on true.
                IsLoggedIn = false;
                _status.Stop();
                _status = null;
                _sessionStatus.Stop();
                _sessionStatus = null;
                _setupStatus = null;
                _systemInfo = null;
                await Task.Run(() => {
                    // Set before the request and the close so the handlers these trigger do not
                    // report ControlLost.
                    _logoutRequested = true;
                    logout.Execute<object>();
                    webSocket.Close();
                });
            }
        }
        #endregion

        /// <summary>Where the SSDP search is sent: the multicast group by default.</summary>
        public static IPEndPoint DiscoveryEndPoint { get; set; } = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        /// <summary>Host whose addresses the search is sent from: this computer by default.</summary>
        public static string LocalHostName { get; set; } = Environment.GetEnvironmentVariable("COMPUTERNAME");

        /// <summary>
        /// For each IPv4 address of LocalHostName, binds a UDP socket to that address on port
        /// 60000, sends an M-SEARCH and waits up to 3 seconds for a reply; each reply that is not
        /// blank sets Location, so a later address can overwrite an earlier result, and no reply
        /// leaves Location as it was.
        /// </summary>
        public async Task DiscoverAsync()
        {
            var hostIp = Dns.GetHostAddresses(LocalHostName)
                .Where(ia => ia.AddressFamily == AddressFamily.InterNetwork);

            foreach (var ip in hostIp)
            {
                var ep = DiscoveryEndPoint;

                var ip_ep = new IPEndPoint(ip, 60000);
                var UdpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                UdpSocket.Bind(ip_ep);

                // MX:3 asks devices to answer within 3 seconds, the same span as the wait below.
                var searchRequest =
                "M-SEARCH * HTTP/1.1\r\n" +
                "HOST:239.255.255.250:1900\r\n" +
                "MAN:\"ssdp:discover\"\r\n" +
                "ST:urn:schemas-upnp-org:device:SyvaTro:1\r\n" +
                "MX:3\r\n\r\n";

                UdpSocket.SendTo(Encoding.UTF8.GetBytes(searchRequest), SocketFlags.None, ep);

                var ReceiveBuffer = new byte[64000];
                int ReceivedBytes = 0;
                var cancellationTokenSource = new CancellationTokenSource();
                cancellationTokenSource.CancelAfter(3000);

                await Task.Run(() =>
                {
                    // Polls Available every 5 ms instead of blocking on Receive, so the loop can
                    // stop at the deadline.
                    while (!cancellationTokenSource.IsCancellationRequested)
                    {
                        if (UdpSocket.Available > 0)
                        {
                            ReceivedBytes = UdpSocket.Receive(ReceiveBuffer, SocketFlags.None);

                            if (ReceivedBytes > 0)
                            {
                                var receivedText = Encoding.UTF8.GetString(ReceiveBuffer, 0, ReceivedBytes);

                                if (!string.IsNullOrWhiteSpace(receivedText))
                                {
                                    Location = SSDPSearchResponseHelper.TryGetLocation(receivedText);
                                    DeviceDiscovered?.Invoke(this, new EventArgs());
                                    // Only the first non-blank reply per address is used.
                                    break;
                                }
                            }

                        }

                        Thread.Sleep(5);
                    }
                }, cancellationTokenSource.Token);

                UdpSocket.Close();
            }
        }

        /// <summary>
        /// Needs a discovered Location; fetches and deserializes the XML description, whose URLs
        /// feed ApiBaseUrl, CameraApiBaseUrl and the WebSocket.
        /// </summary>
        private bool _loadInfo()
        {
            if (string.IsNullOrWhiteSpace(Location)) return false;
            var info = _get(Location);
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(DeviceInfo));
            using (TextReader reader = new StringReader(info))
            {
                DeviceInfo = serializer.Deserialize(reader) as DeviceInfo;
            }
            if (DeviceInfo != null)
            {
                // May throw NotSupportedException after DeviceInfo is already set, which Connect
                // relies on.
                _checkApiVersion();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plain HTTP GET accepting gzip or deflate; the whole body is returned as a string, and
        /// HTTP errors propagate to Connect.
        /// </summary>
        private string _get(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
                throw new ArgumentException("message", nameof(location));
            var request = (HttpWebRequest)WebRequest.Create(location);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        public event EventHandler<bool> ConnectedChanged;
        public event EventHandler<bool> LoggedInChanged;
        public event EventHandler<SetupStatus> SetupChanged;
        public event EventHandler<CameraSetup> CameraSetupChanged;
        public event EventHandler<CameraStatus> CameraStatusChanged;
        public event EventHandler<Status> StatusChanged;
        public event EventHandler<bool> WebSocketClosed;
        public event EventHandler<CameraSnapshotTagged> SnapshotReceived;
        public event EventHandler<FullMeasurement> MeasurementReceived;
        public event EventHandler<Battery> BatteryLevelNotification;
        public event EventHandler<LaunchData> LaunchDataReceived;
        public event EventHandler<FlightData> FlightDataReceived;
        public event EventHandler<LiveTrajectory> TrajectoryUpdated;
        public event EventHandler<TrackerStateEvent> TrackerStateChanged;
        /// <summary>
        /// Occurs when the current client lost control of the device.
        /// Most probably when another client logged in with "force" option present.
        /// </summary>
        public event EventHandler ControlLost;
        public event EventHandler DeviceDiscovered;
        public event EventHandler TrackerNoiseReported;

        /// <summary>
        /// Keeps the cached setup in step with pushed setups, and on login opens the WebSocket and
        /// builds the converter for the new session.
        /// </summary>
        public LaunchMonitor()
        {
            SetupChanged += (s, setup) => _setupStatus = setup;
            LoggedInChanged += (_, isLoggedIn) => {
                if (isLoggedIn)
                {
                    // MUST NOT use await here
                    OpenWebSocket();
                    _converter = new PositionConverter(SessionId, CameraApiBaseUrl, _serializer);
                }
            };
        }

        /// <summary>
        /// The setter raises ConnectedChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsConnected
        {
            get => _connected;
            protected set
            {
                _connected = value;
                ConnectedChanged?.Invoke(this, value);
            }
        }

        public bool IsDeviceDiscovered => !string.IsNullOrWhiteSpace(Location);

        /// <summary>
        /// As with IsConnected, every assignment raises LoggedInChanged.
        /// </summary>
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            protected set
            {
                _isLoggedIn = value;
                LoggedInChanged?.Invoke(this, value);
            }
        }

        public string Location { get; protected set; }
        
        /// <summary>
        /// Both URLs are null until _loadInfo has set DeviceInfo.
        /// </summary>
        public string ApiBaseUrl => DeviceInfo?.Device.ApiUrl;
        
        public string CameraApiBaseUrl => DeviceInfo?.Device.CameraApiUrl;
        
        public virtual DeviceInfo DeviceInfo { get; protected set; }

        public CameraSnapshotTagged LastSnapshotAcquired { get; protected set; }

        public string SessionId { get; set; }

        public string SoftwareName => "MelbeLix Dual Force Plates 3D";

        /// <summary>
        /// Connects with the session cookie, sends a Subscribe message, then waits until the close
        /// handler cancels the token; leaving the using block disposes the socket and the returned
        /// task ends cancelled.
        /// </summary>
        protected async Task OpenWebSocket()
        {
            // Kept in the field so Logout can close it.
            using (var ws = _webSocket = new WebSocket(DeviceInfo?.Device.WebSocket))
            {
                var cts = new CancellationTokenSource();
                var wait = new TimeSpan(0, 0, 0, 2);
                ws.WaitTime = wait;

                ws.OnMessage += (sender, e) =>
                {
                    // Each text message is parsed and dispatched on the runtime type of the
                    // result.
                    var des = new Deserializer(e.Data);
                    var message = des.DeserializedMessage;

                    switch (message)
                    {
                        case SetupStatus setup:
                            SetupChanged?.Invoke(this, setup);
                            break;
                        // Only the closing of this client's own session that Logout did not
                        // request counts as lost control.
                        case SessionClosed sc when sc.ClientId == ClientId && !_logoutRequested:
                            ControlLost?.Invoke(this, new EventArgs());
                            // Not awaited, since the message callback is synchronous.
                            Logout();
                            break;
                        // These events carry no status, so they trigger a status re-fetch followed
                        // by StatusChanged; _status is null after logout.
                        case SystemStateEvent sse:
                            if (_status != null)
                            {
                                _status.Refresh();
                                StatusChanged?.Invoke(this, Status);
                            }
                            break;
                        case TrackerStateEvent tse:
                            TrackerStateChanged?.Invoke(this, tse);
                            if (_status != null)
                            {
                                _status.Refresh();
                                StatusChanged?.Invoke(this, Status);
                            }
                            break;
                        case CameraInfo info:
                            // The CameraSetup setter raises CameraSetupChanged.
                            CameraSetup = info.InfoData;
                            break;
                        case CameraState state:
                            CameraStatus = state;
                            break;
                        case FullMeasurement full:
                            MeasurementReceived?.Invoke(this, full);
                            break;
                        case FlightData flight:
                            FlightDataReceived?.Invoke(this, flight);
                            break;
                        case LiveTrajectory lt:
                            TrajectoryUpdated?.Invoke(this, lt);
                            break;
                        case LaunchData launch:
                            LaunchDataReceived?.Invoke(this, launch);
                            break;
                        case TrackerNoise n:
                            TrackerNoiseReported?.Invoke(this, new EventArgs());
                            break;
                    }

                    if (IsLoggedIn)
                    {
                        // While logged in, the deserializer is given the socket's Send so it can
                        // answer the message.
                        des.Send = ws.Send;
                        des.Respond();
                    }

                };

                // Checks liveness every 2 seconds and closes the socket once that fails, which
                // runs the close handler.
                ws.OnOpen += async (_, __) =>
                {
                    while (ws.IsAlive)
                    {
                        await Task.Delay(2000);
                    }

                    ws.Close();
                };

                // Marks the client disconnected, releases the wait in OpenWebSocket, reports
                // whether the close followed a requested logout, raises ControlLost otherwise,
                // then logs out.
                ws.OnClose += (sender, e) =>
                {
                    IsConnected = false;
                    cts.Cancel();
                    WebSocketClosed?.Invoke(this, _logoutRequested);
                    if(!_logoutRequested)
                        ControlLost?.Invoke(this, new EventArgs());
                    Logout();
                };

                // Errors are only logged; closing is left to the liveness check and the close
                // handler.
                ws.OnError += (sender, e) =>
                {
                    Logger.Log(e?.Message, EventLogEntryType.Error);
                    Logger.Log(e?.Exception, EventLogEntryType.Error);
                    Logger.Log(e?.Exception?.StackTrace, EventLogEntryType.Error);
                    Logger.Log(e?.Exception?.InnerException, EventLogEntryType.Error);
                };

                // Set before Connect so the session id is part of the handshake.
                ws.SetCookie(new WebSocketSharp.Net.Cookie("Session-Id", SessionId));

                ws.Connect();
                ws.Send(RestSharp.SimpleJson.SerializeObject(new Subscribe()));

                // Keeps the method and its using block alive until the close handler cancels the
                // token.
                await Task.Delay(-1, cts.Token);
            }
        }

        /// <summary>
        /// The public setter raises CameraStatusChanged on every assignment.
        /// </summary>
        public virtual CameraStatus CameraStatus
        {
            get => _cameraStatus;
            set
            {
                _cameraStatus = value;
                CameraStatusChanged?.Invoke(this, _cameraStatus);
            }
        }

        public virtual CameraSetup CameraSetup
        {
            get => _cameraSetup;
            private set
            {
                _cameraSetup = value;
                CameraSetupChanged?.Invoke(this, _cameraSetup);
            }
        }

        public virtual SessionStatus SessionStatus => _sessionStatus?.Item;

        /// <summary>
        /// Fetched synchronously on first read and cached; a null response is requested again on
        /// the next read, and LicenseStatus, ApiVersion, SetupStatus and SystemInfo below work the
        /// same way.
        /// </summary>
        public virtual FirmwareStatus FirmwareStatus =>
            _firmwareStatus ?? (_firmwareStatus = new FirmwareStatusRequest(ApiBaseUrl, _serializer).Execute<FirmwareStatus>().Response);

        public virtual LicenseStatus LicenseStatus =>
            _licenseStatus ?? (_licenseStatus = new LicenseStatusRequest(ApiBaseUrl, _serializer).Execute<LicenseStatus>().Response);

        /// <summary>
        /// Read by _checkApiVersion during connect.
        /// </summary>
        public virtual string ApiVersion =>
            _apiVersion ?? (_apiVersion = new RootRequest(ApiBaseUrl, _serializer).Execute<Root>().Response?.ApiVersion);

        /// <summary>
        /// Also replaced by setups pushed over the WebSocket and cleared by Logout.
        /// </summary>
        public virtual SetupStatus SetupStatus =>
            _setupStatus ?? (_setupStatus = new SetupStatusRequest(ApiBaseUrl, _serializer).Execute<SetupStatus>().Response);

        public virtual SystemInfo SystemInfo =>
            _systemInfo ?? (_systemInfo = new SystemInfoRequest(ApiBaseUrl, _serializer).Execute<SystemInfo>().Response);

        public virtual Status Status => _status?.Item;

        /// <summary>
        /// Stops any earlier pollers so a reconnect leaves no second pair running, then starts
        /// status polling with battery thresholds and session-status polling, both refreshing only
        /// while connected.
        /// </summary>
        private void _initStatus()
        {
            // Battery warning thresholds in percent; i is the index of the next threshold to warn
            // at.
            var lvls = new[] { 20, 15, 10, 5, 3 };
            var i = 0;
            _status?.Stop();
            _sessionStatus?.Stop();
            // The predicate takes i by value, so the handlers below rebuild it whenever i changes.
            _status = new Refreshable<Status>
            {
                RefreshFrequency = 20,
                CanRefresh = () => IsConnected,
                RefreshCore = () => new StatusRequest(ApiBaseUrl, _serializer).Execute<Status>().Response,
                NotifyIf = IsBatteryLowOrCharged(lvls, i)
            };
            // While charging, i goes back to 0 so warnings start again from 20 percent, and the
            // Charged check is restored.
            _status.Refreshed += (volatileStatus, status) =>
            {
                if (status?.Battery?.IsCharging == true)
                {
                    if (i > 0) i = 0;
                    (volatileStatus as Refreshable<Status>).NotifyIf = IsBatteryLowOrCharged(lvls, i);
                }
            };
            // Moves i past every threshold the capacity is at or below: at 12 percent with i at 0,
            // 12 ≤ 20 and 12 ≤ 15 give i = 2, 12 ≤ 10 fails, so the next warning comes at 10
            // percent; the Charged check is dropped until charging resets it.
            _status.Notification += (volatileStatus, status) =>
            {
                while (i < 5 && status?.Battery?.RemainingCapacityPercent <= lvls[i]) i++;
                (volatileStatus as Refreshable<Status>).NotifyIf = IsBatteryLow(lvls, i);
                BatteryLevelNotification?.Invoke(volatileStatus, status?.Battery);
            };
            _status.Run();
            _sessionStatus = new Refreshable<SessionStatus>
            {
                RefreshFrequency = 30,
                CanRefresh = () => IsConnected,
                RefreshCore = () => new SessionStatusRequest(ApiBaseUrl, _serializer).Execute<SessionStatus>().Response
            };
            _sessionStatus.Run();
        }

        /// <summary>
        /// True only while connected, thresholds remain, capacity is at or below the current one
        /// and the battery is not charging; a missing battery makes the lifted comparison false.
        /// </summary>
        private Predicate<Status> IsBatteryLow(int[] lvls, int i) => (status) =>
            IsConnected && i < 5 &&
            status?.Battery?.RemainingCapacityPercent <= lvls[i] &&
            status.Battery?.IsCharging == false;

        /// <summary>
        /// Also true once the battery reports Charged.
        /// </summary>
        private Predicate<Status> IsBatteryLowOrCharged(int[] lvls, int i) => (status) =>
            IsBatteryLow(lvls, i)(status) || status?.Battery?.PowerState == BatteryPowerState.Charged;

        /// <summary>
        /// Keeps the digits before the first dot, so "3.2.1" becomes "3"; only major version 3
        /// passes, and a null ApiVersion makes Regex.Replace throw, which Connect turns into false.
        /// </summary>
        private void _checkApiVersion()
        {
            if (Regex.Replace(ApiVersion, @"^(\d+)\..*", "$1") != "3")
                throw new NotSupportedException($"Syvatro Api version {ApiVersion} is not supported. " +
                                                "You may ignore this exception and try to use it anyway, but please be aware that " +
                                                "some unexpected behaviour may occur.");
        }
    }
}
