/*
 * Serves as the generic WebSocket message envelope: type and subtype strings, an untyped payload
 * and an id.
 */
namespace SelviVel.Models.WebSocket
{
    internal partial class BaseMessage
    {
        public string Type { get; set; }

        public string SubType { get; set; }

        public object Payload { get; set; }

        public string Id { get; set; }
    }
}
