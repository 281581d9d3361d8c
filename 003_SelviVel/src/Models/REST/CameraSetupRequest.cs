/*
 * Sends a POST to the setup resource, tagging the session id as the Session-Id header. The
 * parameterless Execute always throws, so callers must use ExecuteWithBody. That method hands the
 * body to the base Execute overload.
 */
using Newtonsoft.Json;
using SelviVel.InternalLogic.Attributes;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    internal class CameraSetupRequest : RequestBase
    {
        public CameraSetupRequest(string sessionId, string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
            SessionId = sessionId;
        }

        [Header("Session-Id")]
        [JsonIgnore]
        public string SessionId { get; set; }

        protected override string ApiResource => "setup";

        protected override RestSharp.Method Method => RestSharp.Method.POST;

        public override ResponseBase<T> Execute<T>() => throw new System.InvalidOperationException("You must provide request body");

        public ResponseBase<T> ExecuteWithBody<T>(object body) where T : new() => Execute<T>(body);
    }
}
