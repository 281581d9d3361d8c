/*
 * Builds the "user" request that creates or updates a player profile under an account,
 * authenticated by token headers. The parameterless constructor takes the token and ids from the
 * signed-in user in the container. The other constructor takes them from its arguments and rejects
 * null, empty or whitespace values before assigning anything. In both cases AccountId and XUserId
 * hold the same value. BirthDate and the enum fields are value types, so they are always sent,
 * with their defaults when unset.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class PlayerAddOrUpdateRequest : CALDAVIKApiRequestBase
    {
        public PlayerAddOrUpdateRequest() : base()
        {
            var user = IoC.Get<AuthenticatableUser>();
            XAuthToken = user.XAuthToken;
            XUserId = user.ServerUserId;
            AccountId = user.ServerUserId;
        }

        public PlayerAddOrUpdateRequest(string accountId, string xAuthToken) : base()
        {
            if (string.IsNullOrWhiteSpace(accountId))
                throw new ArgumentException("", nameof(accountId));

            if (string.IsNullOrWhiteSpace(xAuthToken))
                throw new ArgumentException("", nameof(xAuthToken));

            XAuthToken = xAuthToken;
            XUserId = accountId;
            AccountId = accountId;
        }

        protected sealed override string ApiResource => "user";

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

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
        /// Height and weight are sent as JSON strings here, while PlayerProfile reads them back as
        /// doubles.
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public string Height { get; set; }

        [JsonProperty(PropertyName = "weight")]
        public string Weight { get; set; }

        [JsonProperty(PropertyName = "impulseLeg")]
        public LeftRightCore ImpulseLeg { get; set; }

        [JsonProperty(PropertyName = "handed")]
        public LeftRightCore Handedness { get; set; }

        [JsonProperty(PropertyName = "shoeSize")]
        public double ShoeSize { get; set; }

        [JsonProperty(PropertyName = "golfLaterality")]
        public LeftRightCore GolfLaterality { get; set; }

        /// <summary>
        /// When UserId is null, the "userId" key is left out of the body entirely rather than sent
        /// as null.
        /// </summary>
        [JsonProperty(PropertyName = "userId", NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "hasPicture")]
        public bool HasPicture { get; set; }

        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }
    }
}
