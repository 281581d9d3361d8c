/*
 * Carries a camera info event, tagged CameraEvent and CameraInfo. InfoData holds the full camera
 * setup tree.
 */
using System;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("CameraEvent", "CameraInfo")]
    internal class CameraInfo
    {
        public String InfoType { get; set; }

        public CameraSetup InfoData { get; set; }
    }
}
