using System;

namespace SelviVel.InternalLogic.Attributes
{
    /// <summary>
    /// Names a property of the message envelope that is copied into the payload object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    internal class InheritsPropertyAttribute : Attribute
    {
        public InheritsPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
