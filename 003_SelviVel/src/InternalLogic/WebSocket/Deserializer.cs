/*
 * Maps a WebSocket JSON message to a model type and fills that type in. Types carrying
 * HandlesAttribute are collected once, and the first one whose attribute matches the envelope's
 * Type is used; SubType and payload Kind must also match where the attribute sets them. Respond
 * replies only when the result is a Ping, through the Send callback.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SelviVel.InternalLogic.Attributes;
using SelviVel.Models.WebSocket;

namespace SelviVel.InternalLogic.WebSocket
{
    /// <summary>
    /// Turns a WebSocket message into the model class whose [Handles] matches it.
    /// </summary>
    internal class Deserializer
    {
        private static readonly Type[] _handlers = typeof(Deserializer).Assembly.GetTypes()
            .Where(t => t.IsDefined(typeof(HandlesAttribute), false)).ToArray();

        public Deserializer(string message)
        {
            var json = JObject.Parse(message);
            var envelope = json.ToObject<BaseMessage>();
            var kind = (string)(envelope.Payload as JObject)?["Kind"];

            // inherit: false, or FullMeasurement would claim its base class' messages
            var type = _handlers.FirstOrDefault(t => t.GetCustomAttributes<HandlesAttribute>(false).Any(h =>
                h.MessageType == envelope.Type &&
                (!h.HasSubType || h.MessageSubType == envelope.SubType) &&
                (!h.HasPayloadKind || h.MessagePayloadKind == kind)));
            // When no type matches, DeserializedMessage stays null and Respond does nothing.
            if (type == null)
                return;

            // A BaseMessage subclass is read from the whole message. Any other type is read from
            // the payload alone, or created empty when the payload is missing or null.
            DeserializedMessage = typeof(BaseMessage).IsAssignableFrom(type)
                ? json.ToObject(type)
                : (envelope.Payload as JToken)?.ToObject(type) ?? Activator.CreateInstance(type);

            // Copies the envelope's value of each property named by an InheritsProperty attribute
            // onto the result, so a model read from the payload can still carry envelope fields.
            foreach (var inherits in type.GetCustomAttributes<InheritsPropertyAttribute>(false))
                type.GetProperty(inherits.PropertyName)?.SetValue(DeserializedMessage,
                    typeof(BaseMessage).GetProperty(inherits.PropertyName)?.GetValue(envelope));
        }

        public object DeserializedMessage { get; }

        public Action<string> Send { get; set; }

        public void Respond()
        {
            (DeserializedMessage as Ping)?.Respond(Send);
        }
    }
}
