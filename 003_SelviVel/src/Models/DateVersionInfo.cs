/*
 * Pairs a version string with an optional date. Date stays null when it is not supplied.
 */
using System;

namespace SelviVel.Models
{
    public class DateVersionInfo
    {
        public string Version { get; set; }

        public DateTime? Date { get; set; }    
    }
}
