namespace SelviVel.Models.WebSocket
{
    internal class BaseMessage<T> : BaseMessage
    {
        public new T Payload { get; set; }
    }
}
