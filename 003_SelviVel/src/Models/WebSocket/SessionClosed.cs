/*
 * Carries a session closed event, tagged SessionClosed, with the SessionToggled fields.
 */
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("SessionClosed")]
    internal class SessionClosed : SessionToggled
    {

    }
}
