/*
 * Exposes Active Directory user and group operations as SmartObject service methods.
 * GetConfigSection declares the settings, and GetConfigData copies them into the default OU,
 * domain, suffix and SSL fields; DescribeSchema and Execute both call it before doing anything
 * else. Execute turns a service object's method into a lowercase "object:method" key, looks up a
 * handler in MethodExecuters and passes it the supplied or cleared property values. Every handler
 * goes through PerformAccountManagementAction, which resolves the domain, container and manager,
 * builds ADProperties, runs the provider call and returns a one-column DistinguishedName table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.AccountManagement;
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.Extensions;
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    public class AccountManagementService : ServiceAssemblyBase
    {
        /// <summary>
        /// Manifest resource name of the schema that the CustomProperties setting must match;
        /// GetCustomProperties loads it from this assembly.
        /// </summary>
        private const string CUSTOMPROPERTIES_XSD = "SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.CustomProperties.xsd";

        /// <summary>
        /// Maps lowercase "serviceobject:method" keys to handlers; each handler takes the property
        /// name/value map built in Execute and returns the result table.
        /// </summary>
        private readonly Dictionary<string, Func<Dictionary<string, object>, DataTable>> MethodExecuters;

        /// <summary>
        /// Opens one account-management session per call; the parameterless constructor supplies
        /// the default provider, and the other constructor lets a different one be passed in.
        /// </summary>
        public IAccountManagementProvider AccountManagementProvider { get; private set; }

        public AccountManagementService() : this(new AccountManagementProvider()) { }

        private List<string> _ldapPaths = new List<string>();
        /// <summary>
        /// Set by GetConfigData; CreateADUser and CreateADGroup use it when no OrganizationalUnit
        /// property is supplied.
        /// </summary>
        private string _defaultOU = string.Empty;
        /// <summary>
        /// Domain label and remaining suffix, joined with a dot by GetDomain when no domain can be
        /// taken from the properties.
        /// </summary>
        private string _defaultDomain = string.Empty;
        private string _defaultDomainSuffix = string.Empty;
        /// <summary>
        /// Passed to each provider session; stays true unless the UseSSL setting parses as a
        /// boolean.
        /// </summary>
        private bool _useSSL = true;

        public AccountManagementService(IAccountManagementProvider AccountManagementProvider)
        {
            this.AccountManagementProvider = AccountManagementProvider;
            // Keys must equal the lowercased service object and method names joined by a colon, or
            // Execute throws KeyNotFoundException, which it reports as an error.
            MethodExecuters = new Dictionary<string, Func<Dictionary<string, object>, DataTable>>
                                  {
                                      {"aduser:create", props => CreateADUser(props)},
                                      {"aduser:update", props => UpdateADUser(props)},
                                      {"aduser:disable", props => DisableADUser(props)},
                                      {"aduser:addtogroups", props => AddADUserToGroups(props)},
                                      {"aduser:removefromgroups", props => RemoveADUserFromGroups(props)},
                                      {"aduser:removefromallgroups", props => RemoveADUserFromAllGroups(props)},
                                      {"adgroups:create", props => CreateADGroup(props)},
                                      {"adgroups:update", props => UpdateADGroup(props)},
                                      {"adgroups:remove", props => RemoveADGroup(props)},
                                      {"adgroups:addmembers", props => AddMembersToADGroup(props)},
                                      {"adgroups:removemembers", props => RemoveMembersFromADGroup(props)}
                                  };
        }

        public override string DescribeSchema()
        {
            Service.Name = Resources.ServiceName;
            Service.MetaData.DisplayName = Resources.ServiceDisplayName;
            Service.MetaData.Description = Resources.ServiceDescription;

            // Runs before the custom properties are read, so the configuration fields are
            // populated by then.
            GetConfigData();

            // Custom properties declared for the user object are added to its standard properties;
            // the group object takes none.
            var customProperties = GetCustomProperties(Service.ServiceConfiguration["CustomProperties"],
                                                       Resources.UserSO);

            var user = new User(customProperties);
            var userSO = user.DescribeUserObject();
            var groupSO = Group.DescribeGroupObject();

            Service.ServiceObjects.Create(userSO);
            Service.ServiceObjects.Create(groupSO);

            return base.DescribeSchema();
        }

        public override void Execute()
        {
            // Cleared first so a failed run does not return a table from an earlier call.
            ServicePackage.ResultTable = null;
            var dataTable = new DataTable("Result") { Locale = CultureInfo.CurrentCulture };

            try
            {
                GetConfigData();

                foreach (var so in Service.ServiceObjects)
                {
                    foreach (var method in so.Methods)
                    {
                        foreach (var property in so.Properties)
                        {
                            // Properties the caller explicitly cleared are sent as an empty
                            // string, so the handler receives them instead of skipping them.
                            if (property.IsClear)
                                property.Value = "";
                        }

                        var serviceConfiguration = Service.ServiceConfiguration;
                        // With static authentication the handler runs under the configured
                        // account; otherwise the context is null and the service's own identity is
                        // used.
                        using (var impersonationcontext = Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode == AuthenticationMode.Static ? SetUserContext(serviceConfiguration) : null)
                        {
                            // Unset properties are left out so handlers can tell "not supplied"
                            // from "set to empty"; for example, the default OU is used only when
                            // OrganizationalUnit is absent from this map.
                            var soProps = (from p in so.Properties where !String.IsNullOrEmpty(p.Value as string) || p.IsClear select p).ToDictionary(p => p.Name, p => p.Value);

                            // For object "ADUser" and method "AddToGroups", the key is
                            // "aduser:addtogroups".
                            var serviceMethodName = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", so.Name, method.Name).ToLowerInvariant();
                            dataTable = MethodExecuters[serviceMethodName](soProps);
                            // Only the first method of each service object runs; with several
                            // service objects, the table from the last one is returned.
                            break;
                        }
                    }
                }

                ServicePackage.ResultTable = dataTable;
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                // Any failure, including an unknown method key or a provider exception, is
                // reported as an error message with the full exception text.
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage(ex.Message, MessageSeverity.Error, ex.ToString()));
            }
        }

        public override string GetConfigSection()
        {
            // Declares the settings with their default values; DefaultDomain is the only one added
            // with the flag set to true.
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;
            Service.ServiceConfiguration.Add("DefaultOU", false, "OU1");
            Service.ServiceConfiguration.Add("DefaultDomain", true, "DOMAIN1.COM");
            Service.ServiceConfiguration.Add("CustomProperties", false, string.Empty);
            Service.ServiceConfiguration.Add("UseSSL", false, @"True");

            return base.GetConfigSection();
        }

        private void GetConfigData()
        {
            var configItem = Service.ServiceConfiguration;

            // Without a DefaultDomain entry the remaining settings are not read, and the package
            // is marked failed.
            if (configItem["DefaultDomain"] == null)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage(Resources.LDAPSetExc, MessageSeverity.Error));
                return;
            }
            if (string.IsNullOrEmpty((string)configItem["DefaultDomain"]))
            {
                string[] domainArr = _ldapPaths[0].Split(new[] { "DC=", ",", " ", "LDAP://" }, StringSplitOptions.RemoveEmptyEntries);
                _defaultDomain = domainArr[0];
                _defaultDomainSuffix = domainArr[1];
            }
            else
            {
                // The first label is the domain and the rest form the suffix: "corp.example.com"
                // yields domain "corp" and suffix "example.com".
                var domainConfig = configItem["DefaultDomain"].ToString().Split('.');
                // A single-label value such as "corp" has no suffix and is rejected.
                if (domainConfig.Length > 1)
                {
                    _defaultDomain = domainConfig[0];
                    // Deeper suffixes are kept whole: "a.b.c.d" gives domain "a" and suffix
                    // "b.c.d".
                    _defaultDomainSuffix = string.Join(".", domainConfig, 1, domainConfig.Length - 1);
                }
                else
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(Resources.DomainSuffixExc, MessageSeverity.Error));
                    return;
                }
            }

            if (configItem["DefaultOU"] != null)
            {
                _defaultOU = configItem["DefaultOU"].ToString();
            }

            bool parsedUseSSL;
            // An unparsable value keeps the current setting, which is true by default.
            if (bool.TryParse((string) configItem["UseSSL"], out parsedUseSSL))
            {
                _useSSL = parsedUseSSL;
            }
        }

        public DataTable CreateADUser(Dictionary<string, object> soProps)
        {
            // A missing OU falls back to the configured default before the container is built from
            // it.
            if (soProps != null && !soProps.ContainsKey("OrganizationalUnit"))
            {
                soProps.Add("OrganizationalUnit", _defaultOU);
            }

            // Wrapped in a one-element array so the returned value fills the single
            // DistinguishedName row.
            return PerformAccountManagementAction((acc, adProps) => new[] { acc.CreateADUser(adProps) }, soProps);
        }

        public DataTable UpdateADUser(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.UpdateADUser(adProps), soProps);
        }

        public DataTable DisableADUser(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adprops) => acc.DisableADUser(adprops.SamAccountName), soProps);
        }

        public DataTable AddADUserToGroups(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.AddUserToGroups(adProps.SamAccountName, adProps.Groups), soProps);
        }

        public DataTable RemoveADUserFromGroups(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.RemoveUserFromGroups(adProps.SamAccountName, adProps.Groups), soProps);
        }

        private DataTable RemoveADUserFromAllGroups(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.RemoveUserFromAllGroups(adProps.SamAccountName), soProps);
        }

        private DataTable CreateADGroup(Dictionary<string, object> soProps)
        {
            // Same default-OU fallback as CreateADUser, applied before GetContainer reads the map.
            if (!soProps.ContainsKey("OrganizationalUnit"))
            {
                soProps.Add("OrganizationalUnit", _defaultOU);
            }

            return PerformAccountManagementAction((acc, adProps) => new[] { acc.CreateADGroup(adProps) }, soProps);
        }

        private DataTable UpdateADGroup(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.UpdateADGroup(adProps), soProps);
        }

        private DataTable RemoveADGroup(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.RemoveADGroup(adProps.SamAccountName), soProps);
        }

        public DataTable AddMembersToADGroup(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.AddMembersToGroup(adProps.SamAccountName, adProps.Members), soProps);
        }

        public DataTable RemoveMembersFromADGroup(Dictionary<string, object> soProps)
        {
            return PerformAccountManagementAction((acc, adProps) => acc.RemoveMembersFromGroup(adProps.SamAccountName, adProps.Members), soProps);
        }

        /// <summary>
        /// Adapter for calls that return nothing: the empty array still yields one row, whose
        /// DistinguishedName cell is left empty.
        /// </summary>
        private DataTable PerformAccountManagementAction(Action<IAccountManagement, ADProperties> action, Dictionary<string, object> soProps)
        {
            Func<IAccountManagement, ADProperties, object[]> function = (am, props) =>
            {
                action(am, props);
                return new object[0];
            };

            return PerformAccountManagementAction(function, soProps);
        }

        /// <summary>
        /// Resolves the domain and container from the properties, replaces a supplied Manager name
        /// with its distinguished name, and runs the call in a provider session that the using
        /// block disposes afterwards, even when the call throws.
        /// </summary>
        private DataTable PerformAccountManagementAction(Func<IAccountManagement, ADProperties, object[]> function, Dictionary<string, object> soProps)
        {
            var domain = GetDomain(soProps);
            var container = GetContainer(soProps);

            object manager;
            if (soProps.ContainsKey("Manager")
                && soProps.TryGetValue("Manager", out manager)
                && manager != null
                && !String.IsNullOrEmpty(manager.ToString()))
            {
                // The lookup uses the domain resolved above; if no match is found, the account
                // name with any "DOMAIN\" prefix removed is stored instead.
                soProps["Manager"] = GetManagerDistinguishedName(domain, manager.ToString());
            }

            var adProperties = new ADProperties(soProps);

            using (var accountManagement = AccountManagementProvider.GetAccountManagement(domain, container, _useSSL))
            {
                var result = function(accountManagement, adProperties);

                // Rows.Add takes the result array as the row's values, so a one-element array
                // gives one row holding that value.
                return new DataTable
                           {
                               Locale = CultureInfo.CurrentCulture,
                               Columns = { "DistinguishedName" },
                               Rows = { result }
                           };
            }
        }

        private static string GetManagerDistinguishedName(string domain, string manager)
        {
            string distinguishedName = string.Empty;
            var searcher = new DirectorySearcher(new DirectoryEntry(@"LDAP://" + domain));

            if (manager.Contains('\\'))
            {
                distinguishedName = manager.Split('\\')[1];
            }
            else
            {
                distinguishedName = manager;
            }

            if (manager.Contains('@'))
            {
                searcher.Filter = "(userPrincipalName=" + EscapeLdapFilterValue(distinguishedName) + ")";
            }
            else
            {
                searcher.Filter = "(&(objectCategory=user)(samAccountName=" + EscapeLdapFilterValue(distinguishedName) + "))";
            }
            searcher.PropertiesToLoad.Add("DistinguishedName");
            searcher.SearchScope = SearchScope.Subtree;
            var manSearchResult = searcher.FindOne();
            if (manSearchResult != null)
            {
                distinguishedName = (string)(manSearchResult.Properties["DistinguishedName"][0]);
            }

            return distinguishedName;
        }

        /// <summary>
        /// Replaces characters that have special meaning in LDAP filters with a backslash and two
        /// hex digits, so "a*(b)" becomes "a\2a\28b\29"; null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var escaped = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Appends one DC component per domain label after the OU: OU "OU=Staff" and domain
        /// "corp.example.com" give "OU=Staff,DC=corp,DC=example,DC=com". The OU value is used
        /// verbatim, with no OU= prefix added, and with no OU the string starts at the first DC.
        /// </summary>
        private string GetContainer(Dictionary<string, object> soProps)
        {
            var container = new StringBuilder();
            if (soProps.ContainsKey("OrganizationalUnit"))
            {
                container.Append(string.Format(CultureInfo.CurrentCulture, "{0}", soProps["OrganizationalUnit"]));
            }

            // Calls GetDomain again, so a friendly-name lookup against the directory may be
            // repeated here.
            var domain = GetDomain(soProps);
            var domainArr = domain.Split('.');
            foreach (var domPart in domainArr)
            {
                if (container.Length > 0)
                {
                    container.Append(",");
                }
                container.Append(string.Format(CultureInfo.CurrentCulture, "DC={0}", domPart));
            }

            return container.ToString();
        }

        /// <summary>
        /// Picks the domain in this order: an explicit Domain property (used as-is when it contains
        /// a dot, otherwise resolved), the prefix of a "CORP\name" style Name, the DC components of
        /// a distinguished-name style Name, and finally the configured default domain and suffix.
        /// </summary>
        private string GetDomain(Dictionary<string, object> soProps)
        {
            var soDomain = new StringBuilder();
            if (soProps.ContainsKey("Domain"))
            {
                // Add .suffix if missing.
                if (soProps["Domain"].ToString().Split('.').Count() > 1)
                    soDomain.Append(soProps["Domain"]);
                else  // append ldap domain if available.
                    soDomain.Append(FriendlyDomainToLdapDomain(soProps["Domain"].ToString()));
            }
            else
            {
                if (soProps.ContainsKey("Name") && soProps["Name"].ToString().Contains('\\'))
                {
                    string[] parts = soProps["Name"].ToString().Split('\\');

                    if (parts.Length > 0)
                        soDomain.Append(FriendlyDomainToLdapDomain(parts[0]));

                    return soDomain.ToString();
                }
                else if (soProps.ContainsKey("Name") && !soProps["Name"].ToString().Contains('\\'))
                {
                    // "CN=Sales,OU=Groups,DC=corp,DC=example,DC=com" yields "corp.example.com"; a
                    // plain name with no DC parts falls through to the default.
                    var distinguishedName = soProps["Name"].ToString().Split(',');
                    string domain = string.Empty;
                    foreach (var part in distinguishedName)
                    {
                        if (part.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                        {
                            // extracting "xyz" from "DC=xyz"
                            var domainPart = part.Split('=')[1];
                            domain = domain.Length == 0 ? domainPart : domain + "." + domainPart;
                        }
                    }

                    if (!string.IsNullOrEmpty(domain))
                    {
                        return domain;
                    }

                    soDomain.Append(_defaultDomain);
                    soDomain.Append(".");
                    soDomain.Append(_defaultDomainSuffix);

                    return soDomain.ToString();
                }
                else
                {
                    soDomain.Append(_defaultDomain);
                    soDomain.Append(".");
                    soDomain.Append(_defaultDomainSuffix);
                }
            }

            return soDomain.ToString();
        }

        /// <summary>
        /// Returns an empty list when the setting is blank; otherwise the XML is validated against
        /// the embedded schema, where any validation event throws, and each customProperty whose
        /// serviceObjectName attribute matches becomes a Property.
        /// </summary>
        private IEnumerable<Property> GetCustomProperties(object serviceconfigItem, string serviceObjectName)
        {
            if (serviceconfigItem == null || string.IsNullOrEmpty(serviceconfigItem.ToString()))
                return new List<Property>();

            var schemaSet = new XmlSchemaSet();
            schemaSet.Add("", XmlReader.Create(GetType().Assembly.GetManifestResourceStream(CUSTOMPROPERTIES_XSD)));

            var document = XDocument.Parse(serviceconfigItem.ToString());
            document.Validate(schemaSet, ValidationCallBack);

            // The query is deferred, so the elements are read and PropertyFactory is called only
            // when the caller enumerates the result.
            IEnumerable<Property> customProperties = from element in document.Descendants("customProperty")
                                                     where element.Attribute("serviceObjectName").Value == serviceObjectName
                                                     select PropertyFactory.GetProperty(element.Element("schemaAttributeName").Value,
                                                                                        element.Element("soType").Value.ToSoType(),
                                                                                        element.Element("displayName").Value,
                                                                                        element.Element("description").Value);

            return customProperties ?? new List<Property>();
        }

        /// <summary>
        /// Resolves a short domain name to its full DNS name through the directory; the text after
        /// a colon is taken first, so "LABEL:CORP" looks up "CORP". Any lookup failure is rethrown
        /// as ActiveDirectoryObjectNotFoundException with the domain name appended to the message.
        /// </summary>
        public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            if (friendlyDomainName != null && friendlyDomainName.Contains(':'))
            {
                friendlyDomainName = friendlyDomainName.Split(':')[1];
            }

            string ldapDomainName = null;
            var ctx = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, friendlyDomainName);
            try
            {
                ldapDomainName = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(ctx).Name;
            }
            catch (Exception ex)
            {
                throw new System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException(ex.Message + " Domain: " + friendlyDomainName);
            }

            return ldapDomainName;
        }

        /// <summary>
        /// Treats every validation event, warnings included, as fatal by throwing ArgumentException
        /// with the schema message.
        /// </summary>
        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            throw new ArgumentException(
                string.Format(CultureInfo.CurrentCulture, "Error validating schema: {0}", args.Exception.Message));
        }

        public override void Extend()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Splits the configured user name with FQName and impersonates that account with the
        /// stored password; returns null for any other authentication mode.
        /// </summary>
        private WindowsImpersonationContext SetUserContext(ServiceConfiguration serviceConfiguration)
        {
            if (serviceConfiguration.ServiceAuthentication.AuthenticationMode == AuthenticationMode.Static)
            {
                var fqUserName = new FQName(serviceConfiguration.ServiceAuthentication.UserName);
                return Win32.ImpersonateUser(fqUserName.ProviderName, fqUserName.Name, serviceConfiguration.ServiceAuthentication.Password);
            }

            return null;
        }
    }
}
