using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Sync.Abstractions.Enums;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.AAD;
using SourceCode.Sync.Providers.Legacy;
using SourceCode.Sync.Providers.Scim;
using SourceCode.Sync.Providers.SP;
using SourceCode.Sync.Runtime;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;
using Xunit;
using IdentityType = SourceCode.Sync.Identity.Enums.IdentityType;
using ProviderObject = SourceCode.Sync.Storage.Sql.Models.ProviderObject;

namespace SourceCode.Sync.Providers.Tests
{
    /// <summary>
    /// Each provider run as the local sync client runs a job: it locks the instance, records the
    /// run, builds the provider's dependencies for its type, and the sync engine loads the
    /// provider by the store's executing type name and reads its source.
    /// </summary>
    public class ProviderRunTests
    {
        internal static void Run(SyncStore store, IScimRepository scim = null, ISecurityManager securityManager = null, ISyncData data = null)
        {
            using (var client = new SyncLocalClient(Host.Create(securityManager), store.Repository, scim))
            {
                client.RunSyncJob(new SyncJob(store.Instance.Provider.Name, store.Instance.Name, false, data, CancellationToken.None));
            }
        }

        internal static SyncStore AadStore()
        {
            var store = new SyncStore("Contoso", "AzureAD", typeof(AadIdentityProvider));
            store.Settings["aad.tenantDomain"] = "contoso.com";
            store.Settings["aad.oAuthResourceId"] = "0c1d2e3f-4a5b-4c6d-8e7f-9a0b1c2d3e4f";
            store.Settings["aad.serviceHost"] = "graph.stand-in";
            store.Objects.Add(new ProviderObject { Name = "User", Properties = { new ProviderObjectProperty { Name = "UserPrincipalName" }, new ProviderObjectProperty { Name = "DisplayName" } } });
            store.Objects.Add(new ProviderObject { Name = "Group", Properties = { new ProviderObjectProperty { Name = "DisplayName" } } });
            return store;
        }

        internal const string Sue = "11111111-1111-1111-1111-111111111111";
        internal const string Team = "22222222-2222-2222-2222-222222222222";

        [Fact]
        public void TheAzureProviderReadsTheDirectoryChangesPageByPageAndKeepsTheDeltaLink()
        {
            var store = AadStore();
            using (var graph = new SecureSite(request => request.Contains("deltaLink=p2")
                ? "{\"aad.deltaLink\":\"https://graph.stand-in/contoso.com/directoryObjects?deltaLink=d3\",\"value\":[{\"odata.type\":\"Microsoft.DirectoryServices.DirectoryLinkChange\",\"associationType\":\"Member\",\"sourceObjectId\":\"" + Team + "\",\"targetObjectId\":\"" + Sue + "\"}]}"
                : "{\"aad.nextLink\":\"https://graph.stand-in/contoso.com/directoryObjects?deltaLink=p2\",\"value\":["
                  + "{\"odata.type\":\"Microsoft.DirectoryServices.User\",\"objectId\":\"" + Sue + "\",\"userPrincipalName\":\"Sue@contoso.com\",\"displayName\":\"Sue\",\"accountEnabled\":true},"
                  + "{\"odata.type\":\"Microsoft.DirectoryServices.Group\",\"objectId\":\"" + Team + "\",\"displayName\":\"Team\"}]}"))
            {
                Run(store);

                Assert.Equal(2, graph.Requests.Count);
                Assert.StartsWith("GET https://graph.stand-in/contoso.com/directoryObjects?api-version=1.6&$filter=", graph.Requests[0]);
                Assert.Contains("$select=User/userPrincipalName,User/displayName", graph.Requests[0]);
                Assert.Equal("Authorization: Bearer token-0c1d2e3f-4a5b-4c6d-8e7f-9a0b1c2d3e4f", graph.Authorizations[1]);
            }

            var identities = store.Of<IdentityInstruction>().ToDictionary(i => i.Key.StringValue.ToUpperInvariant());
            Assert.Equal(("sue@contoso.com", "Sue", IdentityType.User), (identities[Sue].IdentifierNamePart, identities[Sue].DisplayName, identities[Sue].IdentityType));
            Assert.Equal(IdentityType.Group, identities[Team].IdentityType);
            var link = Assert.Single(store.Of<LinkInstruction>());
            Assert.Equal((Team, Sue), (link.Key.StringValue.ToUpperInvariant(), link.LinkedKeys.Single().StringValue.ToUpperInvariant()));
            Assert.Equal("d3", store.State);
            Assert.Equal((RunStatus.Completed, 2, 1), (store.Runs.Single().RunStatus, store.Runs.Single().IdentityCount, store.Runs.Single().LinkCount));
        }

