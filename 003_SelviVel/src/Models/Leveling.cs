/*
 * Describes device leveling: nullable state and angles, plus IsLevel as a plain flag that defaults
 * to false.
 */
using SelviVel.Dictionaries;

namespace SelviVel.Models
{
    public class Leveling
    {
        public LevelingState? State { get; set; }

        public bool IsLevel { get; set; }

        public double? HorizontalAngle { get; set; }

        public double? VerticalAngle { get; set; }
    }
}
