/*
 * Maps a validation flag and its date from the API.
 */
using Newtonsoft.Json;
using System;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class Threedualforceplates
    {
        [JsonProperty(PropertyName = "isValidated")]
        public bool IsValidated { get; set; }

        [JsonProperty(PropertyName = "validationDate")]
        public DateTime ValidationDate { get; set; }
    }
}
