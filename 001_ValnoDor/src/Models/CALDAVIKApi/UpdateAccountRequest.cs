/*
 * Builds the "account" request that updates the signed-in user's own account. The constructor
 * fills the token headers and the id from that user. UpdatedOn is taken at serialization time.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using ValnoDor.ApplicationLogic;
using System;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class UpdateAccountRequest : CALDAVIKApiRequestBase
    {
        public UpdateAccountRequest()
        {
            var user = IoC.Get<AuthenticatableUser>();
            XAuthToken = user.XAuthToken;
            XUserId = user.ServerUserId;
            UserId = user.ServerUserId;
        }

        protected sealed override string ApiResource => "account";

        /// <summary>
        /// The account id is sent under the key "id", unlike the "userId" or "accountId" keys used
        /// by the player requests.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "phoneCode")]
        public string PhoneCode { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "gender")]
        public GenderCore Gender { get; set; }

        [JsonProperty(PropertyName = "birthDate")]
        public DateTime BirthDate { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }

        [JsonProperty(PropertyName = "forcePlatesSerialsNumber")]
        public string[] ForcePlatesSerialNumber { get; set; }

        [JsonProperty(PropertyName = "hasPicture")]
        public bool HasPicture { get; set; }

        /// <summary>
        /// The timestamp is read when the body is serialized, so a request built once and sent
        /// twice carries two different times.
        /// </summary>
        [JsonProperty(PropertyName = "updatedAt")]
        public DateTime UpdatedOn => DateTime.UtcNow;
    }
}
