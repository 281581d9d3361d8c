/*
 * Holds the fields shared by session open and close events: operator, IP address, software, login
 * and last-seen times, and client id.
 */
using System;

namespace SelviVel.Models.WebSocket
{
    internal class SessionToggled
    {
        public string Operator { get; set; }

        public string IpAddress { get; set; }

        public string Software { get; set; }

        public DateTime LoginTime { get; set; }

        public DateTime LastSeenTime { get; set; }

        public string ClientId { get; set; }
    }
}
