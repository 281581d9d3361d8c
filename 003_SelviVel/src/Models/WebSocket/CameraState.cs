/*
 * Carries a camera state event, tagged CameraEvent and CameraState, reusing every CameraStatus
 * field.
 */
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("CameraEvent", "CameraState")]
    internal class CameraState : CameraStatus
    {

    }
}
