/*
 * Carries tooltip text, set through the constructor or as the named Text property.
 */
using System;

namespace ValnoDor.Models.Helpers
{
    public class TooltipAttribute : Attribute
    {
        public string Text { get; set; }

        public TooltipAttribute() { }

        public TooltipAttribute(string text)
        {
            Text = text;
        }
    }
}
