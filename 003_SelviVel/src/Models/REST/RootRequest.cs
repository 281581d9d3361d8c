/*
 * Requests the service root with GET; it overrides only the resource path.
 */
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    /// <summary>
    /// http://localhost:3000/
    /// </summary>
    internal class RootRequest : RequestBase
    {
        public RootRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
        }

        protected override string ApiResource => "/";
    }
}
