/*
 * Reads the current setup with a GET on the Setup resource, the same path that SetupRequestPost
 * uses to post updates.
 */
using SelviVel.Models;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    /// <summary>
    /// http://localhost:5000/Setup
    /// </summary>
    /// <example>
    /// {
    ///   "ClubId": 29,
    ///   "RuleSet": 0
    /// }
    /// </example>
    internal class SetupStatusRequest : RequestBase
    {
        public SetupStatusRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
        }

        protected override string ApiResource => "Setup";
    }
}
