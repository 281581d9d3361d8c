/*
 * Records a quadrant's type and its optional ties to a live layout and a replay layout, each a
 * nullable key paired with a navigation property.
 */
using static ValnoDor.Models.Chart.Enums;

namespace ValnoDor.Models.Entities
{
    public class Quadrant : LocalSettingsBase
    {
        #region Properties

        public int? LiveLayoutId { get; set; }

        public int? ReplayLayoutId { get; set; }

        public QuadrantTypes QuadrantType { get; set; }

        #endregion Properties

        #region Navigation properties

        public virtual LiveLayout LiveLayout { get; set; }

        public virtual ReplayLayout ReplayLayout { get; set; }

        #endregion Navigation properties
    }
}
