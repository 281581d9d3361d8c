// Stand-in for the launch-monitor device (SSDP, device description, REST API, WebSocket events),
// serving on 127.0.0.1 what SelviVel's request and message classes ask for.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace LaunchMonitorDevice
{
    public class Device : IDisposable
    {
        /// <summary>
        /// The socket binds to a loopback port the OS picks rather than joining the SSDP multicast
        /// group on port 1900, so a search reaches it only when sent to DiscoveryEndPoint.
        /// </summary>
        private readonly UdpClient _ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly HttpServer _http;
        private readonly DateTime _started = DateTime.UtcNow;
        private string _sessionId;
        private JObject _session;
        private string _trackerState = "Idle";
        private string _cameraProfile = "1";

        /// <summary>Setup as the device keeps it; POST Setup merges into it.</summary>
        public JObject Setup { get; } = JObject.FromObject(new
        {
            IsMeasuring = false,
            MeasurementMode = "Golf.Outdoor",
            StartPosition = new { X = 0.0, Y = 0.0, Z = 0.0 },
            TargetPosition = new { X = 150.0, Y = 0.0, Z = 0.0 },
            LandingHeight = 0.0,
            ExtrapolationHeight = 0.0,
            Conditions = new { PlayerName = "", ClubType = "Driver", BallType = "Premium", Weather = new { Temperature = 20.0 } },
            SaveDataFiles = false,
            ExportXmlFiles = false
        });

        public double BatteryPercent { get; set; } = 80;

        public string ApiVersion { get; set; } = "3.1.0";

        /// <summary>Messages the clients sent over the WebSocket.</summary>
        public ConcurrentQueue<JObject> Received { get; } = new ConcurrentQueue<JObject>();

        /// <summary>Where the SSDP search is to be sent.</summary>
        public IPEndPoint DiscoveryEndPoint => (IPEndPoint)_ssdp.Client.LocalEndPoint;

        public string BaseUrl { get; }

        public Device()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";

            _http = new HttpServer(IPAddress.Loopback, port);
            _http.AddWebSocketService("/ws", () => new Events(this));
            _http.OnGet += (s, e) => _serve(e.Request, e.Response);
            _http.OnPost += (s, e) => _serve(e.Request, e.Response);
            _http.Start();
            _ssdp.BeginReceive(_onSearch, null);
        }

        private void _onSearch(IAsyncResult ar)
        {
            IPEndPoint from = null;
            byte[] data;
            try { data = _ssdp.EndReceive(ar, ref from); }
            catch (ObjectDisposedException) { return; }

            // Every datagram starting with M-SEARCH is answered whatever search target it names,
            // while an SSDP device answers only searches for its own type or for all devices.
            if (Encoding.UTF8.GetString(data).StartsWith("M-SEARCH"))
            {
                // The reply carries only LOCATION and ST, without the CACHE-CONTROL, EXT, SERVER
                // and USN headers that a UPnP search response includes.
                var reply = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\n" +
                    $"LOCATION: {BaseUrl}description.xml\r\nST: urn:schemas-upnp-org:device:SyvaTro:1\r\n\r\n");
                _ssdp.Send(reply, reply.Length, from);
            }
            _ssdp.BeginReceive(_onSearch, null);
        }

        private void _serve(WebSocketSharp.Net.HttpListenerRequest req, WebSocketSharp.Net.HttpListenerResponse res)
        {
            var body = new StreamReader(req.InputStream).ReadToEnd();
            var json = body.StartsWith("{") ? JObject.Parse(body) : new JObject();
            var authorized = _sessionId != null && req.Headers["Session-Id"] == _sessionId;
            object answer;
            var status = 200;

            lock (Setup)
            switch (req.HttpMethod + " " + req.Url.AbsolutePath)
            {
                case "GET /description.xml":
                    _reply(res, "text/xml", Encoding.UTF8.GetBytes(_description()));
                    return;
                case "GET /":
                    answer = new { Version = ApiVersion };
                    break;
                case "POST /Login":
                    if ((string)json["Username"] != "admin" || (string)json["Password"] != "")
                        (status, answer) = (401, _error("Wrong credentials"));
                    else if (_sessionId != null && json.Value<bool>("Force") == false)
                        (status, answer) = (409, _error("Device is in use by " + _session["Operator"]));
                    else
                    {
                        if (_sessionId != null)
                            _send("SessionClosed", null, _session);
                        _sessionId = Guid.NewGuid().ToString();
                        _session = JObject.FromObject(new { Operator = (string)json["Operator"], IpAddress = req.RemoteEndPoint.Address.ToString(), Software = (string)json["Software"], LoginTime = DateTime.UtcNow, LastSeenTime = DateTime.UtcNow, ClientId = (string)json["ClientId"] });
                        _send("SessionOpened", null, _session);
                        answer = new { SessionId = _sessionId };
                    }
                    break;
                case "POST /Logout":
                    if (authorized)
                    {
                        // The session's event socket is closed before the reply
                        var events = _http.WebSocketServices["/ws"].Sessions;
                        foreach (var ws in events.Sessions.Where(x => x.Context.CookieCollection["Session-Id"]?.Value == _sessionId).ToList())
                            events.CloseSession(ws.ID);
                        _sessionId = null;
                    }
                    (status, answer) = authorized ? (200, (object)new { }) : (401, _error("Not logged in"));
                    break;
                case "GET /Status":
                    answer = new
                    {
                        SystemState = Setup.Value<bool>("IsMeasuring") ? "Measuring" : "Active",
                        TrackerState = _trackerState,
                        Battery = new { State = "Present", PowerState = "Discharging", RemainingCapacityPercent = BatteryPercent },
                        GPS = new { State = "NoFix", IsFixValid = false },
                        Leveling = new { State = "Level", IsLevel = true, HorizontalAngle = 0.0, VerticalAngle = 0.0 }
                    };
                    break;
                case "GET /SessionStatus":
                    answer = _sessionId != null ? _session : new JObject();
                    break;
                case "GET /Setup":
                    answer = Setup;
                    break;
                case "POST /Setup":
                    var unknown = json.Properties().FirstOrDefault(p => Setup[p.Name] == null);
                    if (!authorized || unknown != null)
                    {
                        (status, answer) = (authorized ? 400 : 401, _error(unknown?.Name ?? "Not logged in"));
                        break;
                    }
                    Setup.Merge(json);
                    _send("Setup", null, Setup);
                    answer = new { Success = true };
                    break;
                case "GET /SystemInfo":
                    answer = new { DeviceName = "Stand-in", Model = "Stand-in", Type = "LaunchMonitor", SerialNumber = "12345", SystemState = "Active", SystemTime = DateTime.UtcNow, Uptime = (DateTime.UtcNow - _started).TotalSeconds };
                    break;
                case "GET /FirmwareStatus":
                    answer = new { FirmwareInfo = new { Version = "1.0.0", Date = _started.Date } };
                    break;
                case "GET /LicenseStatus":
                    answer = new JObject { ["Timestamp"] = DateTime.UtcNow, ["DeviceTimeValid"] = true, ["LicensedMeasurementModes"] = new JObject { ["Golf.Indoor"] = new JObject { ["Valid"] = true } } };
                    break;
                case "POST /camera/setup" when authorized:
                    _cameraProfile = (string)json["Profile"]?["Id"] ?? _cameraProfile;
                    var camera = new { ActiveProfile = _cameraProfile, IsCapturing = true };
                    _send("CameraEvent", "CameraInfo", new { InfoType = "Setup", InfoData = new { Camera = camera } });
                    answer = camera;
                    break;
                case "GET /camera/snapshot" when authorized:
                    _snapshot(res);
                    return;
                case "POST /camera/Utils/ConvertPixelPositions" when authorized:
                    answer = new { Positions3D = json["Position2Ds"].Select(p => new { Position = _toRcs(json["Metadata"], p["Position"].ToObject<double[]>(), (double)p["Distance3D"]) }) };
                    break;
                case "POST /camera/Utils/Convert3DPositions" when authorized:
                    answer = new { PixelPositions = json["Position3Ds"].Select(p => new { Position = _toPixel(json["Metadata"], p["Position"].ToObject<double[]>()) }) };
                    break;
                default:
                    (status, answer) = (req.Url.AbsolutePath.StartsWith("/camera/") ? 401 : 404, _error("Not found"));
                    break;
            }

            res.StatusCode = status;
            _reply(res, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
        }

        private static void _reply(WebSocketSharp.Net.HttpListenerResponse res, string contentType, byte[] body)
        {
            res.ContentType = contentType;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
        }

        private string _description() =>
            "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><specVersion><major>1</major><minor>0</minor></specVersion>" +
            "<device><deviceType>urn:schemas-upnp-org:device:SyvaTro:1</deviceType><friendlyName>Stand-in</friendlyName>" +
            "<manufacturer>Stand-in</manufacturer><modelName>Stand-in</modelName><serialNumber>12345</serialNumber>" +
            $"<UDN>uuid:{Guid.Empty}</UDN><webSocket>{BaseUrl.Replace("http", "ws")}ws</webSocket>" +
            $"<api>{BaseUrl}</api><cameraApi>{BaseUrl}camera/</cameraApi></device></root>";

        private static object _error(string message) => new { Error = message, RequestId = Guid.NewGuid() };

        // Pinhole camera: f = FocalLength, c = PrincipalPoint, image axes along RCS y and z, x forward
        private static double[] _toRcs(JToken meta, double[] px, double distance)
        {
            var p = meta["CameraCalibration"]["Parameters"];
            var ray = new[] { 1, (px[0] - (double)p["PrincipalPoint"][0]) / (double)p["FocalLength"][0], ((double)p["PrincipalPoint"][1] - px[1]) / (double)p["FocalLength"][1] };
            var norm = Math.Sqrt(ray.Sum(v => v * v));
            return ray.Select(v => v * distance / norm).ToArray();
        }

        private static double[] _toPixel(JToken meta, double[] rcs)
        {
            var p = meta["CameraCalibration"]["Parameters"];
            return new[] { (double)p["PrincipalPoint"][0] + (double)p["FocalLength"][0] * rcs[1] / rcs[0], (double)p["PrincipalPoint"][1] - (double)p["FocalLength"][1] * rcs[2] / rcs[0] };
        }

        private void _snapshot(WebSocketSharp.Net.HttpListenerResponse res)
        {
            // A blank 4x3 PNG image, then the camera metadata
            var image = new MemoryStream();
            using (var bitmap = new Bitmap(4, 3))
                bitmap.Save(image, ImageFormat.Png);
            var metadata = JsonConvert.SerializeObject(new
            {
                ActualSize = new { Width = 4, Height = 3 },
                Timestamp = DateTime.UtcNow,
                CameraCalibration = new { Parameters = new { FocalLength = new[] { 1000f, 1000f }, PrincipalPoint = new[] { 2f, 1.5f }, Translation = new float[3], Rotation = new float[9], DistortionParameters = new float[5], Creator = new[] { "Stand-in" } }, Model = "Pinhole" },
                ProjectionAngles = new { Horizontal = 0.2f, Vertical = 0.15f },
                CameraCaptureProfile = _cameraProfile
            });
            const string boundary = "snapshot-boundary";
            var body = new MemoryStream();
            void write(string text) { var b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); }
            write($"--{boundary}\r\nContent-Type: image/png\r\n\r\n");
            image.WriteTo(body);
            write($"\r\n--{boundary}\r\nContent-Type: application/json\r\n\r\n{metadata}\r\n--{boundary}--\r\n");

            _reply(res, $"multipart/mixed; boundary={boundary}", body.ToArray());
        }

        public void Ping() => _send("Ping", null, null);

        /// <summary>Sends a shot as the device does: Idle with the shot's id, its tracker state, then the full measurement.</summary>
        public Guid Shoot(decimal ballSpeed, decimal launchDirection)
        {
            var id = Guid.NewGuid();
            lock (Setup)
                _trackerState = "TrackComplete";
            _send("TrackerState", null, new { TrackerState = "Idle" }, id.ToString());
            _send("TrackerState", null, new { TrackerState = _trackerState }, id.ToString());
            _send("Measurement", "Golf", new { Id = id, Time = DateTime.UtcNow, Kind = "Measurement", BallSpeed = ballSpeed, LaunchDirection = launchDirection, ReducedAccuracy = new string[0] });
            return id;
        }

        private void _send(string type, string subType, object payload, string id = null)
        {
            var message = JsonConvert.SerializeObject(new { Type = type, SubType = subType, Id = id, Payload = payload });
            _http.WebSocketServices["/ws"].Sessions.Broadcast(message);
        }

        public void Dispose()
        {
            _ssdp.Close();
            _http.Stop();
        }

        // Every event goes to every client; what the clients send is kept.
        private class Events : WebSocketBehavior
        {
            private readonly Device _device;

            public Events(Device device) => _device = device;

            protected override void OnMessage(WebSocketSharp.MessageEventArgs e) => _device.Received.Enqueue(JObject.Parse(e.Data));
        }
    }
}
