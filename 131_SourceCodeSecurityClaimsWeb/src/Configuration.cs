/*
 * Loads the "sourceCode.identityModel" configuration section once and exposes two of its settings
 * through static properties. The static constructor reads the section and falls back to a built-in
 * default when the section is absent, so callers never see a null configuration. MapToWindows and
 * IsReferenceMode read from that single cached instance, so changes to the config file after it is
 * read are not picked up. The nested element and collection types define the XML shape: a
 * map-to-windows element holds included and excluded rule collections keyed by rule name, and each
 * rule holds claim collections keyed by claim type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    ///     Configuration section for the identity model
    /// </summary>
    public class Configuration : ConfigurationSection
    {
        /// <summary>
        ///     Static constructor
        /// </summary>
        static Configuration()
        {
            // GetSection returns null when the section is not declared, and the cast passes null
            // through. A section of another type would throw here, and that would surface as a
            // type initializer exception on first use of any static member.
            Configuration current = (Configuration)ConfigurationManager.GetSection(@"sourceCode.identityModel");

            // The fallback keeps MapToWindows and IsReferenceMode from ever dereferencing a null
            // Current.
            Current = current ?? Default;
        }

        /// <summary>
        /// A new instance is built on every read, but the static constructor reads it only once.
        /// </summary>
        private static Configuration Default
        {
            get
            {
                var result = new Configuration();
                // The private setter writes the same indexer slot that the config system would
                // fill from the isReferenceMode attribute.
                result.IsReferenceModeInternal = true;

                // Mapping is enabled with two included rules and no excluded rules; the
                // element-level UpnClaims is left unset, so only the per-rule UpnClaims carry
                // values.
                var mapToWindows =
                    new MapToWindowsConfigurationElement
                    {
                        Enabled = true,
                        Included = new ClaimRuleCollection(
                        new[]
                        {
                            new ClaimRuleElement
                            {
                                // Rule names are the collection key, so each rule in one
                                // collection needs a distinct name.
                                Name = "WindowsSTS",
                                ClaimsToMatch = new ClaimCollection(
                                new[]
                                {
                                    new ClaimElement {ClaimType = @"http://schemas.microsoft.com/identity/claims/identityprovider", ClaimValue = "WindowsSTS"}
                                }),
                                UpnClaims = new ClaimCollection(
                                new[]
                                {
                                    new ClaimElement {ClaimType = @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn"},
                                })
                            },
                            new ClaimRuleElement
                            {
                                Name = "FormsSTS-CALRELIO",
                                ClaimsToMatch = new ClaimCollection(
                                new[]
                                {
                                    new ClaimElement {ClaimType = @"http://schemas.microsoft.com/identity/claims/identityprovider", ClaimValue = "FormsSTS"},
                                    new ClaimElement {ClaimType = @"http://schemas.k2.com/identity/claims/securitylabelname", ClaimValue = "CALRELIO"}
                                }),
                                UpnClaims = new ClaimCollection(
                                new[]
                                {
                                    new ClaimElement {ClaimType = @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn"},
                                }),
                            }
                        }),
                        Excluded = new ClaimRuleCollection()
                    };

                // Assigning through the private property stores the element under the
                // "mapToWindows" key, the same slot the XML loader would fill.
                result.MapToWindowsInternal = mapToWindows;
                return result;
            }
        }

        /// <summary>
        ///     Gets the current configuration
        /// </summary>
        private static Configuration Current { get; set; }

        /// <summary>
        ///    Gets the map to windows configuration
        /// </summary>
        public static MapToWindowsConfigurationElement MapToWindows => Current.MapToWindowsInternal;


        /// <summary>
        ///     Indicates whether pass-by-reference mode is enabled
        /// </summary>
        public static bool IsReferenceMode => Current.IsReferenceModeInternal;

        #region Configuration Sections/Elements

        /// <summary>
        /// DefaultValue is given as a string and converted to bool by the config system, so an
        /// omitted attribute reads as true.
        /// </summary>
        [ConfigurationProperty("isReferenceMode", DefaultValue = "true", IsRequired = false)]
        private bool IsReferenceModeInternal
        {
            // The indexer returns the converted value, or the default when the attribute is
            // missing, so the cast does not see null.
            get => (bool)this["isReferenceMode"];
            set => this["isReferenceMode"] = value;
        }

        /// <summary>
        /// No DefaultValue is given, so when the XML has no mapToWindows element the indexer
        /// returns an element with its own defaults.
        /// </summary>
        [ConfigurationProperty("mapToWindows")]
        private MapToWindowsConfigurationElement MapToWindowsInternal
        {
            get => (MapToWindowsConfigurationElement)this["mapToWindows"];
            set => this["mapToWindows"] = value;
        }

        #region classes

        /// <summary>
        /// Maps to the mapToWindows XML element; Enabled defaults to true, and the three
        /// collections appear as named child elements.
        /// </summary>
        public class MapToWindowsConfigurationElement : ConfigurationElement
        {
            [ConfigurationProperty("enabled", DefaultValue = "true", IsRequired = false)]
            public bool Enabled
            {
                get => (bool)this["enabled"];
                set => this["enabled"] = value;
            }

            /// <summary>
            /// IsDefaultCollection = false means the rules sit inside an explicit "included" child
            /// element rather than directly under mapToWindows.
            /// </summary>
            [ConfigurationProperty("included", IsDefaultCollection = false), ConfigurationCollection(typeof(ClaimRuleCollection))]
            public ClaimRuleCollection Included
            {
                get => (ClaimRuleCollection)this["included"];
                set => this["included"] = value;
            }

            [ConfigurationProperty("excluded", IsDefaultCollection = false), ConfigurationCollection(typeof(ClaimRuleCollection))]
            public ClaimRuleCollection Excluded
            {
                get => (ClaimRuleCollection)this["excluded"];
                set => this["excluded"] = value;
            }

            [ConfigurationProperty("upnClaims", IsDefaultCollection = false), ConfigurationCollection(typeof(ClaimCollection))]
            public ClaimCollection UpnClaims
            {
                get => (ClaimCollection)this["upnClaims"];
                set => this["upnClaims"] = value;
            }
        }

        /// <summary>
        /// Holds rule elements keyed by their Name; the config system uses the two overrides below
        /// to build and index entries read from XML.
        /// </summary>
        public class ClaimRuleCollection : ConfigurationElementCollection
        {
            /// <summary>
            /// The configuration system needs a parameterless constructor to create the collection
            /// while parsing XML.
            /// </summary>
            public ClaimRuleCollection()
            {
            }

            /// <summary>
            /// Seeds the collection in code, as Default does; a null sequence is rejected up front
            /// rather than failing inside the loop.
            /// </summary>
            public ClaimRuleCollection(IEnumerable<ClaimRuleElement> members)
            {
                if (members == null)
                {
                    throw new ArgumentNullException(nameof(members));
                }

                foreach (ClaimRuleElement rule in members)
                {
                    this.BaseAdd(rule);
                }
            }

            /// <summary>
            /// Called by the config system once for each entry element it parses, before it fills
            /// in that entry's attributes.
            /// </summary>
            protected override ConfigurationElement CreateNewElement() => new ClaimRuleElement();

            /// <summary>
            /// The "as" cast yields null for any other element type, so the Name access would then
            /// throw a NullReferenceException.
            /// </summary>
            protected override object GetElementKey(ConfigurationElement element) => (element as ClaimRuleElement).Name;
        }

        /// <summary>
        /// Pairs a set of claims to match with the claims that supply the UPN; Name is both
        /// required and the collection key.
        /// </summary>
        public class ClaimRuleElement : ConfigurationElement
        {
            #region Identity Attributes

            [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
            public string Name
            {
                get => this["name"] as string;
                set => this["name"] = value;
            }

            #endregion

            [ConfigurationProperty("claimsToMatch", IsDefaultCollection = false), ConfigurationCollection(typeof(ClaimCollection))]
            public ClaimCollection ClaimsToMatch
            {
                get => (ClaimCollection)this["claimsToMatch"];
                set => this["claimsToMatch"] = value;
            }

            [ConfigurationProperty("upnClaims", IsDefaultCollection = false), ConfigurationCollection(typeof(ClaimCollection))]
            public ClaimCollection UpnClaims
            {
                get => (ClaimCollection)this["upnClaims"];
                set => this["upnClaims"] = value;
            }
        }

        /// <summary>
        /// Entries are keyed by ClaimType, so two entries with the same type in one collection
        /// share a key.
        /// </summary>
        public class ClaimCollection : ConfigurationElementCollection
        {
            public ClaimCollection()
            {
            }

            public ClaimCollection(IEnumerable<ClaimElement> members)
            {
                if (members == null)
                {
                    throw new ArgumentNullException(nameof(members));
                }

                foreach (ClaimElement rule in members)
                {
                    this.BaseAdd(rule);
                }
            }

            protected override ConfigurationElement CreateNewElement() => new ClaimElement();

            /// <summary>
            /// Keying on ClaimType makes it the identity of an entry; ClaimValue, Issuer and the
            /// other attributes are not part of the key.
            /// </summary>
            protected override object GetElementKey(ConfigurationElement element) => (element as ClaimElement).ClaimType;
        }

        /// <summary>
        /// Only claimType is required; value, issuer, original issuer and subject are optional
        /// attributes.
        /// </summary>
        public class ClaimElement : ConfigurationElement
        {
            [ConfigurationProperty("claimType", IsRequired = true)]
            public string ClaimType
            {
                get => this["claimType"] as string;
                set => this["claimType"] = value;
            }

            [ConfigurationProperty("claimValue", IsRequired = false)]
            public string ClaimValue
            {
                get => this["claimValue"] as string;
                set => this["claimValue"] = value;
            }

            [ConfigurationProperty("issuer", IsRequired = false)]
            public string Issuer
            {
                get => this["issuer"] as string;
                set => this["issuer"] = value;
            }

            [ConfigurationProperty("originalIssuer", IsRequired = false)]
            public string OriginalIssuer
            {
                get => this["originalIssuer"] as string;
                set => this["originalIssuer"] = value;
            }

            [ConfigurationProperty("subject", IsRequired = false)]
            public string Subject
            {
                get => this["subject"] as string;
                set => this["subject"] = value;
            }
        }

        #endregion

        #endregion
    }
}
