/*
 * Returns the text of a DescriptionAttribute on an enum member, and falls back to ToString when no
 * member or attribute is found.
 */
using System.ComponentModel;
using System.Reflection;

namespace ValnoDor.Models.Helpers
{
    public static class HelpersExt
    {
        public static string GetDescription<T>(this T en)
        {
            // The lookup uses the ToString text, so a combined flags value such as "A, B" matches
            // no member and returns that text. A null argument throws here.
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
