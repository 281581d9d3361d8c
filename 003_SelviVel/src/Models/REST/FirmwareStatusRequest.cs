/*
 * Requests the FirmwareStatus resource. Only the resource name is overridden, and everything else
 * comes from RequestBase.
 */
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    internal class FirmwareStatusRequest : RequestBase
    {
        public FirmwareStatusRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {

        }

        protected override string ApiResource => "FirmwareStatus";
    }
}
