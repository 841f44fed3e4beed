/*
 * Turns one directory attribute name and value into an IdentityProperty for a user or a group.
 * Create validates the name and type and resets the builder, WithValue sets the value fluently,
 * and Build looks the name up in the user or group table to choose the CoreProperty flags before
 * creating the property under the supplied k2PropertyName. Once Build has run, WithValue throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Providers.AAD.Parse;

namespace SourceCode.Sync.Providers.AAD.Builder
{
    [DebuggerDisplay("{Name}")]
    internal sealed class PropertyBuilder
    {
        private bool _isBuilt;
        /// <summary>
        /// Lookups use the default case-sensitive comparer, so attribute names must match exactly;
        /// description and jobTitle both map to Description.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, CoreProperty> s_userCoreProperties =
            new Dictionary<string, CoreProperty>()
            {
                ["description"] = CoreProperty.Description,
                ["givenName"] = CoreProperty.FirstName,
                ["surname"] = CoreProperty.LastName,
                ["displayName"] = CoreProperty.DisplayName,
                ["jobTitle"] = CoreProperty.Description,
                ["department"] = CoreProperty.Department,
                ["mail"] = CoreProperty.Email,
                ["telephoneNumber"] = CoreProperty.PhoneNumber,
                ["mobile"] = CoreProperty.MobileNumber,
                ["sipProxyAddress"] = CoreProperty.SipAddress,
                ["userPrincipalName"] = CoreProperty.Name,
            };

        /// <summary>
        /// A group's displayName carries both Name and DisplayName flags, so IdentityBuilder treats
        /// it as a core property and, for groups, as the identifier name part.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, CoreProperty> s_groupCoreProperties =
            new Dictionary<string, CoreProperty>()
            {
                ["description"] = CoreProperty.Description,
                ["displayName"] = CoreProperty.Name | CoreProperty.DisplayName,
                ["mail"] = CoreProperty.Email,
            };

        public string Name { get; private set; }
        public object Value { get; private set; }
        public ODataType IdentityODataType { get; private set; }

        public PropertyBuilder WithValue(object value)
        {
            if (_isBuilt)
            {
                InstructionSetBuilder.ThrowReadonly();
            }

            Value = value;
            return this;
        }

        public static PropertyBuilder Create(string name, ODataType identityType)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Only User and Group are accepted; None and Link throw.
            if (identityType != ODataType.User && identityType != ODataType.Group)
            {
                throw new ArgumentException($"Value must equal {ODataType.User} or {ODataType.Group}.", nameof(identityType));
            }

            return new PropertyBuilder().Reset(name, identityType);
        }

        /// <summary>
        /// Name only selects the core property; k2PropertyName is the name the resulting property
        /// carries.
        /// </summary>
        public IdentityProperty Build(string k2PropertyName)
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                throw new ArgumentNullException(nameof(Name));
            }

            if (IdentityODataType != ODataType.User && IdentityODataType != ODataType.Group)
            {
                throw new ArgumentException($"Value must equal {ODataType.User} or {ODataType.Group}.", nameof(IdentityODataType));
            }

            _isBuilt = true;
            CoreProperty coreProperty;
            switch (IdentityODataType)
            {
                // TryGetValue leaves coreProperty at the enum's default value when the name is not
                // in the table.
                case ODataType.User: s_userCoreProperties.TryGetValue(Name, out coreProperty); break;
                case ODataType.Group: s_groupCoreProperties.TryGetValue(Name, out coreProperty); break;
                // Unreachable after the type check above; it only satisfies definite assignment.
                default: coreProperty = CoreProperty.None; break;
            }

            return IdentityProperty.Create(coreProperty, k2PropertyName, Value);
        }
        /// <summary>
        /// Private so that instances come only from Create; clears Value and the built flag so the
        /// object starts fresh.
        /// </summary>
        private PropertyBuilder Reset(string name, ODataType identityType)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
            IdentityODataType = identityType;
            Value = default;

            _isBuilt = false;

            return this;
        }
    }
}
