/*
 * Pairs the raw image bytes of a snapshot with its deserialized metadata.
 */
namespace SelviVel.Models
{
    public class CameraSnapshotTagged
    {
        public byte[] ImageData { get; set; }

        public CameraMetadata Metadata { get; set; }
    }
}
