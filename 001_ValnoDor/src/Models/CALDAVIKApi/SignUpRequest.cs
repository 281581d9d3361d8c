/*
 * Builds the "signup" request for a new account. It is marked CALDAVIKUnathorized, so no token or
 * user-id headers are validated or sent. The body includes a fixed role, the account fields and
 * the serial numbers, plus an update time taken when the object is serialized.
 */
using Newtonsoft.Json;
using ValnoDor.Models.Helpers;
using System;
using System.ComponentModel.DataAnnotations;

namespace ValnoDor.Models.CALDAVIKApi
{
    [CALDAVIKUnathorized]
    public class SignUpRequest : CALDAVIKApiRequestBase
    {
        protected sealed override string ApiResource => "signup";

        [JsonProperty(PropertyName = "role")]
        public string Role => "pro";

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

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

        /// <summary>
        /// A null array is serialized as null unless the configured serializer omits nulls.
        /// </summary>
        [JsonProperty(PropertyName = "forcePlatesSerialsNumber")]
        public string[] ForcePlatesSerialNumber { get; set; }

        [JsonProperty(PropertyName = "hasPicture")]
        public bool HasPicture { get; set; }

        [JsonProperty(PropertyName = "updatedAt")]
        public DateTime UpdatedOn => DateTime.UtcNow;
    }
}
