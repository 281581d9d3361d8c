using SelviVel.Models;
using SelviVel.Models.REST;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    /// <summary>
    /// http://localhost:5000/Status
    /// </summary>
    /// <example>
    /// {
    ///   "BallIrPosition": {
    ///     "NwpsToIrTransform": {
    ///       "DirectionDominantPower": 2,
    ///       "DirectionScale": [ 1.0, 1.0, 1.0 ],
    ///       "MeanScale": 1.0,
    ///       "R11": 0.0614871122627994,
    ///       "R12": -0.995215665379966,
    ///       "R13": -0.0752399361318507,
    ///       "R21": 0.0324879749358657,
    ///       "R22": -0.0733812436328623,
    ///       "R23": 0.997204557727681,
    ///       "R31": -0.99758190696301,
    ///       "R32": -0.0639509840256796,
    ///       "R33": 0.0278871135306319,
    ///       "RmsBeforeScaleOptimization": 0.0,
    ///       "RmsScaleOptimized": null,
    ///       "ScaleEstimated": false,
    ///       "Tx": 8.57020707668738,
    ///       "Ty": 104.040579155177,
    ///       "Tz": 29.8948668559692,
    ///       "WorkbenchId": "5a36b0bf-c8fb-4328-9eca-b5f181ad8506"
    ///     },
    ///     "Side": "None",
    ///     "TiltPanRoll": [ -2.0, -0.7, 4.2 ],
    ///     "Timestamp": "2020-12-03T09:31:40.0Z",
    ///     "Translation": [ 0.0, -396.7, 119.65 ],
    ///     "WorkbenchId": "5a36b0bf-c8fb-4328-9eca-b5f181ad8506"
    ///   },
    ///   "BallPosition": {
    ///     "NwpsToRcsTransform": {
    ///       "DirectionDominantPower": 2,
    ///       "DirectionScale": [ 1.0, 1.0, 1.0 ],
    ///       "MeanScale": 1.0,
    ///       "R11": 0.0614871122627994,
    ///       "R12": -0.995215665379966,
    ///       "R13": -0.0752399361318507,
    ///       "R21": 0.0324879749358657,
    ///       "R22": -0.0733812436328623,
    ///       "R23": 0.997204557727681,
    ///       "R31": -0.99758190696301,
    ///       "R32": -0.0639509840256796,
    ///       "R33": 0.0278871135306319,
    ///       "RmsBeforeScaleOptimization": 0.0,
    ///       "RmsScaleOptimized": null,
    ///       "ScaleEstimated": false,
    ///       "Tx": 8.57020707668738,
    ///       "Ty": 104.040579155177,
    ///       "Tz": 29.8948668559692,
    ///       "WorkbenchId": "5a36b0bf-c8fb-4328-9eca-b5f181ad8506"
    ///     },
    ///     "Side": "None",
    ///     "TiltPanRoll": [ -2.0, -0.7, 4.2 ],
    ///     "Timestamp": "2020-12-03T09:31:40.0Z",
    ///     "Translation": [ 0.0, -396.7, 119.65 ],
    ///     "WorkbenchId": "5a36b0bf-c8fb-4328-9eca-b5f181ad8506"
    ///   },
    ///   "ClubDetected": true,
    ///   "ClubPosition": {
    ///     "NwpsToRcsTransform": {
    ///       "DirectionDominantPower": 2,
    ///       "DirectionScale": [ 1.0, 1.0, 1.0 ],
    ///       "MeanScale": 1.0,
    ///       "R11": 0.0614871122627994,
    ///       "R12": -0.995215665379966,
    ///       "R13": -0.0752399361318507,
    ///       "R21": 0.0324879749358657,
    ///       "R22": -0.0733812436328623,
    ///       "R23": 0.997204557727681,
    ///       "R31": -0.99758190696301,
    ///       "R32": -0.0639509840256796,
    ///       "R33": 0.0278871135306319,
    ///       "RmsBeforeScaleOptimization": 0.0,
    ///       "RmsScaleOptimized": null,
    ///       "ScaleEstimated": false,
    ///       "Tx": 8.57020707668738,
    ///       "Ty": 104.040579155177,
    ///       "Tz": 29.8948668559692,
    ///       "WorkbenchId": "5a36b0bf-c8fb-4328-9eca-b5f181ad8506"
    ///     },
    ///     "Side": "None",
    ///     "TiltPanRoll": [ -2.0, -0.7, 4.2 ],
    ///     "Timestamp": "2020-12-03T09:31:40.0Z",
    ///     "Translation": [ 0.0, -396.7, 119.65 ],
    ///     "WorkbenchId": "5a36b0bf-c8fb-4328-9eca-b5f181ad8506"
    ///   },
    ///   "Metadata": {
    ///     "Aperture": "F_7_1",
    ///     "Digital": {
    ///       "RotationHighTrigger": 7137527,
    ///       "RotationLowTrigger": 6253544,
    ///       "SignalCounterLow": {
    ///         "0": 0
    ///       }
    ///     },
    ///     "Elevation": 4.5,
    ///     "ExposureTime": 400,
    ///     "FocalLength": 6.1,
    ///     "FrameNumber": 0,
    ///     "FrameTime": "2020-12-03T09:31:48.8652440Z",
    ///     "ImageSelection": [ 0, 0, 517, 388 ],
    ///     "NumberOfShutterDisturbances": 11,
    ///     "OpticalCenter": [ 252.44, 189.098 ],
    ///     "TimeToProcess": "0.01:16:42.0681625",
    ///     "TransitionToProcessedImage": "2020-12-03T09:33:05.8316668Z"
    ///   },
    ///   "RadarAffirmation": false,
    ///   "RadarAffirmationDistance": 0.0
    /// }
    /// </example>
    internal class StatusRequest : RequestBase
    {
        public StatusRequest(string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
        }

        protected override string ApiResource => "Status";
    }
}
