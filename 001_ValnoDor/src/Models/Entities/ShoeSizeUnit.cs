/*
 * Three shoe size systems, with EU as 0 and thus the default.
 */
namespace ValnoDor.Models.Entities
{
    public enum ShoeSizeUnit
    {
        EU,
        US,
        UK
    }
}
