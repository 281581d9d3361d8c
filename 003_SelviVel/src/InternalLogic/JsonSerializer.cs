/*
 * RestSharp ISerializer that writes any request object as JSON through JsonConvert with its
 * default settings, and reports application/json as the content type unless that is changed.
 */
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace SelviVel.InternalLogic
{
    /// <summary>
    /// Request body serializer honouring [JsonIgnore]
    /// </summary>
    internal class JsonSerializer : ISerializer
    {
        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string DateFormat { get; set; }
        public string ContentType { get; set; } = "application/json";
    }
}
