/*
 * Pairs a validity flag with an optional expiration date, used for license entries.
 */
using System;

namespace SelviVel.Models
{
    public class IsValidWithDateInfo
    {
        public bool Valid { get; set; }

        public DateTime? ExpirationDate { get; set; }
    }
}
