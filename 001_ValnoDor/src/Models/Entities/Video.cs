/*
 * Stores a recorded video's frame size, camera serial number and local file path, plus the
 * non-nullable CaptureId of its Capture.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ValnoDor.Models.Entities
{
    public class Video : EntityBase
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string CameraSerialNumber { get; set; }
        public string LocalPath { get; set; }
        public int CaptureId { get; set; }

        #region Navigation Properties
        public virtual Capture Capture { get; set; }
        #endregion
    }
}
