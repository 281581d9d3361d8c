// Stand-in for the launch-monitor device: runs it on 127.0.0.1 and makes a shot every 5 s until Enter.
using System;
using System.Threading;

namespace LaunchMonitorDevice
{
    internal static class Program
    {
        private static void Main()
        {
            using (var device = new Device())
            using (new Timer(_ => device.Shoot(60 + (decimal)new Random().NextDouble() * 20, -2.5m), null, 5000, 5000))
            {
                Console.WriteLine($"Launch-monitor stand-in: discovery at {device.DiscoveryEndPoint}, API at {device.BaseUrl}. Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
