/*
 * Typed form of a message, whose Payload hides the untyped one of the base class.
 */
namespace SelviVel.Models.WebSocket
{
    internal partial class BaseMessage<T> : BaseMessage
    {
        public new T Payload { get; set; }
    }
}
