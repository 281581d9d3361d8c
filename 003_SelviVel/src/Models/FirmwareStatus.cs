/*
 * Gives the version and date of each firmware component: main firmware, recovery firmware,
 * bootloader and BIOS. Any entry may be null.
 */
namespace SelviVel.Models
{
    public class FirmwareStatus
    {
        public DateVersionInfo FirmwareInfo { get; set; }

        public DateVersionInfo RecoveryFirmwareInfo { get; set; }

        public DateVersionInfo BootloaderInfo { get; set; }

        public DateVersionInfo BiosInfo { get; set; }
    }
}
