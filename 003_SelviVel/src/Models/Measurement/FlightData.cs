using System;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.Measurement
{
    /// <summary>
    /// Launch object for WebSocketBase
    /// FlightData or Event Type #3
    /// Event type 3 contains less data than type 1,
    /// empty properties set to null.
    /// </summary>
    [Handles("Measurement", "Golf", "FlightData")]
    public class FlightData : LaunchData
    {
    }
}
