/*
 * Carries a system state event, tagged SystemState. Its SystemState value is not nullable.
 */
using SelviVel.Dictionaries;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("SystemState")]
    internal class SystemStateEvent
    {
        public SystemState SystemState { get; set; }
    }
}