        [Fact]
        public void AnAzureRunWhoseWriteTimesOutFailsAndKeepsNoDeltaLink()
        {
            var store = AadStore();
            store.WriteFailure = new TaskCanceledException();
            using (new SecureSite(request => "{\"aad.deltaLink\":\"https://graph.stand-in/contoso.com/directoryObjects?deltaLink=d3\",\"value\":["
                + "{\"odata.type\":\"Microsoft.DirectoryServices.User\",\"objectId\":\"" + Sue + "\",\"userPrincipalName\":\"Sue@contoso.com\",\"displayName\":\"Sue\",\"accountEnabled\":true}]}"))
            {
                Assert.NotNull(Record.Exception(() => Run(store)));
            }

            Assert.Null(store.State);
            Assert.Equal(RunStatus.Failed, store.Runs.Single().RunStatus);
        }

        internal static SyncStore SharePointStore(LocalSite site)
        {
            var store = new SyncStore("Denallix SP", "SharePoint", typeof(SpoIdentityProvider));
            store.Settings["sp.siteUrl"] = site.Url;
            store.Settings["sp.oAuthResourceId"] = "6a7b8c9d-0e1f-4a2b-9c3d-4e5f6a7b8c9d";
            return store;
        }

        internal const string SiteId = "9f8e7d6c-5b4a-4938-8271-605f4e3d2c1b";

        /// <summary>
        /// The site: its users and groups over REST, and over the client query service the site's id
        /// and, when asked, the given change log.
        /// </summary>
        internal static string SharePointAnswer(string request, string body, string changes = "[]")
        {
            if (request.Contains("/_api/web/siteusers"))
                return "{\"value\":[{\"Id\":7,\"Title\":\"Sue\",\"LoginName\":\"i:0#.f|membership|sue@denallix.com\",\"Email\":\"sue@denallix.com\",\"PrincipalType\":1}]}";
            if (request.Contains("/_api/web/sitegroups"))
                return "{\"value\":[{\"Id\":3,\"Title\":\"Owners\",\"LoginName\":\"Owners\",\"Users\":[{\"Id\":7,\"Title\":\"Sue\",\"LoginName\":\"i:0#.f|membership|sue@denallix.com\",\"Email\":\"sue@denallix.com\"}]}]}";
            XNamespace ns = "http://schemas.microsoft.com/sharepoint/clientquery/2009";
            var xml = XElement.Parse(body);
            var paths = xml.Element(ns + "ObjectPaths").Elements().ToDictionary(p => (string)p.Attribute("Id"), p => (string)p.Attribute("Name"));
            var answer = new StringBuilder("[{\"SchemaVersion\":\"15.0.0.0\",\"LibraryVersion\":\"16.0.0.0\",\"ErrorInfo\":null}");
            foreach (var query in xml.Element(ns + "Actions").Descendants(ns + "Query"))
            {
                paths.TryGetValue((string)query.Attribute("ObjectPathId") ?? string.Empty, out string path);
                answer.Append(",").Append((string)query.Attribute("Id")).Append(",")
                    .Append(path == "GetChanges" ? "{\"_Child_Items_\":" + changes + "}" : "{\"_ObjectType_\":\"SP.Site\",\"Id\":\"\\/Guid(" + SiteId + ")\\/\"}");
            }

            return answer.Append("]").ToString();
        }

        [Fact]
        public void TheSharePointProviderTakesEverySiteUserAndGroupOnItsFirstRunAndStartsTheChangeLogThere()
        {
            using (var site = new LocalSite((request, body) => SharePointAnswer(request, body)))
            {
                var store = SharePointStore(site);
                Run(store);

                Assert.Contains(site.Requests, r => r == "POST /_vti_bin/client.svc/ProcessQuery");
                Assert.Equal("Bearer token-6a7b8c9d-0e1f-4a2b-9c3d-4e5f6a7b8c9d", site.Headers.Last()["Authorization"]);

                var identities = store.Of<IdentityInstruction>().ToDictionary(i => i.Key.StringValue);
                Assert.Equal(("\\Sue", IdentityType.User), (identities["7"].IdentifierNamePart, identities["7"].IdentityType));
                Assert.Equal(("\\Owners", IdentityType.Group), (identities["3"].IdentifierNamePart, identities["3"].IdentityType));
                var members = store.Of<LinkInstruction>().Single(l => l.Key.StringValue == "3");
                Assert.Equal(new[] { "7" }, members.LinkedKeys.Select(k => k.StringValue));
                Assert.StartsWith("1;1;" + SiteId + ";", store.State);
                Assert.Equal(RunStatus.Completed, store.Runs.Single().RunStatus);
            }
        }

