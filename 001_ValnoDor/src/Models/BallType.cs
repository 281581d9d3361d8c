/*
 * Holds one shared list of nine ball type names in a fixed order, built once when the class is
 * first used.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValnoDor.Models
{
    public static class BallType
    {
        public static readonly List<string> BallTypeList = new string[] { "Premium", "Premium Hard", "Premium Soft", "Limited Distance Hard", "Limited Distance Soft", "Floater", "Hard", "Medium", "Soft" }.ToList();
    }
}
