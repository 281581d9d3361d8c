/*
 * Marks a frame index within one capture with a marker type; both foreign keys are required.
 */
namespace ValnoDor.Models.Entities
{
    public class Marker : EntityBase
    {
        public int MarkerTypeId { get; set; }
        public int CaptureId { get; set; }
        public int FrameIndex { get; set; }
        public virtual MarkerType MarkerType { get; set; }
        public virtual Capture Capture { get; set; }
    }
}
