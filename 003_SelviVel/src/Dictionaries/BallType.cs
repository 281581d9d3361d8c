/*
 * Maps each ball type to a display name held in its Description attribute, and back again, by
 * reflection over the enum's members. GetBallName reads the attribute on the value's member.
 * GetBallByName searches for a member whose description equals the given text and parses that
 * member's name, or the text itself when nothing matches; so "Premium Hard" and "PremiumHard" both
 * give PremiumHard.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SelviVel.Dictionaries
{
    public enum BallType
    {
        [Description("Premium")]
        Premium,
        [Description("Premium Hard")]
        PremiumHard,
        [Description("Premium Soft")]
        PremiumSoft,
        [Description("Limited Distance Hard")]
        LimitedDistanceHard,
        [Description("Limited Distance Soft")]
        LimitedDistanceSoft,
        [Description("Floater")]
        Floater,
        [Description("Hard")]
        Hard,
        [Description("Medium")]
        Medium,
        [Description("Soft")]
        Soft,
    }

    public static class BallTypeExt
    {
        public static string GetBallName(this BallType ballType)
        {
            var attribute = typeof(BallType).GetMember(BallType.GetName(typeof(BallType), ballType)).First().GetCustomAttributes(true).OfType<DescriptionAttribute>().First();

            return attribute.Description;
        }

        public static BallType GetBallByName(string name)
        {
            // Matching is exact and case-sensitive. A text that is neither a description nor a
            // member name reaches Enum.Parse unchanged and makes it throw.
            return (BallType)BallType.Parse(typeof(BallType), typeof(BallType).GetMembers().FirstOrDefault(m => m.GetCustomAttributes(true).OfType<DescriptionAttribute>().Any(attr => attr.Description == name))?.Name ?? name);
        }
    }
}
