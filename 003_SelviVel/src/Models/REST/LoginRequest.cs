/*
 * Sends a POST to the Login resource. Its properties carry the login data: fixed credentials, a
 * default software name, the operator, a Force flag and a client id.
 */
using Newtonsoft.Json;
using SelviVel.InternalLogic.Attributes;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    internal class LoginRequest : RequestBase
    {
        public LoginRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
        }

        protected override RestSharp.Method Method => RestSharp.Method.POST;

        protected override string ApiResource => "Login";

        /// <summary>
        /// The new modifier hides same-named inherited members, so these fixed values are seen only
        /// through a LoginRequest reference.
        /// </summary>
        public new string Username => "admin";

        public new string Password => "";

        public string Software { get; set; } = "MelbeLix Dual Force Plates 3d";

        public string Operator { get; set; }

        public bool Force { get; set; }

        public string ClientId { get; set; }
    }
}
