using SelviVel.Models;
using SelviVel.Models.REST;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    /// <summary>
    /// http://localhost:5000/SessionStatus
    /// </summary>
    /// <example>
    /// {
    ///   "Detection": {
    ///     "Type": "Start",
    ///     "BallDetectionStatus": "BallOutside",
    ///     "ClubDetectionStatus": "ClubDetected"
    ///   },
    ///   "IsMeasurementRunning": true,
    ///   "IsRunning": true,
    ///   "SessionId": "a7f66042-a0b0-46e8-b908-e2c3f95cf492",
    ///   "SetupId": "64CE1AA5-EF27-4331-A3CC-C810F992CC6A",
    ///   "StartTime": "2020-12-03T08:27:03.0316323Z",
    ///   "UserId": 0
    /// }
    /// </example>

    internal class SessionStatusRequest : RequestBase
    {
        public SessionStatusRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
        }

        protected override string ApiResource => "SessionStatus";
    }
}
