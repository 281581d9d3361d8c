/*
 * Fetches a camera snapshot as a multipart/mixed response and splits it into image bytes and JSON
 * metadata. Execute builds and sends the request itself. It then rebuilds a MIME header block from
 * the response headers, so the multipart parser sees a complete message. From that message it
 * takes the first binary image part and the first text JSON part.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SelviVel.InternalLogic;
using RestSharp;
using SelviVel.InternalLogic.Attributes;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    internal class CameraSnapshotRequest : RequestBase
    {
        public CameraSnapshotRequest(string sessionId, string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
            SessionId = sessionId;
        }

        [JsonIgnore]
        protected override bool IsBinary => true;

        [Header("Session-Id")]
        [JsonIgnore]
        public string SessionId { get; set; }

        [Header("Accept")]
        [JsonIgnore]
        public string Accept => "multipart/mixed";

        protected override string ApiResource => "snapshot";

        public override ResponseBase<T> Execute<T>() => throw new Exception();

        public CameraSnapshotTagged Execute()
        {
            var request = new RestRequest(ApiResource, Method)
            {
                JsonSerializer = _serializer
            };

            ValidateObject(this);

            AddHeaders(request, this); // Set any properties decorated with HeaderAttribute
            request.AddJsonBody(this); // Add objects JSON 

            var response = RestClient.Execute(request);

            // Joins the Content-Type and Content-Length headers into "Name: Value" lines separated
            // by CRLF, for example "Content-Type: multipart/mixed; boundary=b\r\nContent-Length:
            // 2048". If neither header is present, Aggregate on the empty sequence throws
            // InvalidOperationException.
            var toParse = response.Headers
                .Where(x => x.Name == "Content-Type" || x.Name == "Content-Length")
                .Select(x => $"{x.Name}: {x.Value}")
                .Aggregate((x, y) => x + "\r\n" + y);

            // The blank line ends the header block, so the raw bytes appended next are read as the
            // message body.
            toParse += "\r\n\r\n";

            var parser = new MultipartMessageParser(Encoding.UTF8.GetBytes(toParse).Concat(response.RawBytes).ToArray(), response.Headers.Where(x => x.Name == "Content-Type").Select(x => $"{x.Name}: {x.Value}").FirstOrDefault());
            // If no image part is found, the method throws with the HTTP status code in the
            // message. The metadata lookup below works the same way.
            var imagePart = parser.ParsedParts.FirstOrDefault(part => part.IsText == false && part.ContentType.Contains("image"))?.Content
                ?? throw new InvalidOperationException($"Snapshot request failed ({(int)response.StatusCode}): no image part");
            var metadataPart = parser.ParsedParts.FirstOrDefault(part => part.IsText == true && part.ContentType.Contains("json"))?.ContentText
                ?? throw new InvalidOperationException($"Snapshot request failed ({(int)response.StatusCode}): no metadata part");

            return new CameraSnapshotTagged
            {
                Metadata = JsonConvert.DeserializeObject<CameraMetadata>(metadataPart),
                ImageData = imagePart
            };
        }
    }
}
