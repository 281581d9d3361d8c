// Stand-in for the CALDAVIK account web API: runs it on 127.0.0.1 (port 5099 or the first argument) until Enter.
using System;

namespace CaldavikApi
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var service = new Service(args.Length > 0 ? int.Parse(args[0]) : 5099))
            {
                Console.WriteLine($"Account API stand-in at {service.BaseUrl}. Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
