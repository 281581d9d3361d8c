/*
 * Carries a session opened event, tagged SessionOpened, with the SessionToggled fields.
 */
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("SessionOpened")]
    internal class SessionOpened : SessionToggled
    {

    }
}
