/*
 * Tests LaunchMonitor end to end against a Device object served on 127.0.0.1. Each test gets a
 * fresh Device, and the constructor points LaunchMonitor's static discovery endpoint and local
 * host name at it. The tests then drive discovery, login and takeover, setup setters, snapshots,
 * status polling and the event socket. They check both the client's properties and events and what
 * the Device recorded in its Setup and Received. Until and Within turn asynchronous effects into
 * bounded waits, so a missing event fails an assertion instead of hanging the run. LaunchDataTests
 * checks unit conversion and reduced-accuracy flags on LaunchData without any device.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LaunchMonitorDevice;
using SelviVel;
using SelviVel.Dictionaries;
using SelviVel.Exceptions;
using SelviVel.Models;
using SelviVel.Models.Measurement;
using Xunit;

namespace ValnoDor.Tests.SelviVel
{
    // Every test drives LaunchMonitor against the device stand-in on 127.0.0.1.
    [Collection("LaunchMonitorDevice")]
    public class LaunchMonitorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test has its own Device, and
        /// Dispose releases it after that test.
        /// </summary>
        private readonly Device _device = new Device();

        public LaunchMonitorTests()
        {
            // These are static, so they apply to every LaunchMonitor created afterwards; the
            // collection attribute keeps tests sharing this collection from running at the same
            // time and overwriting them.
            LaunchMonitor.DiscoveryEndPoint = _device.DiscoveryEndPoint;
            LaunchMonitor.LocalHostName = "127.0.0.1";
        }

        public void Dispose() => _device.Dispose();

        /// <summary>
        /// Polls up to 100 times with 50 ms sleeps (about 5 seconds), then asserts once more, so a
        /// condition that becomes true on the last check still passes and one that never does fails
        /// here.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            // WhenAny returns whichever task finishes first; if the 5000 ms delay wins,
            // Assert.Same fails, and otherwise awaiting the task again yields its result or
            // rethrows its exception.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return await task;
        }

        /// <summary>
        /// Returns a client already holding the device session, so any other client's plain Login
        /// is refused until this one logs out.
        /// </summary>
        private static async Task<LaunchMonitor> LoggedIn(string operatorName = "Coach")
        {
            var monitor = new LaunchMonitor();
            await monitor.Login(operatorName);
            return monitor;
        }

        [Fact]
        public async Task Login_DiscoversDevice_RefusesSecondClientUnlessForced()
        {
            var first = new LaunchMonitor();
            var discovered = false;
            first.DeviceDiscovered += (s, e) => discovered = true;
            // Discovery raises DeviceDiscovered and sets Location to description.xml under the
            // Device's base URL.
            await first.DiscoverAsync();
            Assert.True(discovered);
            Assert.Equal(_device.BaseUrl + "description.xml", first.Location);

            // A successful login sets ApiBaseUrl to that base URL and a SessionId that parses as a
            // Guid.
            await first.Login("Coach");
            Assert.True(first.IsLoggedIn && first.IsConnected);
            Assert.Equal(_device.BaseUrl, first.ApiBaseUrl);
            Assert.True(Guid.TryParse(first.SessionId, out _));

            var second = new LaunchMonitor();
            // While the first client holds the session, an unforced login throws, with WasForced
            // false, and leaves the second client logged out.
            var refused = await Assert.ThrowsAsync<LoginFailedException>(() => second.Login("Other"));
            Assert.False(refused.WasForced);
            Assert.False(second.IsLoggedIn);

            // RunContinuationsAsynchronously keeps the awaiting test code off the thread that
            // raises ControlLost.
            var lost = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            first.ControlLost += (s, e) => lost.TrySetResult(true);
            // A forced login takes the session over; the first client is told through ControlLost,
            // and its IsLoggedIn drops possibly after the event, hence the Until.
            await second.Login("Other", force: true);
            Assert.True(second.IsLoggedIn);
            await Within(lost.Task);
            Until(() => !first.IsLoggedIn);

            await second.Logout();
            Assert.False(second.IsLoggedIn);
            // Once the taker logs out, the original client can log in again without forcing.
            await first.Login("Coach");
            Assert.True(first.IsLoggedIn);

            // An unsupported API version is refused unless ignored; ignored, the status is read
            await first.Logout();
            _device.ApiVersion = "2.0";
            var old = new LaunchMonitor();
            await Assert.ThrowsAsync<NotSupportedException>(() => old.Login("Old"));
            await old.Login("Old", ignoreApiVersion: true);
            Assert.True(old.IsLoggedIn && old.IsConnected);
            // The status arrives after login returns, so it is polled rather than read at once.
            Until(() => old.Status != null);
        }

        [Fact]
        public async Task Setters_UpdateDeviceSetup()
        {
            // A setter on a client that never logged in throws instead of returning false.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new LaunchMonitor().SetMode(MeasurementMode.Indoor));
            var monitor = await LoggedIn();

            // Each setter returns true when the Device accepted it; the values are then read back
            // from the Device's Setup document.
            Assert.True(await monitor.SetMode(MeasurementMode.Indoor));
            Assert.True(await monitor.SetClub(ClubType.Wood2));
            Assert.True(await monitor.SetBall(BallType.PremiumHard));
            Assert.True(await monitor.SetPlayerName("Ann"));
            // The first argument lands in Weather.Altitude and 25 in Weather.Temperature, as the
            // assertions below read them.
            Assert.True(await monitor.SetWeatherConditions(100, null, null, null, null, 25, new Vector3d { X = 1 }));
            Assert.True(await monitor.SetStartPosition(1, 2, 3));
            Assert.True(await monitor.SetTargetPosition(new Vector3d { X = 140, Y = -5, Z = 0 }));
            Assert.True(await monitor.EnableMeasuring());
            // Wire names differ from enum names: Indoor is sent as "Golf.Indoor" and Wood2 as
            // "2Wood".
            Assert.Equal("Golf.Indoor", (string)_device.Setup["MeasurementMode"]);
            Assert.Equal("2Wood", (string)_device.Setup["Conditions"]["ClubType"]);
            Assert.Equal("PremiumHard", (string)_device.Setup["Conditions"]["BallType"]);
            Assert.Equal("Ann", (string)_device.Setup["Conditions"]["PlayerName"]);
            Assert.Equal(25.0, (double)_device.Setup["Conditions"]["Weather"]["Temperature"]);
            Assert.Equal(100.0, (double)_device.Setup["Conditions"]["Weather"]["Altitude"]);
            Assert.Equal(3.0, (double)_device.Setup["StartPosition"]["Z"]);
            Assert.Equal(-5.0, (double)_device.Setup["TargetPosition"]["Y"]);
            Assert.True((bool)_device.Setup["IsMeasuring"]);
            Assert.True(await monitor.DisableMeasuring());
            Assert.False((bool)_device.Setup["IsMeasuring"]);

            // With a session id the Device does not know, the setter reports failure by returning
            // false rather than throwing.
            monitor.SessionId = "not-the-session";
            Assert.False(await monitor.SetMode(MeasurementMode.Outdoor));
        }

        [Fact]
        public async Task Snapshot_IsKeptAndConvertsPixelsAnd3dBothWays()
        {
            var monitor = await LoggedIn();
            // xUnit's ThrowsAsync needs the exact type, so converting before any snapshot throws a
            // plain Exception.
            await Assert.ThrowsAsync<Exception>(() => monitor.ConvertPixelPositionTo3dRcs(1, 1, 10));
            CameraSnapshotTagged received = null;
            monitor.SnapshotReceived += (s, snapshot) => received = snapshot;

            // GetSnapshot stores the snapshot in LastSnapshotAcquired and passes that same
            // instance to SnapshotReceived.
            await monitor.GetSnapshot();

            Assert.Same(monitor.LastSnapshotAcquired, received);
            // Pixel (3, 0.5) at distance 10 goes to 3D and back, and must return to the same pixel
            // within six decimal places.
            var rcs = await monitor.ConvertPixelPositionTo3dRcs(3, 0.5, 10);
            var pixel = await monitor.Convert3dRcsToPixelPosition(rcs.X.Value, rcs.Y.Value, rcs.Z.Value);
            Assert.Equal(3, pixel.X.Value, 6);
            Assert.Equal(0.5, pixel.Y.Value, 6);
        }

        [Fact]
        public async Task Status_ReadByARefusedClient_WithHolderAndLowBattery()
        {
            // Set before any login so the first status the Device reports carries 4 percent.
            _device.BatteryPercent = 4;
            await LoggedIn("Coach");
            var monitor = new LaunchMonitor();
            Battery battery = null;
            monitor.BatteryLevelNotification += (s, b) => battery = b;
            // Even a refused client goes on reading device status, the session status naming the
            // holder "Coach", and battery notifications.
            await Assert.ThrowsAsync<LoginFailedException>(() => monitor.Login("Other"));

            Until(() => monitor.Status != null && monitor.SessionStatus != null && battery != null);
            Assert.Equal(4, battery.RemainingCapacityPercent);
            Assert.Equal("Coach", monitor.SessionStatus.Operator);
        }

        [Fact]
        public async Task WebSocketEvents_SetupChangeShotAndPing()
        {
            var monitor = await LoggedIn();
            // Each source catches the first event of its kind; TrySetResult ignores later ones.
            var setup = new TaskCompletionSource<SetupStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            var tracker = new TaskCompletionSource<Guid>(TaskCreationOptions.RunContinuationsAsynchronously);
            var measurement = new TaskCompletionSource<FullMeasurement>(TaskCreationOptions.RunContinuationsAsynchronously);
            var status = new TaskCompletionSource<Status>(TaskCreationOptions.RunContinuationsAsynchronously);
            monitor.SetupChanged += (s, e) => setup.TrySetResult(e);
            monitor.TrackerStateChanged += (s, e) => tracker.TrySetResult(e.ParsedId);
            monitor.MeasurementReceived += (s, e) => measurement.TrySetResult(e);
            monitor.StatusChanged += (s, e) => status.TrySetResult(e);

            // The club change comes back over the event socket, and the SetupStatus property holds
            // the very object passed to SetupChanged.
            await monitor.SetClub(ClubType.Iron7);
            var changed = await Within(setup.Task);
            Assert.Equal(ClubType.Iron7, changed.Conditions.ClubType);
            Assert.Same(changed, monitor.SetupStatus);

            // Shoot returns the shot's Guid; the tracker change, the measurement Id and the 65.5
            // ball speed must all match it unchanged.
            var shot = _device.Shoot(65.5m, -1.5m);
            Assert.Equal(shot, await Within(tracker.Task));
            var full = await Within(measurement.Task);
            Assert.Equal(shot, full.Id);
            Assert.Equal(65.5m, full.BallSpeed);
            Assert.Equal(TrackerState.TrackComplete, (await Within(status.Task)).TrackerState);

            // The client answers the Device's ping with a Pong, and its first message on the
            // socket subscribes to "ALL" events.
            _device.Ping();
            Until(() => _device.Received.Any(m => m["Payload"].ToString() == "Pong"));
            Assert.Equal("ALL", (string)_device.Received.First()["Payload"]["Events"][0]);
        }

        [Fact]
        public async Task Logout_EndsEventSocket_NextLoginGetsEachShotOnce()
        {
            var monitor = await LoggedIn();
            var received = new ConcurrentQueue<Guid>();
            monitor.MeasurementReceived += (s, e) => received.Enqueue(e.Id);
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var lost = false;
            monitor.WebSocketClosed += (s, wasExpected) => closed.TrySetResult(wasExpected);
            monitor.ControlLost += (s, e) => lost = true;
            // Logout closes the socket as expected (wasExpected true) without raising ControlLost.
            await monitor.Logout();
            Assert.True(await Within(closed.Task));
            Assert.False(lost);
            // Taken while logged out, this shot must never reach MeasurementReceived, even after
            // the next login.
            _device.Shoot(60m, 0m);

            await monitor.Login("Coach");
            var shot = _device.Shoot(61m, 0m);
            Until(() => received.Contains(shot));
            // Gives a late or duplicate delivery time to arrive before the queue is compared to
            // exactly one shot.
            Thread.Sleep(300);
            Assert.Equal(new[] { shot }, received);
        }
    }

    public class LaunchDataTests
    {
        [Fact]
        public void GetValues_ConvertsUnits_AndFlagsReducedAccuracy()
        {
            // BallSpeed 10 converts to 10 × 2.23694 ≈ 22.369 mph. LowPoint has no unit in the
            // requested list yet shows as 5 cm from 0.05. Only BallSpeed is listed as reduced
            // accuracy.
            var data = new LaunchData { BallSpeed = 10, LowPoint = 0.05m, ReducedAccuracy = new[] { "BallSpeed" } };

            var values = data.GetValues(new[] { "Ball speed", "Low point", "Club speed" }, new[] { LaunchDataDisplayUnit.MilesPerHour });

            var speed = values.Single(v => v.Name == "Ball speed");
            Assert.Equal(22.369m, Math.Round(speed.Value.Value, 3));
            Assert.Equal("mph", speed.UnitName);
            Assert.True(speed.IsReducedAccuracy);
            var lowPoint = values.Single(v => v.Name == "Low point");
            Assert.Equal(LaunchDataDisplayUnit.Centimeters, lowPoint.Unit);
            Assert.Equal(5m, lowPoint.Value);
            Assert.False(lowPoint.IsReducedAccuracy);
            // A requested value the data does not hold comes back with a null Value rather than
            // being left out.
            Assert.Null(values.Single(v => v.Name == "Club speed").Value);
            // The expression names the member to look up in ReducedAccuracy.
            Assert.True(data.IsReducedAccuracy(d => (int)d.BallSpeed));
            Assert.False(data.IsReducedAccuracy(d => (int)d.LowPoint));
        }
    }
}
