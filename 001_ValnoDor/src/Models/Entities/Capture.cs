/*
 * Holds one capture: an author and a player, both User references with nullable ids, plus name,
 * club, laterality, thumbnail, videos, markers, measurements and an optional readouts entity.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ValnoDor.Models.Entities
{
    public class Capture : EntityBase
    {
        public int? UserId { get; set; }
        public int? PlayerId { get; set; }
        public int? ReadoutsEntityId { get; set; }

        public virtual User User { get; set; }
        public virtual User Player { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public virtual List<Video> Videos { get; set; }
        public virtual List<Marker> Markers { get; set; }
        public virtual ReadoutsEntity ReadoutsEntity { get; set; }
        public string Club { get; set; }
        /// <summary>
        /// The attribute is metadata only; a new instance starts at the enum's zero value.
        /// </summary>
        [DefaultValue(LeftRight.Unknown)] public LeftRight Laterality { get; set; }
        public virtual List<SyvatroMeasurement> SyvatroMeasurements { get; set; }
        public string Thumbnail { get; set; }
    }
}
