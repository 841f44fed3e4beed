/*
 * Describes one model attribute found by reflection: its property, parent and value types, name,
 * canonical path, mutability and whether it is required.
 */
using SourceCode.Models.Scim.Enums;
using System;
using System.Reflection;

namespace SourceCode.Models.Scim.Interfaces
{
    public interface IAttributeInfo
    {
        PropertyMutability Mutability { get; set; }
        bool Required { get; set; }
        string CanonicalizedPath { get; set; }
        string Name { get; set; }
        PropertyInfo PropertyInfo { get; set; }
        Type ParentType { get; set; }
        Type Type { get; set; }
    }
}
