/*
 * Pairs one frame's raw pixel bytes with a numeric timestamp.
 */
namespace ValnoDor.Models
{
    public class CameraFrame
    {
        public byte[] PixelData { get; set; }
        public long TimeStamp { get; set; }
    }
}
