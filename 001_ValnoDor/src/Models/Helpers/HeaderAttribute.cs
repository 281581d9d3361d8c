/*
 * Marks a property as an HTTP header name. Because it derives from RequiredAttribute, the marked
 * property is also validated as required, which rejects null, empty or whitespace strings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValnoDor.Models.Helpers
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class HeaderAttribute : RequiredAttribute
    {
        public HeaderAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
