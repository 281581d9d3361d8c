/*
 * Reads plate dimensions and sensor spacing stored as attributes on ForcePlateType enum members,
 * and builds display names from the member names. Each lookup finds the enum member by its name
 * through reflection. When the member or its attribute is missing, the lookup falls back to fixed
 * default sizes.
 */
using System;
using System.Linq;

namespace ValnoDor.Models
{
    public class ForcePlateSizeAttribute : Attribute
    {
        /// <summary>
        /// These defaults apply to any property an attribute usage does not set, and they match the
        /// fallbacks used in the helper methods.
        /// </summary>
        private double _sizeX = 300;
        private double _sizeY = 500;
        private double _sensorSpacingX = 220;
        private double _sensorSpacingY = 420;

        public bool IsTypeGroup { get; set; }

        public double SizeX
        {
            get { return _sizeX; }
            set { _sizeX = value; }
        }

        public double SizeY
        {
            get { return _sizeY; }
            set { _sizeY = value; }
        }

        public double SensorSpacingX
        {
            get { return _sensorSpacingX; }
            set { _sensorSpacingX = value; }
        }

        public double SensorSpacingY
        {
            get { return _sensorSpacingY; }
            set { _sensorSpacingY = value; }
        }

    }

    public static class ForcePlateTypeHelper
    {
        /// <summary>
        /// Composite format string with placeholders {0}–{5}: {0} type, {1} and {2} dimensions, {3}
        /// and {4} spacing on X and Y; callers must pass arguments in that order.
        /// </summary>
        public const string DefaultDescription = "Kistler {5} of type {0}, " +
                                                "\nDimensions: {1} x {2} mm, " +
                                                "\nSensor spacing:" +
                                                "\n • X axis: {3} mm" +
                                                "\n • Y axis: {4} mm";

        /// <summary>
        /// Returns false only when the value is not a named member; the out values are filled in
        /// every case.
        /// </summary>
        public static bool GetSize(this ForcePlateType forcePlateType, out double sizeX, out double sizeY)
        {
            // An undefined value, such as a cast integer, prints as a number, so GetMember returns
            // an empty array and the method falls through to the defaults.
            var memInfo = typeof(ForcePlateType).GetMember(forcePlateType.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                // A named member without the attribute gives a null attr, so the defaults apply
                // but the method still returns true.
                var attr = (ForcePlateSizeAttribute)memInfo[0].GetCustomAttributes(typeof(ForcePlateSizeAttribute), false).FirstOrDefault();
                sizeX = attr?.SizeX ?? 300;
                sizeY = attr?.SizeY ?? 500;
                return true;
            }
            sizeX = 300;
            sizeY = 500;
            return false;
        }
        /// <param name="cleanName">If true, the name will contain only the type number, also for sensor groups</param>
        public static string GetName(this ForcePlateType forcePlateType, bool cleanName = false)
        {
            // Strips the prefix text; a remainder with underscores counts as a group. For example,
            // "_1234_" gives "Type group 1234", or "1234" with cleanName, while "5678" gives "Type
            // 5678". Trim removes underscores only at the ends.
            string name = forcePlateType.ToString().Replace("Kistler", "");
            if (!cleanName)
            {
                return "Type " + (name.Contains("_") ? "group " + name.Trim('_') : name);
            }
            return name.Trim('_');
        }

        /// <summary>
        /// Same lookup and true/false rule as the two-value overload, with spacing added.
        /// </summary>
        public static bool GetSize(this ForcePlateType forcePlateType, out double sizeX, out double sizeY, out double spacingX, out double spacingY)
        {
            var memInfo = typeof(ForcePlateType).GetMember(forcePlateType.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                ForcePlateSizeAttribute attr = (ForcePlateSizeAttribute)memInfo[0].GetCustomAttributes(typeof(ForcePlateSizeAttribute), false).FirstOrDefault();
                sizeX = attr?.SizeX ?? 300;
                sizeY = attr?.SizeY ?? 500;
                spacingX = attr?.SensorSpacingX ?? 220;
                spacingY = attr?.SensorSpacingY ?? 420;
                return true;
            }
            sizeX = 300;
            sizeY = 500;
            spacingX = 220;
            spacingY = 420;
            return false;
        }

        /// <summary>
        /// Spacing-only form of the same lookup; it falls back to 220 by 420.
        /// </summary>
        public static bool GetSensorSpacing(this ForcePlateType forcePlateType, out double spacingX, out double spacingY)
        {
            var memInfo = typeof(ForcePlateType).GetMember(forcePlateType.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                ForcePlateSizeAttribute attr = (ForcePlateSizeAttribute)memInfo[0].GetCustomAttributes(typeof(ForcePlateSizeAttribute), false).FirstOrDefault();
                spacingX = attr?.SensorSpacingX ?? 220;
                spacingY = attr?.SensorSpacingY ?? 420;
                return true;
            }
            spacingX = 220;
            spacingY = 420;
            return false;
        }

        /// <summary>
        /// Returns the value of the member's first DefaultValueAttribute, which may be of any type
        /// or null. Without one it returns the member's name, or its number when the value is
        /// undefined.
        /// </summary>
        public static object GetDefaultValue(ForcePlateType en)
        {
            var memInfo = en.GetType().GetMember(en.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DefaultValueAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    //return with first item in attribute collection.
                    return ((System.ComponentModel.DefaultValueAttribute)attrs[0]).Value;
                }
            }
            return en.ToString();
        }
    }
}
