/*
 * Records the camera status at StatusTime. The capturing, snapshot and video clip states are plain
 * strings. CameraState events reuse every field.
 */
using System;

namespace SelviVel.Models
{
    public class CameraStatus
    {
        public DateTime StatusTime { get; set; }

        public string CapturingState { get; set; }

        public string SnapshotsState { get; set; }

        public string VideoClipsState { get; set; }
    }
}
