/*
 * Combines system and tracker states with battery, GPS and leveling readings into one device
 * status. Each nested object may be null.
 */
using SelviVel.Dictionaries;

namespace SelviVel.Models
{
    public class Status
    {
        public SystemState? SystemState { get; set; }

        public TrackerState? TrackerState { get; set; }

        public Battery Battery { get; set; }

        public GPS GPS { get; set; }

        public Leveling Leveling { get; set; }
    }
}
