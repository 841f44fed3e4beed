/*
 * Checks that the host's start configuration names IdentityService as a hosted type exposed as
 * IIdentityService. Also checks how FindIdentities runs a user search across every role provider
 * label, through fake security manager and provider objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Tests.Client;
using Xunit;

namespace SourceCode.Hosting.Tests.Identity
{
    [Collection("IdentityService")]
    public class IdentityServiceTests
    {
        [Fact]
        public void TheHostLoadsTheConfiguredIdentityServiceAndFindsItUnderTheInterfaceCallersAskFor()
        {
            // tests/SourceCode.Hosting.Tests/bin/<Configuration>/net48 -> 299_.../start/App.config
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
            var config = new XmlDocument();
            config.Load(Path.Combine(root, "299_SourceCodeHostingServerRuntime", "start", "App.config"));
            // Takes the first hostedTypes entry whose key contains IdentityService. Its key is the
            // type name and its value the assembly.
            var entry = (XmlElement)config.SelectSingleNode("/configuration/hostedTypes/add[contains(@key, 'IdentityService')]");

            // Passing true makes Type.GetType throw if the type cannot be loaded, instead of
            // returning null.
            Type hosted = Type.GetType(entry.GetAttribute("key") + ", " + entry.GetAttribute("value"), true);

            Assert.Equal(typeof(IdentityService), hosted);
            Assert.True(typeof(IHostableService).IsAssignableFrom(hosted));
            // The host registers the service under the interface this attribute names, which is
            // how callers asking for IIdentityService find it.
            var attribute = (ServiceInterfaceTypeAttribute)Attribute.GetCustomAttribute(hosted, typeof(ServiceInterfaceTypeAttribute));
            Assert.Equal(typeof(IIdentityService), attribute.InterfaceType);
        }

        /// <summary>
        /// Wraps identities in a user collection fake whose GetEnumerator walks the given array.
        /// </summary>
        private static IUserCollection Users(params ICachedIdentity[] users)
        {
            return Fake<IUserCollection>.Create((name, args) => name == "GetEnumerator" ? users.GetEnumerator() : null);
        }

        [Fact]
        public void UserSearchAsksTheRoleProviderOfEveryLabelWithItsOwnPropertiesAndStopsAtTheRowCount()
        {
            IdentityService service = IdentityTestService.Create(resolvingEnabled: true);
            IDictionary<string, object> asked = null;
            IRoleProvider provider = Fake<IRoleProvider>.Create((name, args) =>
            {
                switch (name)
                {
                    case "QueryUserProperties":
                        // The provider reports Email and Name as its searchable properties. Only
                        // those keys are forwarded to FindUsers.
                        return new Dictionary<string, string> { { "Email", "" }, { "Name", "" } };
                    case "FindUsers":
                        // Captures the dictionary the service passes to FindUsers so the forwarded
                        // values can be checked.
                        asked = (IDictionary<string, object>)args[1];
                        return Users(IdentityTestService.User(@"CORP\ann", "Email", "ann@corp"), IdentityTestService.User(@"CORP\bob", "Email", "bob@corp"));
                    default:
                        return null;
                }
            });
            service._manager = Fake<ISecurityManager>.Create((name, args) =>
            {
                switch (name)
                {
                    case "ListAllRoleProviderLabels":
                        return new[] { "SP", "K2" };
                    case "GetRoleProviderContext":
                        // Getting the first label's provider throws. The search is expected to go
                        // on with the next label rather than fail.
                        return (string)args[0] == "K2" ? provider : throw new InvalidOperationException("SP provider is down");
                    default:
                        return null;
                }
            });

            ICollection<ICachedIdentity> found = service.FindIdentities(new Dictionary<string, object> { { "Email", "*@corp" } }, IdentitySearchOptions.Users);

            // Returned names gain the answering label as prefix, and Email comes from the user's
            // properties.
            Assert.Equal(new[] { @"K2:CORP\ann", @"K2:CORP\bob" }, found.Select(i => i.FullyQualifiedName.FQN).OrderBy(s => s));
            Assert.Equal("bob@corp", found.Single(i => i.FullyQualifiedName.Name == "bob").Email);
            Assert.Equal("*@corp", asked["Email"]);
            // Name was not in the search, so it is forwarded with a null value; Email is passed
            // with its wildcard unchanged.
            Assert.Null(asked["Name"]);

            // RowCount "1" stops the search after one identity, although the provider returns two.
            found = service.FindIdentities(new Dictionary<string, object> { { "RowCount", "1" } }, IdentitySearchOptions.Users);
            Assert.Single(found);
        }
    }
}
