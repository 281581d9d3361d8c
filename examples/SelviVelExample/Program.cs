/*
 * The optional arguments redirect discovery before the monitor is created. The MeasurementReceived
 * handler is attached before any awaited call, so a shot that arrives during setup still completes
 * the task. The calls then run in order: discovery, login, mode, club, then logout after the shot.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using SelviVel;
using SelviVel.Dictionaries;
using SelviVel.Models.Measurement;

namespace SelviVelExample
{
    /// <summary>
    /// Discovers the launch monitor, logs in, sets mode and club, prints the status and the next shot, logs out.
    /// Usage: SelviVelExample.exe [discovery-ip:port [local-host]], e.g. 127.0.0.1:1900 127.0.0.1
    /// </summary>
    internal class Program
    {
        private static async Task Main(string[] args)
        {
            if (args.Length > 0)
            {
                var parts = args[0].Split(':');
                LaunchMonitor.DiscoveryEndPoint = new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
                LaunchMonitor.LocalHostName = args.Length > 1 ? args[1] : parts[0];
            }

            var monitor = new LaunchMonitor();
            var shot = new TaskCompletionSource<FullMeasurement>();
            // TrySetResult keeps only the first measurement; later ones are ignored once the task
            // is complete.
            monitor.MeasurementReceived += (s, measurement) => shot.TrySetResult(measurement);

            await monitor.DiscoverAsync();
            Console.WriteLine($"Device: {monitor.Location}");
            await monitor.Login(Environment.UserName);
            await monitor.SetMode(MeasurementMode.Indoor);
            await monitor.SetClub(ClubType.Iron7);

            // These status objects are read after the awaited setup calls, and the
            // null-conditional operators print empty text wherever a value is null.
            var setup = monitor.SetupStatus;
            Console.WriteLine($"API {monitor.ApiVersion}, {monitor.SystemInfo?.DeviceName} #{monitor.SystemInfo?.SerialNumber}");
            Console.WriteLine($"Mode {setup?.MeasurementMode}, club {setup?.Conditions?.ClubType?.GetClubName()}");
            Console.WriteLine("Waiting for a shot...");
            var measurement = await shot.Task;
            var status = monitor.Status;
            Console.WriteLine($"Status: {status?.SystemState}, tracker {status?.TrackerState}, battery {status?.Battery?.RemainingCapacityPercent}%");
            // Asks for every LaunchData name with an empty array of display units, then prints
            // only the values that are present, each with its own format string and unit name.
            foreach (var value in measurement.GetValues(LaunchData.GetNames().ToArray(), new LaunchDataDisplayUnit[0]))
                if (value.Value != null)
                    Console.WriteLine($"{value.Name}: {value.Value.Value.ToString(value.StringFormat)} {value.Unit.GetName()}");

            await monitor.Logout();
        }
    }
}
