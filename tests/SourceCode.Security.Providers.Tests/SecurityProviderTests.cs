/*
 * Tests each security provider loaded the way the host loads it: registered under a label by its
 * type, then fetched as a role or authentication provider. Each test drives the provider until it
 * either returns users and groups from DirectoryStandIn or stops where it would reach the host
 * database, SQL Server or an LDAP server. The exception type and message then pin down that
 * stopping point. UserManagerProvider builds a K2UMProvider directly over faked host objects and
 * is shared with the other test classes. Each test gets a fresh Host, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.AccountManagement;
using SourceCode.Security.OAuth;
using SourceCode.Security.Providers.K2UMProvider;
using SourceCode.Security.Providers.LdapProvider.Trusted;
using Xunit;
using AzureProvider = SourceCode.Security.Providers.AzureActiveDirectory.SecurityProvider;
using CloudProvider = SourceCode.Security.Providers.CloudElements.SecurityProvider;

namespace SourceCode.Security.Providers.Tests
{
    /// <summary>
    /// Each security provider as the host's security manager loads it for a label, by its type
    /// name, and its own code resolving a user and a group: over HTTP against a stand-in of the
    /// directory, else up to the call to SQL Server or the directory.
    /// </summary>
    public sealed class SecurityProviderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for every test and disposes it afterwards, so
        /// labels and hosted services do not carry over between tests.
        /// </summary>
        private readonly Host _host = new Host();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// The provider with a security manager whose label holds the role init data (and the
        /// sign-in init data).
        /// </summary>
        internal static IRoleProvider UserManagerProvider(string roleInit, string authInit = null)
        {
            // The fake security manager answers only GetSecurityLabelItem. For that call the first
            // argument selects "RoleInit" or "AuthInit", and any other key yields null. Every
            // other call returns null too, so a null roleInit reproduces a label with no role init
            // data.
            var securityManager = Fake<ISecurityManager>.Create((name, args) => name != "GetSecurityLabelItem" ? null
                : (string)args[0] == "RoleInit" ? roleInit : (string)args[0] == "AuthInit" ? authInit : null);
            // The provider is initialised through IHostableType. Service marshalling answers null
            // to everything, and server marshaling hands back the fake security manager for every
            // request.
            IHostableType provider = new K2UMProvider.K2UMProvider();
            provider.Init(Fake<IServiceMarshalling>.Create((name, args) => null), Fake<IServerMarshaling>.Create((name, args) => securityManager));
            return (IRoleProvider)provider;
        }

        /// <summary>
        /// Declares the user properties (Name, Email) and group property (Name) that the tests
        /// append after the implementation element of the role init data.
        /// </summary>
        internal const string UserManagerProperties = "<properties><user><property name=\"Name\" type=\"System.String\" /><property name=\"Email\" type=\"System.String\" /></user>" +
                                                      "<group><property name=\"Name\" type=\"System.String\" /></group></properties>";

        [Fact]
        public void UserManagerProvider_ReadsTheLabelsRoleInitFromTheHostDatabase()
        {
            // Passing explicit init text does not stop Init from reading the label's role init
            // from the host database, which this host lacks.
            IRoleProvider provider = _host.Label("K2SQL", typeof(K2UMProvider.K2UMProvider));

            Assert.IsType<K2UMProvider.K2UMProvider>(provider);
            Assert.Equal("HostServer DB not connected..", Assert.Throws<Exception>(() => provider.Init("K2SQL", "<roleprovider />")).Message);
        }

        [Fact]
        public void UserManagerProvider_LoadsTheUserManagerItsLabelNames_WhichOpensItsStore()
        {
            // The SQL user manager connects at Init. The loopback address and the 2-second connect
            // timeout make the failure come back quickly, wrapped under the user manager's error
            // prefix.
            IRoleProvider sql = UserManagerProvider("<roleprovider><init>Data Source=127.0.0.1;Initial Catalog=K2SQLUM;User ID=um;Password=secret;Connect Timeout=2</init>" +
                                                    "<implementation assembly=\"SQLUM\" type=\"SQLUM.K2UserManager\" />" + UserManagerProperties + "</roleprovider>");
            Assert.StartsWith("SQL User manager Error:", Assert.Throws<Exception>(() => sql.Init("K2SQL", null)).Message);

            // The directory user manager takes its domain from the process's Windows identity
            // (DOMAIN\name), which this machine has not.
            IRoleProvider directory = UserManagerProvider("<roleprovider><init>LDAP=LDAP://127.0.0.1/DC=corp,DC=example;LogLevel=None</init>" +
                                                          "<implementation assembly=\"ADUM\" type=\"ADUM.K2UserManager2\" />" + UserManagerProperties + "</roleprovider>");
            // Only the failing frame is checked, because the message of this
            // ArgumentOutOfRangeException names no setting.
            Assert.Contains("ADUM.K2UserManager2.Init", Assert.Throws<ArgumentOutOfRangeException>(() => directory.Init("K2", null)).StackTrace);
        }

        [Fact]
        public void CloudElementsProvider_ChecksABearerTokenAgainstTheHostsSigningSettings()
        {
            // The bearer scheme is matched case-sensitively in the third argument. "CE ..." goes
            // on to read signing settings from the host database and fails there. Lowercase "ce"
            // returns false, and so does a token given in the second argument with a blank third.
            _host.Label("CE", typeof(CloudProvider));
            IAuthenticationProvider provider = _host.Engine.GetAuthenticationProviderContext("CE");

            // The token's settings are read from the host server database.
            Assert.Equal("HostServer DB not connected..", Assert.Throws<Exception>(() => provider.AuthenticateUser(Guid.NewGuid().ToString(), null, "CE eyJ0eXAiOiJKV1QifQ.e30.")).Message);
            Assert.False(provider.AuthenticateUser(Guid.NewGuid().ToString(), null, "ce eyJ0eXAiOiJKV1QifQ.e30."));
            Assert.False(provider.AuthenticateUser(Guid.NewGuid().ToString(), "CE eyJ0eXAiOiJKV1QifQ.e30.", " "));

            IRoleProvider roles = _host.Engine.GetRoleProviderContext("CE");
            // Lookups of CE-prefixed names return empty collections and make no remote call.
            Assert.Empty(roles.FindUsers("CE:Sales", new Dictionary<string, object>()).Cast<IUser>());
            Assert.Empty(roles.FindGroups("CE:jdoe", new Dictionary<string, object>()).Cast<IGroup>());
        }

        [Fact]
        public void LdapProvider_BindsTheUserToTheLdapServerOfItsAuthInit()
        {
            _host.Label("LDAP", typeof(Ldap));
            IAuthenticationProvider provider = _host.Engine.GetAuthenticationProviderContext("LDAP");
            // Port 1 on loopback with a 2-second timeout and no integrated login. The settings are
            // serialized into auth init text, as a label would store them.
            var settings = new LdapAuthInitSettings { LdapUserSearchFormatString = "(&(objectClass=person)(uid={0}))", LdapUserBaseObject = "ou=people,dc=example,dc=org" };
            settings.LdapConnection.LdapServer = "127.0.0.1";
            settings.LdapConnection.LdapServerPort = 1;
            settings.LdapConnection.LdapTimeout = 2;
            settings.LdapConnection.LdapConnectIntegrated = false;
            provider.Init("LDAP", LdapAuthInitSettings.SerializeLdapAuthInit(settings));

            // An empty password is refused before any LDAP call is made.
            Assert.False(provider.AuthenticateUser("jdoe", "", null));
            // Mono's LDAP client library has no connection: the bind stops at the LDAP call.
            Assert.Throws<NotImplementedException>(() => provider.AuthenticateUser("jdoe", "secret", null));
        }

        [Fact]
        public void AccountManagement_OpensTheDomainsPrincipalContext()
        {
            // The account management library is Windows-only: the call stops at the directory.
            Assert.Contains("System.DirectoryServices.AccountManagement", Assert.Throws<TypeLoadException>(() =>
                new AccountManagementProvider().GetAccountManagement("corp.example.org", "OU=Staff,DC=corp,DC=example,DC=org", false)).Message);
        }

        [Fact]
        public void AzureProvider_ResolvesAUserAndAGroupThroughTheGraphServiceOfItsRoleInit()
        {
            using (var graph = new DirectoryStandIn())
            {
                // The keys are the requests as DirectoryStandIn records them. The user is read by
                // principal name, then the manager by the returned id u-1. The group is found by a
                // displayName filter. The last key is the search filter for Name "o'ne*" and City
                // "Bern": the quote is doubled as OData requires, the trailing star becomes
                // startsWith, and Manager adds no clause.
                graph.Answer("GET /v1.0/users?$filter=startswith(userPrincipalName,'jdoe')", "{\"value\":[]}")
                     .Answer("GET /v1.0/users/jdoe@contoso.com", "{\"id\":\"u-1\",\"userPrincipalName\":\"jdoe@contoso.com\",\"displayName\":\"Jo Doe\",\"city\":\"Bern\"}")
                     .Answer("GET /v1.0/users/u-1/manager", "{\"@odata.type\":\"#microsoft.graph.user\",\"id\":\"u-2\",\"userPrincipalName\":\"boss@contoso.com\"}")
                     .Answer("GET /v1.0/groups?$filter=displayName eq 'Sales'", "{\"value\":[{\"id\":\"g-1\",\"displayName\":\"Sales\",\"description\":\"Sales team\"}]}")
                     .Answer("GET /v1.0/users?$filter=startsWith(userPrincipalName, 'o''ne') and city eq 'Bern'", "{\"value\":[]}");
                Guid resource = Guid.NewGuid();
                // A token comes back only when GetOAuthTokenBySession is asked for this resource
                // id. A "Bearer token-1" header therefore shows that the provider used the
                // OAuthResourceID from its role init.
                _host.Engine.AddHostedService(typeof(IOAuthService), Fake<IOAuthService>.Create((name, args) =>
                    name == "GetOAuthTokenBySession" && (Guid)args[1] == resource ? new OAuthToken { AccessToken = "token-1" } : null));

                IRoleProvider provider = _host.Label("AAD", typeof(AzureProvider));
                provider.Init("AAD", "<RoleInit><OAuthResourceID>" + resource + "</OAuthResourceID><OAuthResourceAudience>https://graph.microsoft.com</OAuthResourceAudience>" +
                                     "<GraphClientBaseUrl>" + graph.Url + "</GraphClientBaseUrl></RoleInit>");

                IUser user = provider.GetUser("AAD:jdoe@contoso.com");
                Assert.Equal(("AAD:jdoe@contoso.com", "jdoe@contoso.com"), (user.UserID, user.UserName));
                // Manager holds the principal name from the second request for u-1's manager, not
                // the manager's id u-2.
                Assert.Equal(("Jo Doe", "Bern", "boss@contoso.com", "u-1"), (user.Properties["DisplayName"], user.Properties["City"], user.Properties["Manager"], user.Properties["ObjectId"]));

                IGroup group = provider.GetGroup("AAD:Sales");
                Assert.Equal(("AAD:Sales", "Sales", "Sales team"), (group.GroupID, group.GroupName, group.Properties["Description"]));
                Assert.Null(provider.GetGroup("AAD:Nobody"));

                // A search turns the properties into a Graph filter: a trailing * asks for a prefix.
                Assert.Empty(provider.FindUsers(null, new Dictionary<string, object> { { "Name", "o'ne*" }, { "City", "Bern" }, { "Manager", "boss" } }).Cast<IUser>());
                // Every recorded request carried the token, including the search's.
                Assert.All(graph.Authorizations, a => Assert.Equal("Bearer token-1", a));
            }
        }
    }
}
