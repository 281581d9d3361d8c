/*
 * Holds battery readings from the device. IsOk and IsCharging compare nullable enums, so a null
 * State or PowerState makes the matching flag false.
 */
using SelviVel.Dictionaries;

namespace SelviVel.Models
{
    public class Battery
    {
        public BatteryState? State { get; set; }

        public BatteryPowerState? PowerState { get; set; }

        public double? RemainingCapacityPercent { get; set; }

        public bool IsOk => State == BatteryState.Present;

        public bool IsCharging => PowerState == BatteryPowerState.Charging;

    }
}
