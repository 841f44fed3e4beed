using System.Collections.Generic;
using SourceCode.Sync.Providers.SP.Entities;

namespace SourceCode.Sync.Providers.SP.Config
{
    /// <summary>
    /// Constant values used throughout the library.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Maps the k2 property to sp using the specified k2 properties.
        /// </summary>
        /// <param name="k2Properties">The k2 properties.</param>
        /// <returns>Dictionary&lt;System.String, HashSet&lt;System.String&gt;&gt;.</returns>
        internal static Dictionary<string, HashSet<string>> MapK2PropertiesToSP(IEnumerable<string> k2Properties)
        {
            // Matching is case-insensitive on the input name, but the original spelling is kept in
            // the mapped set. Unknown names are dropped silently.
            var propertyCollection = new Dictionary<string, HashSet<string>>();

            // A null k2Properties sequence, or a null element within it, throws.
            foreach (var k2Property in k2Properties)
            {
                switch (k2Property.ToLowerInvariant())
                {
                    case "id":
                        // Several input names can map to one source property. For example "name",
                        // "loginname" and "userprincipalname" all end up in the set under
                        // "LoginName".
                        AddMappingProperty("Id", k2Property, propertyCollection);
                        break;
                    case "name":
                        AddMappingProperty("LoginName", k2Property, propertyCollection);
                        break;
                    case "loginname":
                        AddMappingProperty("LoginName", k2Property, propertyCollection);
                        break;
                    case "displayname":
                        AddMappingProperty("Title", k2Property, propertyCollection);
                        break;
                    case "email":
                        AddMappingProperty("Email", k2Property, propertyCollection);
                        break;
                    case "title":
                        AddMappingProperty("Title", k2Property, propertyCollection);
                        break;
                    case "description":
                        AddMappingProperty("Description", k2Property, propertyCollection);
                        break;
                    case "userprincipalname":
                        AddMappingProperty("LoginName", k2Property, propertyCollection);
                        break;
                    case "ishiddeninui":
                        AddMappingProperty("IsHiddenInUI", k2Property, propertyCollection);
                        break;
                    case "principaltype":
                        AddMappingProperty("PrincipalType", k2Property, propertyCollection);
                        break;
                    case "allowmemberseditmembership":
                        AddMappingProperty("AllowMembersEditMembership", k2Property, propertyCollection);
                        break;
                    case "allowrequesttojoinleave":
                        AddMappingProperty("AllowRequestToJoinLeave", k2Property, propertyCollection);
                        break;
                    case "autoacceptrequesttojoinleave":
                        AddMappingProperty("AutoAcceptRequestToJoinLeave", k2Property, propertyCollection);
                        break;
                    case "onlyallowmembersviewmembership":
                        AddMappingProperty("OnlyAllowMembersViewMembership", k2Property, propertyCollection);
                        break;
                    case "ownertitle":
                        AddMappingProperty("OwnerTitle", k2Property, propertyCollection);
                        break;
                    case "requesttojoinleaveemailsetting":
                        AddMappingProperty("RequestToJoinLeaveEmailSetting", k2Property, propertyCollection);
                        break;
                    case "objectsid":
                        AddMappingProperty("ObjectSID", k2Property, propertyCollection);
                        break;
                }
            }

            return propertyCollection;
        }

        /// <summary>
        /// Adds the mapping property.
        /// </summary>
        /// <param name="aadPropertyName">Name of the aad property.</param>
        /// <param name="k2PropertyName">Name of the k2 property.</param>
        /// <param name="propertyCollection">The property collection.</param>
        internal static void AddMappingProperty(string aadPropertyName, string k2PropertyName, Dictionary<string, HashSet<string>> propertyCollection)
        {
            // A new dictionary made here is local and never returned, so a call with null records
            // nothing.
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
                propertyCollection.Add(aadPropertyName, new HashSet<string> { k2PropertyName });
            }
        }

        /// <summary>
        /// Provider's configuration properties keys.
        /// </summary>
        public static class SyncConfig
        {
            /// <summary>
            /// Key for the OAuth Resource Id.
            /// </summary>
            public const string OAuthResourceIdKey = "sp.oAuthResourceId";

            /// <summary>
            /// Key for the OAuth Resource Audience.
            /// </summary>
            public const string OAuthResourceAudienceKey = "sp.oAuthResourceAudience";

            /// <summary>
            /// Key for the Provider's Site Url.
            /// </summary>
            public const string SiteUrlKey = "sp.siteUrl";

            /// <summary>
            /// Key for the Provider's Credentials
            /// </summary>
            public const string CredentialsKey = "sp.credentials";

            /// <summary>
            /// Key for the Provider's Change log retention Period
            /// </summary>
            public const string ChangeLogRetentionPeriodKey = "sp.changeLogRetentionPeriod";

            /// <summary>
            /// Key for the provider version
            /// </summary>
            public const string VersionKey = "sp.version";

            /// <summary>
            /// Online or On-Premise 
            /// </summary>
            public const string IsOnlineKey = "sp.isOnline";
        }

        /// <summary>
        /// Allowed default values for SharePoint provider properties.
        /// </summary>
        public static class Defaults
        {
            /// <summary>
            /// Default value for the change log retention period.
            /// </summary>
            internal const int ChangeLogRetentionPeriodDefault = 60;

            /// <summary>
            /// Default value for CallTimeout.
            /// </summary>
            internal const int CallTimeoutMillisecondsDefault = 5000;
        }

        /// <summary>
        /// Http constants.
        /// </summary>
        public static class Http
        {
            /// <summary>
            /// Http request timeout milliseconds.
            /// </summary>
            public const string RequestTimeoutMilliseconds = "sp.callTimeoutMs";

            /// <summary>
            /// Client requrst id.
            /// </summary>
            public const string ClientRequestIdHeader = "client-request-id";

            /// <summary>
            /// Json media type.
            /// </summary>
            public const string JsonMediaType = "application/json";
        }

        /// <summary>
        /// Properties.
        /// </summary>
        public static class Properties
        {
            /// <summary>
            /// Sync properties required for user.
            /// </summary>
            public static readonly IReadOnlyList<string> RequiredForUser = new[]
            {
                "Id", "LoginName", "Title", "Email", "PrincipalType",
            };

            /// <summary>
            /// Sync properties required for group.
            /// </summary>
            public static readonly IReadOnlyList<string> RequiredForGroup = new[]
            {
                "Id", "LoginName", "Title",
            };
        }
    }
}
