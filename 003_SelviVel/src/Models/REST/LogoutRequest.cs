/*
 * Sends a POST to the Logout resource. The constructor's session id is tagged as the Session-Id
 * header, and JsonIgnore keeps it out of the JSON body.
 */
using Newtonsoft.Json;
using SelviVel.InternalLogic.Attributes;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    internal class LogoutRequest : RequestBase
    {
        public LogoutRequest(string sessionId, string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
            SessionId = sessionId;
        }

        [Header("Session-Id")]
        [JsonIgnore]
        public string SessionId { get; set; }

        protected override RestSharp.Method Method => RestSharp.Method.POST;

        protected override string ApiResource => "Logout";
    }

}
