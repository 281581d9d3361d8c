/*
 * Represents the API root response. The JSON key Version is read into ApiVersion.
 */
using System;
using Newtonsoft.Json;

namespace SelviVel.Models
{
    public class Root
    {
        [JsonProperty(PropertyName = "Version")]
        public string ApiVersion { get; set; }
    }
}
