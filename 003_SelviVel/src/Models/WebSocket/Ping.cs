/*
 * Handles a ping message. Respond serializes an object with Payload "Pong" as indented JSON and
 * passes it to send. When send is null, Respond does nothing.
 */
using Newtonsoft.Json;
using System;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("Ping")]
    internal class Ping : BaseMessage
    {
        public Object DefaultResponse => new
        {
            Payload = "Pong"
        };

        public void Respond(Action<string> send)
        {
            send?.Invoke(JsonConvert.SerializeObject(DefaultResponse, Formatting.Indented));
        }
    }
}
