/*
 * Holds the reply envelope with status, message and typed data. The envelope may also be nested
 * under "body".
 */
using Newtonsoft.Json;

namespace ValnoDor.Models.CALDAVIKApi
{

    public class CALDAVIKApiResult<T>
    {
        private CALDAVIKApiResult<T> _body;

        [JsonProperty(PropertyName = "body")]
        public CALDAVIKApiResult<T> Body
        {
            // With no nested body, Body returns the object itself. Callers can then read Body.Data
            // whether or not the reply was wrapped.
            get => _body ?? this;
            set => _body = value;
        }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "data")]
        public T Data { get; set; }

        /// <summary>
        /// Status is trimmed and compared case-insensitively, so " SUCCESS " counts as success. A
        /// null status gives false.
        /// </summary>
        [JsonIgnore]
        public bool Success => Status?.Trim().Equals("success", System.StringComparison.InvariantCultureIgnoreCase) ?? false;
    }
}
