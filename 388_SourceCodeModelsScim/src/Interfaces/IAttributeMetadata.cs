/*
 * Read-only description of a model attribute and where it sits. It gives the parent path and type,
 * the element type and comparer type for collection elements, whether elements support a preferred
 * value, and the info for its sub-attributes.
 */
using SourceCode.Models.Scim.Enums;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SourceCode.Models.Scim.Interfaces
{
    public interface IAttributeMetadata
    {
        string ParentPath { get; }
        Type ParentType { get; }
        PropertyInfo PropertyInfo { get; }
        Type Type { get; }
        Type ElementType { get; }
        Type ElementJTokenComparerType { get; }
        bool ElementTypeSupportsPreferedValue { get; }
        string CanonicalizedPath { get; }
        bool Required { get; }
        PropertyMutability Mutability { get; }
        List<IAttributeInfo> SubAttributeInfo { get; }
    }
}
