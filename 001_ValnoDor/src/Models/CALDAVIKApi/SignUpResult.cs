/*
 * Maps the sign-up reply's data, and judges success from the returned user id.
 */
using Newtonsoft.Json;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class SignUpResult
    {
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "authToken")]
        public string AuthToken { get; set; }
    }

    public static class SignUpResultExtension
    {
        public static bool Success(this CALDAVIKApiResult<SignUpResult> signUpResult)
        {
            // Success here depends only on a non-blank Data.UserId and ignores Status. A null
            // result or null data returns false.
            return !string.IsNullOrWhiteSpace(signUpResult?.Data?.UserId);
        }
    }
}
