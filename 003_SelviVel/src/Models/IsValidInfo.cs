/*
 * Wraps a single validity flag, used for licensed features and measurement modes.
 */
namespace SelviVel.Models
{
    public class IsValidInfo
    {
        public bool Valid { get; set; }
    }
}
