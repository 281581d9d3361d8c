/*
 * Pairs each club type with a human-readable Description and, for many members, an EnumMember text
 * such as "7Iron". GetClubName returns the description of a value. GetClubByName turns a
 * description back into a value, after first folding a few wedge names that have no member of
 * their own onto existing ones.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace SelviVel.Dictionaries
{
    /// <summary>
    /// No member sets an explicit number, so underlying values follow declaration order from 0
    /// (Driver 0, Wood2 1, and so on). Inserting or reordering members changes every later number.
    /// </summary>
    public enum ClubType
    {
        [Description("Driver")]
        Driver,

        /// <summary>
        /// The EnumMember text is what serializers that honour the attribute write and read, e.g.
        /// "2Wood" for Wood2. GetClubByName never searches these texts, only the Description.
        /// </summary>
        [EnumMember(Value = "2Wood")]
        [Description("Wood 2")]
        Wood2,

        [EnumMember(Value = "3Wood")]
        [Description("Wood 3")]
        Wood3,

        [EnumMember(Value = "4Wood")]
        [Description("Wood 4")]
        Wood4,

        [EnumMember(Value = "5Wood")]
        [Description("Wood 5")]
        Wood5,

        [EnumMember(Value = "6Wood")]
        [Description("Wood 6")]
        Wood6,

        [EnumMember(Value = "7Wood")]
        [Description("Wood 7")]
        Wood7,

        [EnumMember(Value = "8Wood")]
        [Description("Wood 8")]
        Wood8,

        [EnumMember(Value = "9Wood")]
        [Description("Wood 9")]
        Wood9,

        [EnumMember(Value = "1Hybrid")]
        [Description("Hybrid 1")]
        Hybrid1,

        [EnumMember(Value = "2Hybrid")]
        [Description("Hybrid 2")]
        Hybrid2,

        [EnumMember(Value = "3Hybrid")]
        [Description("Hybrid 3")]
        Hybrid3,

        [EnumMember(Value = "4Hybrid")]
        [Description("Hybrid 4")]
        Hybrid4,

        [EnumMember(Value = "5Hybrid")]
        [Description("Hybrid 5")]
        Hybrid5,

        [EnumMember(Value = "6Hybrid")]
        [Description("Hybrid 6")]
        Hybrid6,

        [EnumMember(Value = "7Hybrid")]
        [Description("Hybrid 7")]
        Hybrid7,

        [EnumMember(Value = "8Hybrid")]
        [Description("Hybrid 8")]
        Hybrid8,

        [EnumMember(Value = "9Hybrid")]
        [Description("Hybrid 9")]
        Hybrid9,

        [EnumMember(Value = "1Iron")]
        [Description("Iron 1")]
        Iron1,

        [EnumMember(Value = "2Iron")]
        [Description("Iron 2")]
        Iron2,

        [EnumMember(Value = "3Iron")]
        [Description("Iron 3")]
        Iron3,

        [EnumMember(Value = "4Iron")]
        [Description("Iron 4")]
        Iron4,

        [EnumMember(Value = "5Iron")]
        [Description("Iron 5")]
        Iron5,

        [EnumMember(Value = "6Iron")]
        [Description("Iron 6")]
        Iron6,

        [EnumMember(Value = "7Iron")]
        [Description("Iron 7")]
        Iron7,

        [EnumMember(Value = "8Iron")]
        [Description("Iron 8")]
        Iron8,

        [EnumMember(Value = "9Iron")]
        [Description("Iron 9")]
        Iron9,

        /// <summary>
        /// The description is "Pitch", so GetClubByName("Pitch") returns this value. It has no
        /// EnumMember, so serializers that read that attribute fall back to the member name.
        /// </summary>
        [Description("Pitch")]
        PitchingWedge,

        [Description("Sand Wedge")]
        SandWedge,

        [Description("Lob Wedge")]
        LobWedge,

        [EnumMember(Value = "50Wedge")]
        [Description("Wedge 50")]
        Wedge50,

        [EnumMember(Value = "52Wedge")]
        [Description("Wedge 52")]
        Wedge52,

        [EnumMember(Value = "54Wedge")]
        [Description("Wedge 54")]
        Wedge54,

        [EnumMember(Value = "56Wedge")]
        [Description("Wedge 56")]
        Wedge56,

        [EnumMember(Value = "58Wedge")]
        [Description("Wedge 58")]
        Wedge58,

        [EnumMember(Value = "60Wedge")]
        [Description("Wedge 60")]
        Wedge60,

        [EnumMember(Value = "Putter")]
        [Description("Putter")]
        Putter,
    }

    public static class ClubTypeExt
    {
        public static string GetClubName(this ClubType clubType)
        {
            var attribute = typeof(ClubType).GetMember(ClubType.GetName(typeof(ClubType), clubType)).First().GetCustomAttributes(true).OfType<DescriptionAttribute>().First();

            return attribute.Description;
        }

        public static ClubType GetClubByName(string name)
        {
            // These aliases are checked before the attribute lookup because no member describes
            // them: "Wedge 48" becomes PitchingWedge, and "Wedge 62" or "Wedge 64" become Wedge60.
            if (name == "Wedge 48")
            {
                return ClubType.PitchingWedge;
            }
            if (name == "Wedge 62" || name == "Wedge 64")
            {
                return ClubType.Wedge60;
            }

            // For example, "Iron 7" matches Iron7's description, and "Iron7" falls through as a
            // member name; both parse to Iron7. An EnumMember text such as "3Iron" matches neither
            // and makes Enum.Parse throw. A purely numeric string is parsed as the underlying
            // value.
            return (ClubType)ClubType.Parse(typeof(ClubType), typeof(ClubType).GetMembers().FirstOrDefault(m => m.GetCustomAttributes(true).OfType<DescriptionAttribute>().Any(attr => attr.Description == name))?.Name ?? name);
        }
    }
}
