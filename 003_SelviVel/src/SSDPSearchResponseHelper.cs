using System;
using System.Text.RegularExpressions;

namespace SelviVel
{
    internal static class SSDPSearchResponseHelper
    {
        public static string TryGetLocation(this string packetResponse)
        {
            var locationRegex = new Regex(@"^LOCATION\:\s*((https?).*)", RegexOptions.Multiline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            string out1 = null;

            try
            {
                out1 = locationRegex.Match(packetResponse).Groups[1].Value.Trim();
            }
            catch (Exception)
            {

            }
            return out1;
        }

    }
}
