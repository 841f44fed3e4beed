/*
 * Marker attribute with no data that can be applied only to properties.
 */
using System;

namespace SourceCode.Models.Scim.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SwaggerIgnoreAttribute : Attribute
    {
    }
}
