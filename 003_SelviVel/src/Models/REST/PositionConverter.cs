/*
 * Converts points between camera pixel coordinates and 3D positions by posting to two utility
 * endpoints of the local service. Each public conversion method first requires that Metadata has
 * been assigned. It then copies the metadata and the input coordinates onto a request object,
 * executes it, and reads only the first entry of the returned array. Both request objects are
 * built once in the constructor and reused, so every call overwrites their properties. A non-2xx
 * reply is turned into an exception, so callers never receive the zeroed out values.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.REST
{
    /// <summary> http://localhost:5000/Utils/ConvertPixelPositions </summary>
    /// <remarks>
    /// Send a post request containing a CameraMetadata object and a array of Position2DWithDistance objects to convert the pixel position to 3D positions:
    ///
    /// {
    ///    "Metadata": {
    ///      "ImageWidth": 0,
    ///      "ImageHeight": 0,
    ///      "Elevation": 0,
    ///      "FocalLength": 0,
    ///      "OpticalCenter": [ 0, 0 ]
    ///    },
    ///    "Position2Ds": [
    ///      {
    ///        "Distance3D": 0,
    ///        "Position": [ 0, 0 ]
    ///      }
    ///    ]
    ///  }
    /// </remarks>
    internal class PositionConverter
    {
        /// <returns>array of 3D positions [x,y,z] </returns>
        private class ConvertionResult
        {
            /// <summary>
            /// Positions3D is read after a pixel-to-3D call and PixelPositions after a 3D-to-pixel
            /// call; in both cases only index 0 is used.
            /// </summary>
            public Pos[] Positions3D { get; set; }
            public Pos[] PixelPositions { get; set; }
        }

        /// <summary>
        /// Holds one point: the methods read three values [x,y,z] from 3D results and two values
        /// [x,y] from pixel results.
        /// </summary>
        private class Pos
        {
            public double[] Position { get; set; }
        }

        private readonly string _sessionId;
        private readonly string _baseUrl;
        private readonly ISerializer _serializer;

        /// <summary>
        /// Its own properties are not serialized as the body, because Convert passes an anonymous
        /// object to the Execute(object body) overload; they only supply values to that object and
        /// headers.
        /// </summary>
        private class ConvertPixelPositionsRequest : RequestBase
        {
            public ConvertPixelPositionsRequest(string sessionId, string baseUrl, ISerializer serializer) : base(baseUrl,
                                                                                                                 serializer)
            {
                SessionId = sessionId;
            }

            public double Distance3D { get; set; }
            public double[] Position { get; set; }

            /// <summary>
            /// RequestBase.AddHeaders sends this value as the Session-Id header and throws
            /// ArgumentException if it is null; JsonIgnore keeps it out of any JSON body.
            /// </summary>
            [Header("Session-Id"), JsonIgnore]
            public string SessionId { get; }

            public CameraMetadata Metadata { get; set; }

            public ResponseBase<ConvertionResult> Convert()
            {
                // The body matches the remarks example with a one-element Position2Ds array, so
                // the single result is Positions3D[0].
                return Execute<ConvertionResult>(new { Metadata, Position2Ds = new[] { new { Distance3D, Position } } });
            }

            protected override string ApiResource => "Utils/ConvertPixelPositions";
            protected override Method Method => Method.POST;
        }

        private readonly ConvertPixelPositionsRequest _2dTo3d;

        public PositionConverter(string sessionId, string baseUrl, ISerializer serializer)
        {
            _sessionId = sessionId;
            _baseUrl = baseUrl;
            _serializer = serializer;
           
            _2dTo3d = new ConvertPixelPositionsRequest(sessionId, baseUrl, serializer);
            _3dTo2d = new Convert3DPositionsRequest(sessionId, baseUrl, serializer);
        }

        /// <summary>
        /// Example: imageX 100, imageY 50, distance 20 posts Position2Ds [{Distance3D: 20,
        /// Position: [100, 50]}], and the three values in Positions3D[0].Position become rcsX, rcsY
        /// and rcsZ.
        /// </summary>
        public void Convert2dWithDistanceTo3d(double imageX, double imageY, double distance, out double rcsX, out double rcsY, out double rcsZ)
        {
            AssertMetadataExists();

            _2dTo3d.Distance3D = distance;
            _2dTo3d.Position = new[] { imageX, imageY };
            _2dTo3d.Metadata = Metadata;

            rcsX = 0;
            rcsY = 0;
            rcsZ = 0;

            var response = _2dTo3d.Convert();
            // HasResponse is true only for a 2xx status; otherwise the server's error text stays
            // in response.OriginalResponse and is not included in the thrown exception.
            if (response.HasResponse)
            {
                var pos = response.Response.Positions3D[0];
                rcsX = pos.Position[0];
                rcsY = pos.Position[1];
                rcsZ = pos.Position[2];
                return;
            }

            throw new Exception("Convertion failed");
        }

        /// <summary>
        /// Runs before any request field is touched, so a missing snapshot fails without a network
        /// call.
        /// </summary>
        private void AssertMetadataExists()
        {
            if (Metadata == null)
            {
                throw new Exception("Camera metadata is required. Get a snapshot first to acquire metadata.");
            }
        }

        /// <summary>
        /// Must be set by the caller before either conversion; it is assigned to the reused request
        /// on every call, so changing it affects the next conversion.
        /// </summary>
        public CameraMetadata Metadata { get; set; }

        #region 3d -> 2d

        /// <summary>
        /// Mirrors the pixel-to-3D request but posts to Convert3DPositions and needs no distance.
        /// </summary>
        private class Convert3DPositionsRequest : RequestBase
        {
            public Convert3DPositionsRequest(string sessionId, string baseUrl, ISerializer serializer) : base(baseUrl,
                                                                                                              serializer)
            {
                SessionId = sessionId;
            }

            public double[] Position { get; set; }

            [Header("Session-Id"), JsonIgnore]
            public string SessionId { get; }

            public CameraMetadata Metadata { get; set; }

            protected override Method Method => Method.POST;

            public ResponseBase<ConvertionResult> Convert()
            {
                // Sends one point in Position3Ds, so the single pixel result is PixelPositions[0].
                return Execute<ConvertionResult>(new
                {
                    Metadata,
                    Position3Ds = new[] { new { Position } }
                });
            }

            protected override string ApiResource => "Utils/Convert3DPositions";
        }

        public void Convert3dToPixelPosition(double rcsX, double rcsY, double rcsZ, out double imageX, out double imageY)
        {
            AssertMetadataExists();

            _3dTo2d.Metadata = Metadata;
            _3dTo2d.Position = new[] { rcsX, rcsY, rcsZ };

            var response = _3dTo2d.Convert();
            imageX = 0;
            imageY = 0;
            if (response.HasResponse)
            {
                // Takes the first two values of the first returned position as the image x and y.
                imageX = response.Response.PixelPositions[0].Position[0];
                imageY = response.Response.PixelPositions[0].Position[1];
                return;
            }

            throw new Exception("Convertion failed");
        }

        /// <summary>
        /// Created in the constructor alongside _2dTo3d and shared by every
        /// Convert3dToPixelPosition call.
        /// </summary>
        private readonly Convert3DPositionsRequest _3dTo2d;

        #endregion
    }
}
