using System.Reflection;
using System.Runtime.Serialization;

namespace SelviVel.InternalLogic.Helpers
{
    internal static class JsonHelpers
    {
        /// <summary>
        /// Gives the value an enum member has in JSON: its EnumMember value, else its name.
        /// </summary>
        public static bool TryGetEnumValue<T>(T value, out string result)
        {
            var field = typeof(T).GetField(value.ToString());
            result = field?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? field?.Name;
            return result != null;
        }
    }
}
