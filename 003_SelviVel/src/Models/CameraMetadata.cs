/*
 * Holds the metadata of one camera snapshot: actual image size, capture time, calibration,
 * projection angles and capture profile. It is deserialized from the snapshot's JSON part.
 */
using System;

namespace SelviVel.Models
{
    public class CameraMetadata
    {
        public CameraImageSize ActualSize { get; set; }

        public DateTime Timestamp { get; set; }

        public CameraCalibration CameraCalibration { get; set; }

        public CameraProjectionAngles ProjectionAngles { get; set; }

        public string CameraCaptureProfile { get; set; }
    }
}
