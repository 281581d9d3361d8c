/*
 * Represents a minimal REST response with a single Success flag.
 */
namespace SelviVel.Models.REST
{
    internal class BooleanResult
    {
        public bool Success { get; set; }
    }

}
