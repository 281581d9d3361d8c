/*
 * Describes one chart with a display order, its series, and optional links to a live layout and a
 * replay layout through nullable ids.
 */
using ValnoDor.Models.Chart;
using System.Collections.Generic;

namespace ValnoDor.Models.Entities
{
    public class Chart : LocalSettingsBase
    {
        public int Order { get; set; }

        public int? LiveLayoutId { get; set; }
        public int? ReplayLayoutId { get; set; }

        public virtual LiveLayout LiveLayout { get; set; }
        public virtual ReplayLayout ReplayLayout { get; set; }

        public virtual List<ChartSeries> ChartSeries { get; set; }
    }
}
