/*
 * Wraps an attribute descriptor with the extra facts a patch needs about the attribute's shape.
 * One constructor resolves the attribute by its JSON name inside a parent type; the other wraps a
 * descriptor that is already built. Both then call InitializeSubAttributeInfo, which inspects the
 * property type to fill the sub-attribute list, the preferred-value flag and the element comparer
 * type. Most properties read straight through to the wrapped descriptor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Resources;
using Newtonsoft.Json.Linq;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Interfaces;
using SourceCode.Models.Scim.Properties;

namespace SourceCode.Models.Scim.Patching
{
    /// <summary>
    /// Provides metadata for an attribute that is part of a given <see cref="ScimResource"/>.
    /// </summary>
    public class AttributeMetadata : IAttributeMetadata
    {
        #region Properties

        #region private fields

        private readonly IAttributeInfo _attributeInfo;
        #endregion private fields

        /// <inheritdoc />
        public string ParentPath { get; }

        /// <inheritdoc />
        public Type ParentType { get; }

        /// <inheritdoc />
        public PropertyInfo PropertyInfo => _attributeInfo.PropertyInfo;

        /// <inheritdoc />
        public Type Type => PropertyInfo.PropertyType;

        /// <inheritdoc />
        public Type ElementType => Type.GetElementType();

        /// <inheritdoc />
        public Type ElementJTokenComparerType { get; private set; } = null!;

        /// <inheritdoc />
        public bool ElementTypeSupportsPreferedValue { get; private set; }

        /// <inheritdoc />
        public string CanonicalizedPath => _attributeInfo.CanonicalizedPath;

        /// <inheritdoc />
        public bool Required => _attributeInfo.Required;

        /// <inheritdoc />
        public PropertyMutability Mutability => _attributeInfo.Mutability;

        /// <inheritdoc />
        public List<IAttributeInfo> SubAttributeInfo { get; private set; } = null!;

        #endregion Properties

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeMetadata"/> class.
        /// </summary>
        public AttributeMetadata(Type parentType, string parentPath, string path)
        {
            // Whitespace-only arguments are rejected with ArgumentNullException, just like null
            // ones.
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (String.IsNullOrWhiteSpace(parentPath))
            {
                throw new ArgumentNullException(nameof(parentPath));
            }

            ParentType = parentType ?? throw new ArgumentNullException(nameof(parentType));
            ParentPath = parentPath;
            // path must be a single JSON attribute name declared directly on parentType; case is
            // ignored in the match.
            _attributeInfo = AttributeInfo.GetAttributeInfoFromPath(parentType, path);
            if (_attributeInfo == null)
            {
                throw new ScimModelException("The target attribute does not belong to schema. Attribute: '" + path + "'", HttpStatusCode.BadRequest, ScimErrorKind.InvalidPath);
            }

            InitializeSubAttributeInfo();
        }

        /// <summary>
        /// ParentType is copied from the descriptor, and this constructor leaves ParentPath unset.
        /// </summary>
        public AttributeMetadata(IAttributeInfo attributeInfo)
        {
            _attributeInfo = attributeInfo ?? throw new ArgumentNullException(nameof(attributeInfo));
            ParentType = _attributeInfo.ParentType;
            InitializeSubAttributeInfo();
        }

        /// <summary>
        /// Only arrays have an element type here, because Type.GetElementType returns null for
        /// generic collections. A List&lt;T&gt; property therefore takes the second branch and is
        /// described by the list type's own properties.
        /// </summary>
        private void InitializeSubAttributeInfo()
        {
            if (ElementType != null)
            {
                // GetInterface looks the interface up by its simple name, so any implemented
                // interface named ISupportPreferredValue sets the flag, whatever its namespace.
                if (ElementType.GetInterface("ISupportPreferredValue") != null)
                {
                    ElementTypeSupportsPreferedValue = true;
                }

                SubAttributeInfo = AttributeInfo.GetAttributeInfos(ElementType);
                // This is null when the element class has no ObjectMetadataAttribute, even though
                // the property is declared non-nullable.
                ElementJTokenComparerType = AttributeInfo.GetJTokenEqualityComparerType(ElementType)!;
            }
            else if (!Type.IsValueType && Type != typeof(string))
            {
                // A complex single-valued attribute gets its own properties as sub-attributes. For
                // value types and strings neither branch runs, so SubAttributeInfo and
                // ElementJTokenComparerType stay null.
                SubAttributeInfo = AttributeInfo.GetAttributeInfos(Type);
            }
        }

        #endregion Ctor

        /// <inheritdoc />
        public override string ToString()
        {
            // For example, parent path "members" and canonical name "value" give "members.value".
            return ParentPath + "." + CanonicalizedPath;
        }
    }
}
