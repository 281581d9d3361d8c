/*
 * Subclass of UnitSettings with no members; it gives chart units their own type.
 */
namespace ValnoDor.Models.Entities
{
    public class ChartsUnits : UnitSettings
    {
    }
}
