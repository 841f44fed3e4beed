/*
 * Accumulates the properties of a single directory identity and then turns them into the full
 * property list, a core subset and an identifier name. The owning InstructionSetBuilder hands in a
 * counter callback that fires once, when the first property arrives. Build marks the builder as
 * built, after which the IdentityType and Status setters throw. ParseUpn rewrites external user
 * principal names into a plain address form for that identifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Providers.AAD.Builder
{
    [DebuggerDisplay("Count = {PropertyCount} ({IdentityType})")]
    internal sealed class IdentityBuilder
    {
        private const int DefaultPropertyCapacity = 10;
        private readonly Action _increment;
        private readonly object _lock;
        /// <summary>
        /// Keyed by "Name.CoreProperty" with ordinal comparison, so the same name can appear once
        /// for each distinct flag combination.
        /// </summary>
        private readonly Dictionary<string, IdentityProperty> _properties;
        private IdentityStatus? _status;

        private IdentityType? _identityType;
        private bool _isBuilt;

        public IdentityType? IdentityType
        {
            get => _identityType;
            set
            {
                if (_isBuilt)
                {
                    InstructionSetBuilder.ThrowReadonly();
                }

                _identityType = value;
            }
        }

        public IdentityStatus? Status
        {
            get => _status;
            set
            {
                if (_isBuilt)
                {
                    InstructionSetBuilder.ThrowReadonly();
                }

                _status = value;
            }
        }

        public int PropertyCount => _properties.Count;

        internal IdentityBuilder(Action increment)
        {
            _increment = increment ?? throw new ArgumentNullException(nameof(increment));
            _properties = new Dictionary<string, IdentityProperty>(DefaultPropertyCapacity, StringComparer.Ordinal);
            // Add serialises on the dictionary's SyncRoot rather than on a separate object.
            _lock = ((System.Collections.ICollection)_properties).SyncRoot;
        }

        public void Add(IdentityProperty property)
        {
            // For example, name "mail" with CoreProperty.Email gives the key "mail.Email";
            // Dictionary.Add throws ArgumentException if that key is already present.
            var key = $"{property.Name}.{property.CoreProperty}";
            lock (_lock)
            {
                _properties.Add(key, property);
                // The callback runs only on the step from zero to one property, so an identity
                // adds at most one extra count here however many properties it receives.
                if (_properties.Count == 1)
                {
                    _increment();
                }
            }
        }

        public IEnumerable<IdentityProperty> Build(out IEnumerable<IdentityProperty> coreProperties, out string identifierNamePart)
        {
            // From here on the IdentityType and Status setters throw.
            _isBuilt = true;
            identifierNamePart = default;

            // Holds properties flagged Name, DisplayName, Description or Email; a property
            // carrying several of these flags is still added only once.
            var hashSet = new List<IdentityProperty>();
            foreach (var item in _properties.Values)
            {
                if (item.CoreProperty.HasFlag(CoreProperty.Name) || item.CoreProperty.HasFlag(CoreProperty.DisplayName) || item.CoreProperty.HasFlag(CoreProperty.Description) || item.CoreProperty.HasFlag(CoreProperty.Email))
                {
                    hashSet.Add(item);
                }

                // The identifier comes from the UPN, or for groups from a DisplayName-flagged
                // property; if several properties match, the one enumerated last wins.
                if (item.Name.Equals("userPrincipalName", StringComparison.OrdinalIgnoreCase))
                {
                    identifierNamePart = ParseUpn(item.Value.ToString());
                }
                else if (_identityType.Equals(SourceCode.Sync.Identity.Enums.IdentityType.Group) && item.CoreProperty.HasFlag(CoreProperty.DisplayName))
                {
                    identifierNamePart = item.Value?.ToString();
                }
            }

            coreProperties = hashSet;
            return _properties.Values;
        }

        internal static string ParseUpn(string userPrincipalName)
        {
            var output = userPrincipalName.ToLower();

            if (output.Contains("#ext#"))
            {
                var splitStep1 = output.Replace("#ext#", "").Replace("live.com#", "").Split('@');
                if (splitStep1.Length > 1)
                {
                    var splitStep2 = splitStep1.GetValue(0).ToString().Split('_');
                    if (splitStep2.Length > 2)
                    {
                        var sb = new System.Text.StringBuilder();
                        for (var i = 0; i < splitStep2.Length - 1; i++)
                        {
                            sb.Append(splitStep2[i]);
                            sb.Append("_");
                        }

                        // Substring drops the trailing '_' appended after the last joined segment.
                        output = sb.ToString().Substring(0, sb.Length - 1) + "@" + splitStep2[splitStep2.Length - 1];
                    }
                    else
                    {
                        output = splitStep1.GetValue(0).ToString().Replace("_", "@");
                    }
                }
            }
            return output;
        }
    }
}
