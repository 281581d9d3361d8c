/*
 * Attribute placed on classes to declare which message type, and optionally which subtype and
 * payload kind, the class handles. AllowMultiple lets a single class declare several combinations.
 * HasSubType and HasPayloadKind report whether the optional parts carry a usable value.
 */
using RestSharp.Deserializers;
using System;

namespace SelviVel.InternalLogic.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class HandlesAttribute : Attribute
    {
        public HandlesAttribute(string messageType)
        {
            MessageType = messageType;
        }

        public HandlesAttribute(string messageType, string messageSubType)
        {
            MessageType = messageType;
            MessageSubType = messageSubType;
        }

        public HandlesAttribute(string messageType, string messageSubType, string messagePayloadType)
        {
            MessageType = messageType;
            MessageSubType = messageSubType;
            MessagePayloadKind = messagePayloadType;
        }

        public string MessageType { get; }
        public string MessageSubType { get; }
        public string MessagePayloadKind { get; }

        /// <summary>
        /// False for a null, blank or exactly "Golf" subtype, so a subtype of "Golf" counts as
        /// none.
        /// </summary>
        public bool HasSubType => !string.IsNullOrWhiteSpace(MessageSubType) && MessageSubType != "Golf";
        /// <summary>
        /// False when the payload kind was not given or is whitespace.
        /// </summary>
        public bool HasPayloadKind => !string.IsNullOrWhiteSpace(MessagePayloadKind);
    }
}
