/*
 * Builds attribute descriptors by reflecting over a model type's public instance properties, using
 * Json.NET attributes to decide which properties count as SCIM attributes and what their wire
 * names are. GetAttributeInfos returns one descriptor per eligible property.
 * GetAttributeInfoFromPath returns the first property whose JSON name matches a path. Both go
 * through CreateAttributeInfo, which filters and matches, and then CreateAttributeInfoInternal,
 * which fills the fields and copies the mutability and required flags from
 * PropertyMetadataAttribute. GetJTokenEqualityComparerType separately reads the comparer type that
 * ObjectMetadataAttribute declares on a class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Interfaces;
using SourceCode.Models.Scim.Properties;

namespace SourceCode.Models.Scim.Patching
{
    public class AttributeInfo : IAttributeInfo
    {
        #region Properties

        /// <inheritdoc />
        public PropertyMutability Mutability { get; set; }

        /// <inheritdoc />
        public bool Required { get; set; }

        /// <inheritdoc />
        public string CanonicalizedPath { get; set; }

        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public PropertyInfo PropertyInfo { get; set; }

        /// <inheritdoc />
        public Type ParentType { get; set; }

        /// <inheritdoc />
        public Type Type { get; set; }

        #endregion Properties

        #region Ctor

        /// <summary>
        /// The constructor is protected, so outside code gets instances from the static factory
        /// methods here rather than building them directly.
        /// </summary>
        protected AttributeInfo()
        { }

        #endregion Ctor

        #region Operations

        public static List<IAttributeInfo> GetAttributeInfos(Type parentType)
        {
            if (parentType == null)
            { throw new ArgumentNullException(nameof(parentType)); }

            List<IAttributeInfo> list = new List<IAttributeInfo>();
            // Passing String.Empty with skipAttributeMatch set to true includes every property
            // that has a JsonProperty attribute and no JsonIgnore, in the order reflection returns
            // them.
            foreach (PropertyInfo pitem in parentType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
            {
                IAttributeInfo? info = CreateAttributeInfo(parentType, pitem, String.Empty, true);
                if (info != null)
                {
                    list.Add(info);
                }
            }

            return list;
        }

        public static IAttributeInfo GetAttributeInfoFromPath(Type parentType, string attributePath)
        {
            if (parentType == null)
            { throw new ArgumentNullException(nameof(parentType)); }

            if (attributePath == null)
            { throw new ArgumentNullException(nameof(attributePath)); }

            // The path is matched whole against a single level of properties and case is ignored,
            // so it must be one JSON name such as "userName" on parentType, not a dotted path.
            foreach (PropertyInfo pitem in parentType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
            {
                IAttributeInfo? info = CreateAttributeInfo(parentType, pitem, attributePath, false);
                if (info != null)
                {
                    return info;
                }
            }

            // Reached when no eligible property has that JSON name, so the method never returns
            // null.
            throw ScimPathErrors.InvalidPathException(null, attributePath);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example, a parent type named Group with a property DisplayName yields
            // "Group.DisplayName".
            return ParentType.Name + "." + Name;
        }

        /// <summary>
        /// Creates an IAttributeInfo from a given <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="propertyInfo">The <see cref="PropertyInfo"/> that theganerated <see cref="IAttributeInfo"/> should represent.</param>
        /// <param name="attributePath">The path to the <see cref="PropertyInfo"/> that the <see cref="IAttributeInfo"/> should represent.</param>
        /// <remarks><paramref name="attributePath"/> should be the full path of the parent and target attributes. Comparisons will be done on elements that when serialized an external JSON are not ignored from serialization.</remarks>
        private static IAttributeInfo? CreateAttributeInfo(Type parentType, PropertyInfo propertyInfo, string attributePath, bool skipAttributeMatch)
        {
            #region Attribute checks

            /*
             * Skip the property if it is marked
             * with JsonIgnore.
            */
            if (propertyInfo.GetCustomAttribute<JsonIgnoreAttribute>() != null)
            {
                return null;
            }

            /*
             * Need a way to get the attribute name. Do this
             * with the JsonProperty attribute.
            */
            if (!(propertyInfo.GetCustomAttribute<JsonPropertyAttribute>() is JsonPropertyAttribute jpa))
            {
                return null;
            }

            // JsonIgnore is checked before JsonProperty, so a property carrying both is excluded.
            // A property without JsonProperty is also excluded because it has no wire name to
            // match or store.
            if (!skipAttributeMatch && !jpa.PropertyName.Equals(attributePath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            #endregion Attribute checks

            IAttributeInfo attributeInfo = CreateAttributeInfoInternal(propertyInfo, parentType);
            // CanonicalizedPath takes the casing declared in JsonProperty, not the caller's
            // casing, so a lookup with "USERNAME" stores the attribute's declared name.
            attributeInfo.CanonicalizedPath = jpa.PropertyName;

            return attributeInfo;
        }

        private static IAttributeInfo CreateAttributeInfoInternal(PropertyInfo propertyInfo, Type parentType)
        {
            var attributeInfo = new AttributeInfo
            {
                ParentType = parentType,
                Name = propertyInfo.Name,
                PropertyInfo = propertyInfo,
                Type = propertyInfo.PropertyType,
            };

            // Get metadata
            var metadataAttr = propertyInfo.GetCustomAttribute<PropertyMetadataAttribute>();
            // Without PropertyMetadataAttribute, Mutability keeps the enum's default value and
            // Required stays false.
            if (metadataAttr != null)
            {
                attributeInfo.Mutability = metadataAttr.Mutability;
                attributeInfo.Required = metadataAttr.Required;
            }

            return attributeInfo;
        }

        public static Type? GetJTokenEqualityComparerType(Type type)
        {
            if (type != null)
            {
                // Attribute.GetCustomAttribute also searches the base classes of type, so a
                // comparer declared on a base class is found; a null type or a type without the
                // attribute yields null.
                if (Attribute.GetCustomAttribute(type, typeof(ObjectMetadataAttribute)) is ObjectMetadataAttribute objData)
                {
                    return objData.JsonEqualityComparer;
                }
            }

            return null;
        }

        #endregion Operations
    }
}
