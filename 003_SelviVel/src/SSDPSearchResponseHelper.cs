/*
 * Adds an extension method that pulls the LOCATION URL out of an SSDP search response.
 */
using System;
using System.Text.RegularExpressions;

namespace SelviVel
{
    internal static class SSDPSearchResponseHelper
    {
        public static string TryGetLocation(this string packetResponse)
        {
            // Multiline lets ^ match every header line. The .* also captures the trailing carriage
            // return, which Trim removes.
            var locationRegex = new Regex(@"^LOCATION\:\s*((https?).*)", RegexOptions.Multiline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            string location = null;

            try
            {
                // No match gives an empty string. A null response throws inside Match and is
                // caught, which returns null.
                location = locationRegex.Match(packetResponse).Groups[1].Value.Trim();
            }
            catch (Exception)
            {

            }
            return location;
        }

    }
}