        [Fact]
        public void TheScimProviderWritesTheRequestTheRuntimeHandsItAndTheRuntimeAnswersWithTheStoredResource()
        {
            var store = new SyncStore("SCIM", "SCIM", typeof(ScimIdentityProvider));
            var stored = new List<ScimIdentity> { new ScimIdentity { ScimID = "s-7", Key = "sue", Name = "sue", Type = IdentityType.User } };
            var scim = Stand<IScimRepository>.In((name, args) =>
            {
                switch (name)
                {
                    case "GetIdentityByKeyAsync":
                        // What the provider wrote is stored, as SQL Server would store it.
                        var written = store.Of<IdentityInstruction>().Where(i => i.Key.StringValue == (string)args[2])
                            .Select(i => new ScimIdentity { ScimID = "s-9", Key = i.Key.StringValue, Name = i.Name, DisplayName = i.DisplayName, Type = i.IdentityType });
                        return Task.FromResult<IScimIdentity>(stored.Concat(written).FirstOrDefault(i => i.Key == (string)args[2]));
                    case "GetIdentitiesAsync":
                        return Task.FromResult(stored.Where(i => ((IEnumerable<string>)args[2]).Contains(i.ScimID)).Cast<IScimIdentity>());
                    default:
                        return Task.FromResult<IScimIdentity>(null);
                }
            });

            using (var client = new SyncLocalClient(Host.Create(), store.Repository, scim))
            {
                var answer = client.StartProcessOperation(store.Instance.Id.ToString(), null, ResourceMethod.Post, ResourceType.Group,
                    "{\"displayName\":\"Team\",\"members\":[{\"value\":\"s-7\"}]}", CancellationToken.None);

                var group = store.Of<IdentityInstruction>().Single();
                Assert.Equal(("team", "Team", IdentityType.Group), (group.Key.StringValue, group.DisplayName, group.IdentityType));
                var members = Assert.Single(store.Of<LinkInstruction>());
                Assert.Equal((SyncOperation.ReplaceSet, "sue"), (members.SyncOperation, members.LinkedKeys.Single().StringValue));
                Assert.Equal((RunStatus.Completed, 1, 1), (store.Runs.Single().RunStatus, store.Runs.Single().IdentityCount, store.Runs.Single().LinkCount));
                Assert.Contains("\"id\":\"s-9\"", answer);
                Assert.Contains("\"displayName\":\"Team\"", answer);
            }
        }

        [Fact]
        public void TheLegacyProviderReadsTheUsersAndRolesOfItsLabelFromTheSecurityManager()
        {
            var store = new SyncStore("K2", "Legacy", typeof(LegacyProvider));
            IUser User(string id, string name, string manager) => Stand<IUser>.In((n, a) =>
                n == "get_UserID" ? id : n == "get_UserName" ? name : n == "get_Properties" ? new Dictionary<string, object> { ["Email"] = name + "@denallix.com", ["Manager"] = manager } : (object)null);
            var users = new[] { User("K2:DENALLIX\\bob", "bob", null), User("K2:DENALLIX\\sue", "sue", "bob") };
            var roles = new[] { Stand<IGroup>.In((n, a) => n == "get_GroupID" ? "K2:Sales" : n == "get_GroupName" ? "Sales" : (object)null) };
            var roleProvider = Stand<IRoleProvider>.In((name, args) =>
            {
                switch (name)
                {
                    case "QueryUserProperties":
                        return new Dictionary<string, string> { ["Email"] = "mail", ["Manager"] = "manager" };
                    case "FindUsers":
                        var found = args[0] == null ? users : users.Where(u => u.UserName == "sue").ToArray();
                        return Stand<IUserCollection>.In((n, a) => n == "GetEnumerator" ? found.GetEnumerator() : null);
                    case "FindGroups":
                        return Stand<IGroupCollection>.In((n, a) => n == "GetEnumerator" ? roles.GetEnumerator() : null);
                    default:
                        return null;
                }
            });
            var securityManager = Stand<ISecurityManager>.In((name, args) => name == "GetRoleProviderContext" && (string)args[0] == "K2" ? roleProvider : null);

            Run(store, securityManager: securityManager);

            var identities = store.Of<IdentityInstruction>().ToDictionary(i => i.Key.StringValue);
            Assert.Equal(("sue@denallix.com", "bob", IdentityType.User), (identities["K2:DENALLIX\\sue"].Email, identities["K2:DENALLIX\\sue"].ManagerKey.StringValue.Split('\\')[1], identities["K2:DENALLIX\\sue"].IdentityType));
            Assert.Equal(IdentityType.Group, identities["K2:Sales"].IdentityType);
            var members = Assert.Single(store.Of<LinkInstruction>());
            Assert.Equal(("K2:Sales", "K2:DENALLIX\\sue"), (members.Key.StringValue, members.LinkedKeys.Single().StringValue));
            Assert.Equal((RunStatus.Completed, 3, 1), (store.Runs.Single().RunStatus, store.Runs.Single().IdentityCount, store.Runs.Single().LinkCount));
        }

        [Fact]
        public void TheDirectoryProviderSearchesTheConfiguredDomainAndTheRunFailsAtTheLdapConnection()
        {
            var store = new SyncStore("Denallix", "AD", typeof(AD.Provider));
            store.Settings["Path"] = "LDAP://127.0.0.1/DC=denallix,DC=com";
            store.Settings["NetBiosName"] = "DENALLIX";

            var failure = Record.Exception(() => Run(store));

            Assert.NotNull(failure);
            Assert.Equal(RunStatus.Failed, store.Runs.Single().RunStatus);
            Assert.Equal(failure.Message, store.Runs.Single().AdditionalInfo);
            Assert.Empty(store.Written);
        }
    }
}
