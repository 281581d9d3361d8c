/*
 * Builds the "signin" request carrying email and password. The CALDAVIKUnathorized mark makes the
 * base skip token and user-id validation and headers.
 */
using Newtonsoft.Json;
using ValnoDor.Models.Helpers;
using System.ComponentModel.DataAnnotations;

namespace ValnoDor.Models.CALDAVIKApi
{
    [CALDAVIKUnathorized]
    public class LoginRequest : CALDAVIKApiRequestBase
    {

        public LoginRequest() : base()
        {
        }

        public LoginRequest(string email, string password)
        {
            Email = email;
            Password = password;
        }

        protected sealed override string ApiResource => "signin";

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        /// <summary>
        /// These get-only members hide the base properties with JsonIgnore and no setter, so they
        /// always return null.
        /// </summary>
        [JsonIgnore]
        public new string XAuthToken { get; }

        [JsonIgnore]
        public new string XUserId { get; }
    }
}
