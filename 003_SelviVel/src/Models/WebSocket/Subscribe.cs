/*
 * Builds a subscription message. Its default payload lists a single event name, ALL.
 */
namespace SelviVel.Models.WebSocket
{
    internal class Subscribe
    {
        public string Type => "Subscribe";

        public object Payload { get; set; } = new
        {
            Events = new[] { "ALL" }
        };
    }
}
