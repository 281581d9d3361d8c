/*
 * Force display units, each with a Description label such as N or %, except None, which carries no
 * Description attribute, so a label lookup finds none for it.
 */
using System.ComponentModel;

namespace ValnoDor.Models.Entities
{
    public enum ForceUnit
    {
        [Description("N")]
        Newtons,

        [Description("lbs")]
        Pounds,

        [Description("kg")]
        Kilograms,

        [Description("%")]
        Percents,

        None
    }
}
