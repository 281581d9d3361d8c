/*
 * Pairs a chart type with a series value and belongs to exactly one chart through ChartId.
 */
using ValnoDor.Models.Chart;

namespace ValnoDor.Models.Entities
{
    public class ChartSeries : LocalSettingsBase
    {
        public Enums.AllTypes Type { get; set; }
        public Enums.Series Series { get; set; }

        public int ChartId { get; set; }
        public virtual Chart Chart { get; set; }
    }
}
