/*
 * Extends Required so that a property becomes optional while another property of the same object
 * holds a given value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ValnoDor.Models.Helpers
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SetOptionalIfEqualAttribute : RequiredAttribute
    {
        /// <summary>
        /// Value wich mean the property is optional.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Name of the property we check the value in.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Returning true makes validation call the overload that receives the context, which
        /// IsValid needs to reach the object instance.
        /// </summary>
        public override bool RequiresValidationContext => true;

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The property named by PropertyName is looked up as a public instance property of the
            // validated object's runtime type. A name that matches nothing throws instead of
            // failing validation.
            PropertyInfo property = validationContext.ObjectType.GetProperty(PropertyName);

            if (property == null)
                throw new ArgumentException(string.Format("Cannot find property {0} in type {1}",
                    PropertyName, validationContext.ObjectType));

            // object.Equals compares boxed values by value, so with Value = false a property
            // holding false makes this one optional and returns success. Any other value falls
            // through to the usual required check.
            if (Equals(property.GetValue(validationContext.ObjectInstance), Value))
                return null;

            return base.IsValid(value, validationContext);
        }
    }
}
