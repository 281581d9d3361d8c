/*
 * Fetches system information with a GET on the SystemInfo resource; callers choose the reply type
 * through Execute<T>.
 */
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    #region SystemInfoRequest

    /// <summary>
    /// http://localhost:5000/SystemInfo
    /// </summary>
    internal class SystemInfoRequest : RequestBase
    {
        public SystemInfoRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
        }

        protected override string ApiResource => "SystemInfo";
    }
    #endregion
}
