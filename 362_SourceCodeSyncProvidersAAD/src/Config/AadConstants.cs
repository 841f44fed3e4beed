/*
 * Holds the string constants and small configuration types for a provider that reads users and
 * groups from the Azure AD Graph service. The user and group MapK2PropertiesToAAD methods turn
 * caller property names into a table keyed by Graph property name. Each one lowercases the caller
 * names, matches them against known names and, through AddMappingProperty, collects the original
 * spellings under the Graph name they map to. The user and group Default lists seed
 * AadRequestConfig.Default, which the AadRequestConfig constructor falls back to when it is given
 * a null or empty list. AadServiceConfig checks and holds the host, API version and resource
 * principal id. The Config and Http classes hold setting names, header names and query text as
 * plain constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Sync.Providers.AAD.Config
{
    /// <summary>
    /// Groups string constants by area in nested classes, next to the shared helper that both
    /// mapping methods use to build their results.
    /// </summary>
    public static class AadConstants
    {
        /// <summary>
        /// Records a name that maps to itself: the same string is used as the Graph key and as the
        /// entry stored in its set.
        /// </summary>
        internal static void AddMappingProperty(
            string aadPropertyName,
            Dictionary<string, HashSet<string>> propertyCollection)
        {
            AddMappingProperty(aadPropertyName, aadPropertyName, propertyCollection);
        }

        /// <summary>
        /// Records that k2PropertyName maps to aadPropertyName, so every caller name that maps to
        /// one Graph name ends up in a single set. Keys are compared with the dictionary's own
        /// comparer, which is the default case-sensitive one for the dictionaries the mapping
        /// methods create. Adding a name that is already in the set changes nothing. Example:
        /// adding ("userPrincipalName", "Name") and then ("userPrincipalName", "UserPrincipalName")
        /// gives one key whose set is {"Name", "UserPrincipalName"}.
        /// </summary>
        internal static void AddMappingProperty(
            string aadPropertyName,
            string k2PropertyName,
            Dictionary<string, HashSet<string>> propertyCollection)
        {
            if (propertyCollection == null)
            {
                propertyCollection = new Dictionary<string, HashSet<string>>();
            }

            if (propertyCollection.ContainsKey(aadPropertyName))
            {
                propertyCollection[aadPropertyName].Add(k2PropertyName);
            }
            else
            {
                propertyCollection.Add(aadPropertyName, new HashSet<string>() {k2PropertyName});
            }
        }

        /// <summary>
        /// Each field pairs a setting name, held in Key, with a string held in Value, so one field
        /// carries both the name to look up and the value that goes with it.
        /// </summary>
        public static class Graph
        {
            public static readonly KeyValuePair<string, string> ApiVersion =
                new KeyValuePair<string, string>("aad.apiVersion", "1.6");

            public static readonly KeyValuePair<string, string> ServiceHost =
                new KeyValuePair<string, string>("aad.serviceHost", "graph.windows.net");

            public static readonly KeyValuePair<string, string> ResourceId =
                new KeyValuePair<string, string>("aad.resourceId", "https://graph.windows.net");

            public static readonly KeyValuePair<string, string> AuthEndpoint =
                new KeyValuePair<string, string>("aad.authEndpoint", "https://login.windows.net/");
        }

        internal static class Property
        {
            internal static class User
            {
                internal const string AccountEnabled = "accountEnabled";
                internal const string AssignedLicenses = "assignedLicenses";
                internal const string AssignedPlans = "assignedPlans";
                internal const string City = "city";
                internal const string Country = "country";
                internal const string CreationType = "creationType";
                internal const string Department = "department";
                internal const string FacsimileTelephoneNumber = "facsimileTelephoneNumber";
                internal const string GivenName = "givenName";
                internal const string ImmutableId = "immutableId";
                internal const string JobTitle = "jobTitle";
                internal const string Mobile = "mobile";
                internal const string OtherMails = "otherMails";
                internal const string PasswordPolicies = "passwordPolicies";
                internal const string PasswordProfile = "passwordProfile";
                internal const string PhysicalDeliveryOfficeName = "physicalDeliveryOfficeName";
                internal const string PostalCode = "postalCode";
                internal const string PreferredLanguage = "preferredLanguage";
                internal const string ProvisionedPlans = "provisionedPlans";
                internal const string SignInNames = "signInNames";
                internal const string SipProxyAddress = "sipProxyAddress";
                internal const string State = "state";
                internal const string StreetAddress = "streetAddress";
                internal const string Surname = "surname";
                internal const string TelephoneNumber = "telephoneNumber";
                internal const string ThumbnailPhoto = "thumbnailPhoto";
                internal const string UsageLocation = "usageLocation";
                internal const string UserIdentities = "userIdentities";
                internal const string UserPrincipalName = "userPrincipalName";
                internal const string UserType = "userType";
                internal const string RefreshTokensValidFromDateTime = "refreshTokensValidFromDateTime";

                internal const string Manager = "manager";
                internal const string DirectReports = "directReports";
                internal const string LicenseDetails = "licenseDetails";
                internal const string OwnedDevices = "ownedDevices";
                internal const string Permissions = "permissions";
                internal const string RegisteredDevices = "registeredDevices";
                internal const string CreatedObjects = "createdObjects";
                internal const string OwnedObjects = "ownedObjects";
                internal const string Oauth2PermissionGrants = "oauth2PermissionGrants";

                /// <summary>
                /// Gets the required default set of user properties.
                /// </summary>
                internal static List<string> Default
                {
                    // Builds a new list on every read, so a caller that changes the result does
                    // not affect later reads. Four entries are written as literals that equal
                    // constants in Common and Tomb (deletionTimestamp, displayName, mailNickname
                    // and mail). Keep them in step if those constants change.
                    get
                    {
                        return new List<string>()
                               {
                                   "deletionTimestamp",
                                   "displayName",
                                   "mailNickname",
                                   "mail",
                                   AccountEnabled,
                                   GivenName,
                                   RefreshTokensValidFromDateTime,
                                   Surname,
                                   UserPrincipalName,
                                   UserType
                               };
                    }
                }

                /// <summary>
                /// Builds a table keyed by Graph name from caller property names. Each name is
                /// lowercased only for matching, and its original spelling is what gets stored, so
                /// "Email" and "EMAIL" both land in the set under "mail". Names with no matching
                /// case are dropped without notice. A null list or a null entry throws when it is
                /// enumerated or lowercased.
                /// </summary>
                internal static Dictionary<string, HashSet<string>> MapK2PropertiesToAAD(IEnumerable<string> k2Properties)
                {
                    var diff = new Dictionary<string, HashSet<string>>();
                    foreach (var k2Property in k2Properties)
                    {
                        // Invariant lowercasing makes matching the same under every current
                        // culture. Under a culture such as Turkish, a culture-sensitive ToLower
                        // can map "I" to a different letter, and then "City" would miss its case.
                        var k2Key = k2Property.ToLowerInvariant();
                        switch (k2Key)
                        {
                            // Both "name" and "userprincipalname" map to userPrincipalName. A list
                            // holding "Name" and "UserPrincipalName" therefore gives one key whose
                            // set contains both spellings.
                            case "name":
                                AddMappingProperty(UserPrincipalName, k2Property, diff);
                                break;

                            case "email":
                                AddMappingProperty("mail", k2Property, diff);
                                break;

                            case "displayname":
                                AddMappingProperty("displayName", k2Property, diff);
                                break;

                            // The objectid and mailnickname cases use literals rather than User
                            // constants. These literals equal Common.ObjectId and
                            // Common.MailNickname and must match them.
                            case "objectid":
                                AddMappingProperty("objectId", k2Property, diff);
                                break;

                            case "faxnumber":
                                AddMappingProperty(FacsimileTelephoneNumber, k2Property, diff);
                                break;

                            case "givenname":
                                AddMappingProperty(GivenName, k2Property, diff);
                                break;

                            case "surname":
                                AddMappingProperty(Surname, k2Property, diff);
                                break;

                            case "city":
                                AddMappingProperty(City, k2Property, diff);
                                break;

                            case "country":
                                AddMappingProperty(Country, k2Property, diff);
                                break;

                            case "department":
                                AddMappingProperty(Department, k2Property, diff);
                                break;

                            case "jobtitle":
                                AddMappingProperty(JobTitle, k2Property, diff);
                                break;

                            case "postalcode":
                                AddMappingProperty(PostalCode, k2Property, diff);
                                break;

                            case "state":
                                AddMappingProperty(State, k2Property, diff);
                                break;

                            case "streetaddress":
                                AddMappingProperty(StreetAddress, k2Property, diff);
                                break;

                            case "telephonenumber":
                                AddMappingProperty(TelephoneNumber, k2Property, diff);
                                break;

                            case "userprincipalname":
                                AddMappingProperty(UserPrincipalName, k2Property, diff);
                                break;

                            case "mailnickname":
                                AddMappingProperty("mailNickname", k2Property, diff);
                                break;

                            case "refreshtokenvalidfromdatetime":
                                AddMappingProperty(RefreshTokensValidFromDateTime, k2Property, diff);
                                break;

                            case "usertype":
                                AddMappingProperty(UserType, k2Property, diff);
                                break;
                        }
                    }
                    // An input with no recognized names, including an empty input, returns an
                    // empty dictionary rather than null.
                    return diff;
                }
            }


            internal static class Group
            {
                internal const string Description = "description";
                internal const string MailEnabled = "mailEnabled";
                internal const string SecurityEnabled = "securityEnabled";
                internal const string Members = "members";
                internal const string Owners = "owners";

                /// <summary>
                /// Gets the required default set of group properties.
                /// </summary>
                internal static List<string> Default
                {
                    // Builds a new list on every read, like the user default. "displayName" and
                    // "mailNickname" are literals that equal the Common constants of the same
                    // names.
                    get
                    {
                        return new List<string>()
                               {
                                   Description,
                                   "displayName",
                                   "mailNickname",
                                   MailEnabled,
                                   SecurityEnabled
                               };
                    }
                }

                /// <summary>
                /// Uses the same matching scheme as the user mapping but with group names only.
                /// User-only names such as "city" or "name" are dropped here.
                /// </summary>
                internal static Dictionary<string, HashSet<string>> MapK2PropertiesToAAD(IEnumerable<string> k2Properties)
                {
                    var diff = new Dictionary<string, HashSet<string>>();
                    foreach (var k2Property in k2Properties)
                    {
                        var k2Key = k2Property.ToLowerInvariant();
                        switch (k2Key)
                        {
                            // Description is already all lowercase, so it matches the lowered key
                            // directly. Every case label has to stay lowercase, because a label
                            // with capitals can never equal a lowered input.
                            case Description:
                                AddMappingProperty(Description, k2Property, diff);
                                break;

                            case "email":
                                AddMappingProperty("mail", k2Property, diff);
                                break;

                            case "displayname":
                                AddMappingProperty("displayName", k2Property, diff);
                                break;

                            case "objectid":
                                AddMappingProperty("objectId", k2Property, diff);
                                break;

                            case "mailenabled":
                                AddMappingProperty(MailEnabled, k2Property, diff);
                                break;

                            case "securityenabled":
                                AddMappingProperty(SecurityEnabled, k2Property, diff);
                                break;

                            case "mailnickname":
                                AddMappingProperty("mailNickname", k2Property, diff);
                                break;
                        }
                    }

                    return diff;
                }
            }

            /// <summary>
            /// Holds property names shared by users and groups. Several of them are repeated as
            /// literals in the Default lists and in the mapping cases above.
            /// </summary>
            internal static class Common
            {
                internal const string ODataType = "odata.type";
                internal const string ObjectId = "objectId";
                internal const string ObjectType = "objectType";
                internal const string DirSyncEnabled = "dirSyncEnabled";
                internal const string DisplayName = "displayName";
                internal const string LastDirSyncTime = "lastDirSyncTime";
                internal const string Mail = "mail";
                internal const string MailNickname = "mailNickname";
                internal const string OnPremisesSecurityIdentifier = "onPremisesSecurityIdentifier";
                internal const string ProvisioningErrors = "provisioningErrors";
                internal const string ProxyAddresses = "proxyAddresses";
                internal const string MemberOf = "memberOf";
                internal const string AppRoleAssignments = "appRoleAssignments";
                internal const string ExtensionProperties = "extensionProperties";
            }

            internal static class Link
            {
                internal const string AssociationType = "associationType";
                internal const string CreatedOnBehalfOf = "createdOnBehalfOf";
                internal const string SourceObjectUri = "sourceObjectUri";
                internal const string SourceObjectType = "sourceObjectType";
                internal const string TargetObjectUri = "targetObjectUri";
                internal const string TargetObjectType = "targetObjectType";
                internal const string TargetObjectId = "targetObjectId";
                internal const string SourceObjectId = "sourceObjectId";
            }

            internal static class OData
            {
                internal const string Metadata = "odata.metadata";
                internal const string NextLink = "aad.nextLink";
                internal const string DeltaLink = "aad.deltaLink";
                internal const string Values = "value";

                /* FQN's */
                internal const string UserFqn = "Microsoft.DirectoryServices.User";
                /// <summary>
                /// The User and Group type names here are written out again inside
                /// Http.Query.DiffQuery. A change to one must be copied to the other.
                /// </summary>
                internal const string GroupFqn = "Microsoft.DirectoryServices.Group";
                internal const string LinkFqn = "Microsoft.DirectoryServices.DirectoryLinkChange";
            }

            internal static class Tomb
            {
                internal const string DeletionTimestamp = "deletionTimestamp";
                internal const string IsDeleted = "aad.isDeleted";
                internal const string IsSoftDeleted = "aad.isSoftDeleted";
                internal const string OriginalUpn = "aad.originalUserPrincipalName";
            }
        }

        /// <summary>
        /// Holds setting names only, with no value paired with them, unlike the KeyValuePair fields
        /// in Graph.
        /// </summary>
        public static class Config
        {
            public const string TenantDomainKey = "aad.tenantDomain";
            public const string OAuthResourceIdKey = "aad.oAuthResourceId";
            public const string OAuthResourceAudienceKey = "aad.oAuthResourceAudience";
            public const string UserPropertiesKey = "aad.requiredUserProperties";
            public const string GroupPropertiesKey = "aad.requiredGroupProperties";
            public const string LogJsonResponseKey = "aad.logJsonResponse";
            public const string JsonMaxPageSize = "aad.jsonMaxPageSize";
            public const string HttpClientTimeoutInMinutes = "aad.httpClientTimeoutInMinutes";
        }

        public static class Http
        {
            public static class Header
            {
                public const string ClientRequestId = "client-request-id";
                internal const string DeltaLinkOnly = "ocp-aad-dq-include-only-delta-token";
                internal const string UseDiffGram = "ocp-aad-dq-include-only-changed-properties";
            }

            public static class Query
            {
                public const string ApiVersion = "api-version";
                public const string DeltaLink = "deltaLink";
                internal const string Resource = "directoryObjects";

                // Only users and groups are requested; devices, contacts, and applications are excluded.
                internal const string DiffQuery = @"$filter=isof('Microsoft.DirectoryServices.User') or isof('Microsoft.DirectoryServices.Group')";
            }
        }
    }

    /// <summary>
    /// Holds the user and group property name lists. Each list has its repeats removed, and the
    /// matching default list is used in place of a null or empty one.
    /// </summary>
    public sealed class AadRequestConfig
    {
        /// <summary>
        /// Built from the two Default lists, which are never empty, so this instance's own
        /// constructor never takes the fallback branches. Those branches read Default, which is
        /// still unset while this initializer runs.
        /// </summary>
        public static AadRequestConfig Default { get; } = new AadRequestConfig(
            userProperties: AadConstants.Property.User.Default,
            groupProperties: AadConstants.Property.Group.Default);

        public IReadOnlyList<string> UserProperties { get; }
        public IReadOnlyList<string> GroupProperties { get; }

        /// <summary>
        /// Copies each list into a new array, so later changes to the caller's collection do not
        /// show through. User and group lists are checked separately: a null user list together
        /// with a custom group list gives the default users and the custom groups.
        /// </summary>
        public AadRequestConfig(IEnumerable<string> userProperties, IEnumerable<string> groupProperties)
        {
            if (userProperties != null)
            {
                // Removes repeats while ignoring case. For example, {"mail", "Mail", "city"}
                // leaves two names.
                UserProperties = userProperties.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            }
            // A null input and an empty input both fall back to the shared default array, so an
            // empty list cannot be used to ask for no user properties.
            if (UserProperties == null
                || UserProperties.Count == 0)
            {
                UserProperties = AadRequestConfig.Default.UserProperties;
            }

            if (groupProperties != null)
            {
                GroupProperties = groupProperties.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            }
            // Applies the same fallback rule to groups: a null or empty group list takes the
            // default group array.
            if (GroupProperties == null
                || GroupProperties.Count == 0)
            {
                GroupProperties = AadRequestConfig.Default.GroupProperties;
            }

        }
    }

    /// <summary>
    /// Immutable holder for the service host, API version and protected resource principal id. All
    /// three values are checked once, in the constructor.
    /// </summary>
    internal sealed class AadServiceConfig
    {
        public string AadServiceHost { get; }
        public string ApiVersion { get; }
        public string ProtectedResourcePrincipalId { get; }

        public AadServiceConfig(string aadServiceHost, string apiVersion, string protectedResourcePrincipalId)
        {
            // Whitespace-only and empty strings are rejected just like null. All three cases raise
            // ArgumentNullException, so a blank value reports the same exception type as a missing
            // one.
            if (string.IsNullOrWhiteSpace(aadServiceHost))
            {
                throw new ArgumentNullException(nameof(aadServiceHost));
            }

            if (string.IsNullOrWhiteSpace(apiVersion))
            {
                throw new ArgumentNullException(nameof(apiVersion));
            }

            if (string.IsNullOrWhiteSpace(protectedResourcePrincipalId))
            {
                throw new ArgumentNullException(nameof(protectedResourcePrincipalId));
            }

            // The fields are set only after all three checks pass, so a bad argument throws before
            // any value is stored.
            this.AadServiceHost = aadServiceHost;
            this.ApiVersion = apiVersion;
            this.ProtectedResourcePrincipalId = protectedResourcePrincipalId;
        }
    }
}
