/*
 * Marks a property with a header name. Deriving from RequiredAttribute makes data-annotation
 * validation also reject a null or empty value.
 */
using RestSharp.Deserializers;
using System;
using System.ComponentModel.DataAnnotations;

namespace SelviVel.InternalLogic.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal class HeaderAttribute : RequiredAttribute
    {
        public HeaderAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
