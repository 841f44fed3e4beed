/*
 * Exercises the user role manager runtime server inside a started host engine that has no
 * database. Two checks cover the host side: the host refuses to host the server, and the server's
 * own Init fails. The remaining tests drive the server directly with fake identity services. Each
 * test builds its server through Runtime, which records every identity-service call in _asked
 * before handing it to the test's handler, so a test can prove which calls were made and in what
 * order. Identity builds fake cached identities that answer only the getters the server reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.UserRoleManager.Runtime;
using Xunit;
using ClientApi = SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer;
using RuntimeServer = SourceCode.Security.UserRoleManager.Runtime.UserRoleManagerServer;

namespace SourceCode.Security.UserRoleManager.Tests
{
    /// <summary>
    /// The user role manager server in a started host engine. There is no host server database: the
    /// host licenses and hosts its servers only once the database is open, and the server's own Init
    /// reads the default security label from it. The rule tests give the server the engine's
    /// security manager and a test identity service through its internal Init.
    /// </summary>
    public sealed class RuntimeTests : IDisposable
    {
        /// <summary>
        /// The full type name the host uses for its hosted-type status lookup and in the message
        /// the client receives when the type is not hosted.
        /// </summary>
        private const string RuntimeType = "SourceCode.Security.UserRoleManager.Runtime.UserRoleManagerServer";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own engine,
        /// started in the constructor and stopped in Dispose.
        /// </summary>
        private readonly HostServerEngine _engine = new HostServerEngine();
        /// <summary>
        /// Each entry is the called member name followed by its arguments, with FQName arguments
        /// written as their FQN, so calls compare as plain strings; tests read entries by index, so
        /// call order matters.
        /// </summary>
        private readonly List<string> _asked = new List<string>();

        public RuntimeTests()
        {
            _engine.StartHostServer();
        }

        public void Dispose()
        {
            _engine.StopHostServer();
            _engine.Dispose();
        }

        /// <summary>
        /// The server gets the engine's security manager and a fake identity service whose every
        /// call is logged before the test's handler picks the answer; the session cookie is fixed.
        /// </summary>
        private RuntimeServer Runtime(Func<string, object[], object> identityService)
        {
            var server = new RuntimeServer();
            server.Init(_engine.GetSecurityManagerContext(), Fake<IIdentityService>.Create((name, args) =>
            {
                // Convert.ToString turns a null argument into an empty string, so a call whose
                // last argument is null ends in a trailing space, which the expected strings below
                // rely on.
                _asked.Add(name + " " + string.Join(" ", args.Select(a => a is FQName ? ((FQName)a).FQN : Convert.ToString(a))));
                return identityService(name, args);
            }), null, "cookie-1");
            return server;
        }

        /// <summary>
        /// Answers only the name, type, ID and properties getters, with a fixed ID of 7 and an
        /// email property only when one is given; every other member returns null.
        /// </summary>
        private static ICachedIdentity Identity(string fqn, IdentityType type, string email = null)
        {
            var properties = new Dictionary<string, object>();
            if (email != null)
                properties["email"] = email;
            return Fake<ICachedIdentity>.Create((name, args) =>
                name == "get_FullyQualifiedName" ? new FQName(fqn) : name == "get_Type" ? type : name == "get_ID" ? 7 : name == "get_Properties" ? (object)properties : null);
        }

        [Fact]
        public void WithoutTheDatabaseTheRuntimeIsNotHostedAndTheClientsCallStopsAtTheHost()
        {
            // Enrolled as its hostedTypes line enrolls it.
            _engine.EnrollHostableType(typeof(RuntimeServer));
            // The status is read right after enrolling, so TypeNotHosted shows that enrolling
            // alone did not host the type.
            Assert.Equal(HostedTypeStatus.TypeNotHosted, _engine.GetHostedTypeStatus(RuntimeType));

            IServerMarshaling broker = _engine.GetServerMarshallingContext();
            string cookie = _engine.GetSessionManagerContext().StartSession("client");
            // The client's wire forwards each call into the engine's session marshalling with a
            // real session cookie, so the call takes the remote route and fails at the host's
            // hosted-type check before any server code runs.
            var client = new ClientApi { Connection = new Wire((type, method, args) => broker.SessionMarshal(type, method, args, cookie)) };
            Assert.Equal(RuntimeType + " is not hosted (TypeNotHosted).", Assert.Throws<SCException>(() => client.GetDefaultLabelName()).Message);

            // Created and started as the host starts it, it reads the database connection and
            // stops at the default security label.
            var init = Assert.Throws<Exception>(() => new RuntimeServer().Init(_engine.GetServiceMarshallingContext(), broker));
            // The message is compared exactly, including its double full stop.
            Assert.Equal("HostServer DB not connected..", init.Message);
        }

        [Fact]
        public void NamesLabelsAndRoleNamesAreCheckedBeforeTheIdentityServiceIsAsked()
        {
            // Any identity-service call would be logged, and the final empty _asked proves that
            // none of the calls below got that far.
            RuntimeServer server = Runtime((name, args) => null);

            // An empty label alone is enough for FindUsers to throw, even with a valid group name
            // and properties.
            Assert.Equal("labelName parameter cannot be null or empty", Assert.Throws<ArgumentException>(() => server.FindUsers("Sales", new Dictionary<string, object>(), "")).Message);
            Assert.Equal("FQN not in correct format - label:userName [jdoe]", Assert.Throws<FormatException>(() => server.GetUser("jdoe")).Message);
            // SCNULL appears as null inside the brackets of the message.
            Assert.Equal("FQN not in correct format - label:userName [null]", Assert.Throws<FormatException>(() => server.GetUser(RuntimeServer.SCNULL)).Message);

            // The label of a qualified name is cut off its name before the provider is looked up.
            var label = Assert.Throws<LabelNotFoundException>(() => server.ResolveQueue("K2:Approvers", "x"));
            // The exception carries only the label, showing that the name after the colon was
            // dropped before the provider lookup.
            Assert.Equal(("K2", "Could not load the role provider for the label K2."), (label.LabelName, label.Message));
            // For certificates, the same missing provider gives a plain Exception rather than
            // LabelNotFoundException, since Assert.Throws matches the exact type.
            Assert.Equal("The role provider for the label K2 does not support user certificates.", Assert.Throws<Exception>(() => server.GetUserCertificates("K2:jdoe")).Message);

            // The name is exactly 255 characters and is still rejected, so a role name may have at
            // most 254.
            string roles = "<roles><role name=\"" + new string('r', 255) + "\" guid=\"" + Guid.NewGuid() + "\" /></roles>";
            Assert.Equal("The role name must be shorter than 255 characters.", Assert.Throws<Exception>(() => server.CreateRoles(roles)).Message);
            // A role element with no guid attribute makes UpdateRoles throw FormatException.
            Assert.Throws<FormatException>(() => server.UpdateRoles("<roles><role name=\"Approvers\" /></roles>"));
            Assert.Empty(_asked);
        }

        [Fact]
        public void GroupAndRoleMembersAreReadThroughTheIdentityServiceAsUsersWithTheirLabel()
        {
            // Starts at None, so the later assertion proves the server set the options it passed
            // to GetIdentityMembers.
            var members = IdentitySearchOptions.None;
            RuntimeServer server = Runtime((name, args) =>
            {
                switch (name)
                {
                    // Returns an identity with the requested FQN and type, except for the name
                    // Nobody, which returns null to drive the not-found path.
                    case "GetIdentityFromName": return ((FQName)args[0]).FullName == "Nobody" ? null : Identity(((FQName)args[0]).FQN, (IdentityType)args[1]);
                    // A labelled user with an email, a nested group and a user without a label, to
                    // show how each kind is written.
                    case "GetIdentityMembers": members = (IdentitySearchOptions)args[1]; return new List<ICachedIdentity> { Identity("K2:ann", IdentityType.User, "ann@example.org"), Identity("K2:Sub", IdentityType.Group), Identity("bob", IdentityType.User) };
                    default: return null;
                }
            });

            // The group Sub is left out, and bob, who came back without a label, is given the
            // label of the search. His empty property bag is written as an empty element.
            string users = server.FindUsers("Sales", new Dictionary<string, object>(), "K2");
            Assert.Equal("<users><user><userid>K2:ann</userid><name>ann</name><properties><email>ann@example.org</email></properties></user>" +
                         "<user><userid>K2:bob</userid><name>bob</name><properties /></user></users>", users);
            // The group is looked up by its label joined to its name and with the Group type
            // before its members are asked for.
            Assert.Equal(("GetIdentityFromName K2:Sales Group ", "GetIdentityMembers"), (_asked[0], _asked[1].Split(' ')[0]));
            // Members are asked for as users, searched recursively.
            Assert.Equal(IdentitySearchOptions.Users | IdentitySearchOptions.Recursive, members);

            Assert.StartsWith("<users><user><userid>K2:ann</userid>", server.ResolveQueue("K2:Approvers"));
            // Unlike the XML of ResolveQueue, ResolveQueueEx returns the raw FQN of every member,
            // including the group and the unlabelled name.
            Assert.Equal(new[] { "K2:ann", "K2:Sub", "bob" }, server.ResolveQueueEx("K2:Approvers"));
            // A queue is looked up with the Role type, not the Group type.
            Assert.Equal("GetIdentityFromName K2:Approvers Role ", _asked[2]);

            // A role that is not found gives null XML but an empty array.
            Assert.Null(server.ResolveQueue("K2:Nobody"));
            Assert.Empty(server.ResolveQueueEx("K2:Nobody"));
        }

        [Fact]
        public void ARoleIsWrittenWithTheItemsItHoldsAndItsExpiryInWholeSeconds()
        {
            Guid guid = Guid.NewGuid(), authorization = Guid.NewGuid();
            var smartObject = new SmartObjectItem { Name = "Managers", Guid = Guid.NewGuid(), Server = "srv", MethodName = "List", PropertyName = "Manager", IsList = true };
            // A user, a group with extra data, an Unknown item and a SmartObject item whose data
            // comes from smartObject; the assertions show the Unknown item is not read back.
            var items = new List<IRoleItem>
            {
                new IdentityRoleItem(new FQName("K2:ann"), RoleItemType.User),
                new IdentityRoleItem(new FQName("K2:Sales"), RoleItemType.Group, "group data"),
                new IdentityRoleItem(new FQName("K2:old"), RoleItemType.Unknown),
                new IdentityRoleItem(new FQName("K2:Managers"), RoleItemType.SmartObject, smartObject.GetData()),
            };
            var properties = new Dictionary<string, object> { { "Guid", guid }, { "AuthorizationGuid", authorization }, { "Description", "Approves" } };
            IRole role = Fake<IRole>.Create((name, args) =>
                name == "get_FullyQualifiedName" ? new FQName("K2:Approvers") : name == "get_Properties" ? properties : name == "get_RoleItems" ? items :
                name == "get_ExpireInterval" ? TimeSpan.FromSeconds(90.7) : name == "get_Dynamic" ? (object)true : null);
            // The fake answers only GetRole for this exact FQN, and returns null for every other
            // call.
            RuntimeServer server = Runtime((name, args) => name == "GetRole" && ((FQName)args[0]).FQN == "K2:Approvers" ? role : null);

            // The management UserRoleManager parses the role the server wrote back into a Role
            // object.
            Role read = new UserRoleManager.Management.UserRoleManager().GetRoleObject(server.GetRole("K2:Approvers"));

            Assert.Equal(("K2:Approvers", guid, authorization, "Approves", true), (read.Name, read.Guid, read.AuthorizationGuid, read.Description, read.IsDynamic));
            // Only three items come back, and each returns as its own RoleItem subclass; the
            // Unknown item is gone.
            Assert.Equal(new[] { "UserItem K2:ann", "GroupItem K2:Sales", "SmartObjectItem Managers" }, read.RoleItems.Cast<RoleItem>().Select(i => i.GetType().Name + " " + i.Name));
            Assert.Equal("group data", read.RoleItems[1].ExtraData);
            Assert.Equal(("List", true), (((SmartObjectItem)read.RoleItems[2]).MethodName, ((SmartObjectItem)read.RoleItems[2]).IsList));
            // With the long overload the result's Interval holds whole seconds.
            Assert.Equal(90, server.GetRole("K2:Approvers", null, null, null, null, null, 0, 0).Interval);
            // A null role from the identity service comes back from GetRole as null.
            Assert.Null(server.GetRole("K2:Missing"));
        }
    }
}
