/*
 * Maps the login reply's data, and adds checks that recognise known failure messages on a login
 * result.
 */
using System;
using Newtonsoft.Json;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class LoginResult
    {
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "authToken")]
        public string AuthToken { get; set; }

        [JsonProperty(PropertyName = "lastDeviceSynchronized")]
        public Guid LastDeviceSynchronized { get; set; }

        /// <summary>
        /// This value binds from the key "lasSynchronizationDate" as written in the attribute. The
        /// C# property name plays no part in the match.
        /// </summary>
        [JsonProperty(PropertyName = "lasSynchronizationDate")]
        public DateTime LastSynchronizationDate { get; set; }

        [JsonProperty(PropertyName = "endDateSubscription")]
        public DateTime EndDateSubscription { get; set; }

        [JsonProperty(PropertyName = "isValidated")]
        public bool IsValidated { get; set; }
    }

    public static class LoginResultExtension
    {
        /// <summary>
        /// Message is compared case-insensitively with the localized Errors text. A null result or
        /// null message returns false.
        /// </summary>
        public static bool IsPasswordIncorrect(this CALDAVIKApiResult<LoginResult> loginResult)
        {
            return loginResult?.Message?.Equals(Errors.Login_IncorrectPassword, StringComparison.InvariantCultureIgnoreCase) ?? false;
        }

        public static bool UserNotFound(this CALDAVIKApiResult<LoginResult> loginResult)
        {
            return loginResult?.Message?.Equals(Errors.Login_UserNotFound, StringComparison.InvariantCultureIgnoreCase) ?? false;
        }
    }
}
