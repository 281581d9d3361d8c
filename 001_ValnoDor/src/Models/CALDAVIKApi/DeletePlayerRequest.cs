/*
 * Builds a "delete-user" request for one player, authenticated as the signed-in user.
 */
using Caliburn.Micro;
using Newtonsoft.Json;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class DeletePlayerRequest : CALDAVIKApiRequestBase
    {
        public DeletePlayerRequest(string caldavikPlayerId)
        {
            XUserId = IoC.Get<ApplicationLogic.AuthenticatableUser>().ServerUserId;
            XAuthToken = IoC.Get<ApplicationLogic.AuthenticatableUser>().XAuthToken;
            UserId = caldavikPlayerId;
            // The account id sent in the body is the signed-in user's server id, the same value
            // used in the X-User-Id header.
            AccountId = XUserId;
        }

        protected sealed override string ApiResource => "delete-user";

        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get;}
    }
}
