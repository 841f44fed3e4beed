/*
 * Attaches a Type, JsonEqualityComparer, to a class, and subclasses inherit it because Inherited
 * is true.
 */
using SourceCode.Models.Scim.Interfaces;
using System;

namespace SourceCode.Models.Scim.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ObjectMetadataAttribute : Attribute
    {
        public Type JsonEqualityComparer { get; set; }
    }
}
