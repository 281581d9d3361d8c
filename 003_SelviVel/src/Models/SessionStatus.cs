/*
 * Describes one session: operator, client IP address, software, login time and last-seen time.
 */
using System;

namespace SelviVel.Models
{
    public class SessionStatus
    {      
        public string Operator { get; set; }

        public string IpAddress { get; set; }

        public string Software { get; set; }

        public DateTime LoginTime { get; set; }

        public DateTime LastSeenTime { get; set; }

    }
}
