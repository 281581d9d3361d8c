/*
 * Marker attribute without members, applicable once to a class.
 */
using System;

namespace ValnoDor.Models.Helpers
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CALDAVIKUnathorizedAttribute : Attribute { }
}
