/*
 * Annotates model properties with schema metadata: mutability, whether a value is required, JSON
 * type, when it is returned, which resource types it may reference, a description, whether it is
 * multi-valued or case-exact, its uniqueness and any canonical values. The attribute only holds
 * these values. Code that wants them must read them back from a property's custom attributes by
 * reflection.
 */
using SourceCode.Models.Scim.Enums;
using System;

namespace SourceCode.Models.Scim.Attributes
{
    /// <summary>
    /// Returned is the only member given an explicit default. The other enum members start at their
    /// first value: Mutability is ReadOnly, Type is NotSet and Uniqueness is none. The arrays start
    /// as null, not empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class PropertyMetadataAttribute : Attribute
    {
        /// <summary>
        /// Mutability of the property
        /// </summary>
        public PropertyMutability Mutability { get; set; }

        /// <summary>
        /// Whether property is required
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// JSON Type of the property.
        /// </summary>
		public PropertyType Type { get; set; }

        /// <summary>
        /// Determines when the attribute is returned, e.g. during GETs is defined by the SP
        /// </summary>
		public PropertyReturned Returned { get; set; } = PropertyReturned.@default;

        /// <summary>
        /// Specifies the resource types that can be referenced.
        /// </summary>
		public string[] ReferenceTypes { get; set; }

        /// <summary>
        /// Description of the property.
        /// </summary>
		public string Description { get; set; }

        /// <summary>
        /// Whether property is mutli value.
        /// </summary>
        public bool MultiValued { get; set; }

        /// <summary>
        /// Whether the property has case exact constraints.
        /// </summary>
        public bool CaseExact { get; set; }

        /// <summary>
        /// Determins Uniquness of attribute.
        /// </summary>
        public PropertyUniqueness Uniqueness { get; set; }

        /// <summary>
        /// Any canonical values.
        /// </summary>
        public string[] CanonicalValues { get; set; }
    }
}
