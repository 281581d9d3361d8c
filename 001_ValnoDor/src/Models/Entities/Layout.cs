/*
 * Stores a chart layout whose Id is not generated but taken from its LocalSettings, which
 * references one live and one replay layout.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using ValnoDor.Models.Chart;

namespace ValnoDor.Models.Entities
{
    public class Layout : LocalSettingsBase
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey("LocalSettings")]
        public int Id { get; set; }
        public virtual List<Chart> Charts { get; set; }
        public virtual LocalSettings LocalSettings { get; set; }
    }

    public class LiveLayout : Layout { }
    public class ReplayLayout : Layout { }
}
