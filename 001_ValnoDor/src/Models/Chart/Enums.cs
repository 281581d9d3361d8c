/*
 * Chart quantities are listed once in AllTypes and again split into group enums whose explicit
 * values equal each member's position in AllTypes. Because of that, the integer of an AllTypes
 * value identifies the group that contains it. GetAncestorType finds that group, GetChartType
 * turns the group's name into a ChartType, and GetDescription gives display text from Description
 * attributes.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace ValnoDor.Models.Chart
{
    public class Enums
    {
        /// <summary>
        /// Members take implicit values 0 to 15 in declaration order; the group enums below must
        /// keep the same numbers, for example CoFX is 7 in both AllTypes and Friction.
        /// </summary>
        public enum AllTypes
        {
            [Description("Fx (Ant.-Pos.)")]
            Fx,
            [Description("Fy (Lateral)")]
            Fy,
            [Description("Fz (Vertical)")]
            Fz,
            [Description("Tz (Vertical)")]
            Tz,
            [Description("Mx (Ant.-Pos.)")]
            Mx,
            [Description("My (Lateral)")]
            My,
            [Description("Mz (Vertical)")]
            Mz,
            [Description("CoF X (Ant.-Pos.)")]
            CoFX,
            [Description("CoF Y (Lateral)")]
            CoFY,
            [Description("CoF XY")]
            CoFXY,
            [Description("Vel X (Ant.-Pos.)")]
            VelocityX,
            [Description("Vel Y (Lateral)")]
            VelocityY,
            [Description("Vel XY")]
            VelocityXY,
            [Description("Acc X (Ant.-Pos.)")]
            AccelerationX,
            [Description("Acc Y (Lateral)")]
            AccelerationY,
            [Description("Acc XY")]
            AccelerationXY
        }
        public enum Forces
        {
            [Description("Fx (Ant.-Pos.)")]
            Fx = 0,
            [Description("Fy (Lateral)")]
            Fy = 1,
            [Description("Fz (Vertical)")]
            Fz = 2
        }
        public enum Torques
        {
            [Description("Tz (Vertical)")]
            Tz = 3
        }
        public enum Momentum
        {
            [Description("Mx (Ant.-Pos.)")]
            Mx = 4,
            [Description("My (Lateral)")]
            My = 5,
            [Description("Mz (Vertical)")]
            Mz = 6
        }
        public enum Friction
        {
            [Description("CoF X (Ant.-Pos.)")]
            CoFX = 7,
            [Description("CoF Y (Lateral)")]
            CoFY = 8,
            [Description("CoF XY")]
            CoFXY = 9,
        }
        public enum CenterOfPressure
        {
            [Description("Vel X (Ant.-Pos.)")]
            VelocityX = 10,
            [Description("Vel Y (Lateral)")]
            VelocityY = 11,
            [Description("Vel XY")]
            VelocityXY = 12,
            [Description("Acc X (Ant.-Pos.)")]
            AccelerationX = 13,
            [Description("Acc Y (Lateral)")]
            AccelerationY = 14,
            [Description("Acc XY")]
            AccelerationXY = 15,
        }
        /// <summary>
        /// Its values 0 to 2 overlap those of Forces, which is why GetAncestorType excludes it.
        /// Left displays as "Lead", and Total, having no Description, displays as "Total".
        /// </summary>
        public enum Series
        {
            [Description("Lead")]
            Left = 0,
            [Description("Trail")]
            Right = 1,
            Total = 2
        }

        public enum QuadrantTypes
        {
            [Description("Camera")]
            Camera,
            [Description("2D Chart")]
            FeetPosition,
            [Description("3D Chart")]
            Overview3D,
            [Description("SyvaTro")]
            Syvatro
        }

        /// <summary>
        /// Keeps nested enums other than AllTypes and Series and returns the first whose defined
        /// values include the integer of value. For example, CoFY (8) yields Friction. First throws
        /// InvalidOperationException when no enum matches.
        /// </summary>
        public static Type GetAncestorType(AllTypes value) =>
            typeof(Enums).GetNestedTypes()
                         .Where(x => x.IsEnum && x != typeof(AllTypes) && x != typeof(Series))
                         .First(x => Enum.IsDefined(x, (int)value));

        /// <summary>
        /// Unboxes value as AllTypes before the lookup.
        /// </summary>
        public static Type GetAncestorType(object value) => GetAncestorType((AllTypes)value);

        /// <summary>
        /// The group's type name is parsed as a ChartType member, so Enum.Parse throws when
        /// ChartType has no member of that name.
        /// </summary>
        public static ChartType GetChartType(object value)
        {
            Type ancestor = GetAncestorType(value);
            return (ChartType)Enum.Parse(typeof(ChartType), ancestor.Name);
        }

        /// <summary>
        /// Looks up the member named by ToString and returns its first Description. A value with no
        /// attribute, or one that matches no single member, falls back to ToString. Calling with
        /// null throws at GetType.
        /// </summary>
        public static string GetDescription<T>(T en)
        {
            var memInfo = en.GetType().GetMember(en.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }
            return en.ToString();
        }
    }
}
