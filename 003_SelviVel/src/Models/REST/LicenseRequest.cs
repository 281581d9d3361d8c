/*
 * Sends a POST to the License resource. Only the method and resource name are overridden, and the
 * rest is inherited from RequestBase.
 */
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    internal class LicenseRequest : RequestBase
    {
        public LicenseRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {

        }

        protected override RestSharp.Method Method => RestSharp.Method.POST;

        protected override string ApiResource => "License";
    }
}
