/*
 * Carries a tracker noise notification, tagged Notify and TrackerNoise. It holds the maximum age,
 * an acceptable-level-exceeded flag, the measured levels and the noisy channels as integers.
 */
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("Notify", "TrackerNoise")]
    public class TrackerNoise
    {
        public double MaxAge { get; set; }

        public bool AcceptableLevelExceeded { get; set; }

        public double[] MeasuredLevel { get; set; }

        public int[] NoisyChannels { get; set; }
    }
}
