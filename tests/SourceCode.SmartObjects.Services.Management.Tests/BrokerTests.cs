/*
 * Drives four service brokers through a host that first describes each one from configuration
 * settings and then executes one method. Each test checks the described objects and how far a call
 * gets. The task allocation and generic settings brokers point at an unreachable port or database,
 * so a passing call returns no rows and leaves a message. The user role manager broker gets
 * identity and security services built from fakes that answer each call by member name, and its
 * rows are read back. The workflow broker talks to a loopback workflow server and must throw once
 * it reaches the log database.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.K2GenericSettings;
using SourceCode.SmartObjects.Services.TaskAllocation;
using SourceCode.SmartObjects.Services.UserRoleManagerService;
using SourceCode.SmartObjects.Services.Workflow;
using SourceCode.Workflow.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Management.Tests
{
    public class BrokerTests
    {
        // A port on this machine where no host server listens, and a database server that is
        // not there: each call runs up to the server and fails there.
        const string NoDatabase = "Data Source=127.0.0.1,1;Initial Catalog=K2;Integrated Security=True;Connect Timeout=1";

        /// <summary>
        /// Both settings name port 1 on the loopback address. Describe must still succeed, so
        /// describing makes no call that has to reach the server, while the role lookup behind
        /// GetLeastWork has to connect and fails.
        /// </summary>
        [Fact]
        public void TaskAllocation_DescribesItsObjects_AndRunsUpToTheHostServersRoleLookup()
        {
            var host = new BrokerHost(typeof(TaskAllocationService));
            host.Describe(new Dictionary<string, string> { { "K2Server", "127.0.0.1" }, { "K2ServerPort", "1" } });
            var role = host.Object("TaskAllocRole");
            // The role object is checked through its described method list: GetRoundRobin must
            // appear even though only GetLeastWork is executed.
            Assert.Contains(role.Descendants("method"), m => (string)m.Attribute("name") == "GetRoundRobin");

            // Inputs are keyed by property name, and the trailing arguments name the return
            // properties read into each row.
            var rows = host.Execute("TaskAllocRole", "GetLeastWork", new Dictionary<string, string> { { "RoleName", "Approvers" } }, "UserName");

            // Closing the connection that never opened reports the socket.
            Assert.Null(rows);
            Assert.Contains("socket", host.Messages);
        }

        /// <summary>
        /// The connection string has a one-second connect timeout, so Load fails quickly at the
        /// database rather than waiting.
        /// </summary>
        [Fact]
        public void GenericSettings_DescribesPersonalAndSharedSettings_AndLoadRunsUpToTheDatabase()
        {
            var host = new BrokerHost(typeof(K2GenericSettingsService));
            host.Describe(new Dictionary<string, string> { { "ConnectionString", NoDatabase } });
            // The object names come from SharedSetting and PersonalSetting.InternalName rather
            // than from literals.
            Assert.NotNull(host.Object(SharedSetting.InternalName));

            var rows = host.Execute(PersonalSetting.InternalName, "Load", new Dictionary<string, string> { { "SectionName", "Reports" }, { "GenericID", "1" }, { "SettingKey", "Columns" } }, "SettingValue");

            Assert.Null(rows);
            // Any message passes; the wording of the database failure is not checked.
            Assert.NotEmpty(host.Messages);
        }
    
        /// <summary>
        /// The host's identity service, holding one group. Every role holds two users named alike
        /// and the group.
        /// </summary>
        static IServiceMarshalling Identities()
        {
            // The group answers its name, type and property bag. Its Email is an empty string,
            // which the GetGroup test expects to come back as DBNull.
            var group = Fake<ICachedIdentity>.Create((name, args) =>
            {
                switch (name)
                {
                    case "get_FullyQualifiedName": return new FQName("K2:DOMAIN\\Sales");
                    case "get_Type": return IdentityType.Group;
                    case "get_Properties": return new Dictionary<string, object> { { "Name", "Sales" }, { "Description", "Sales team" }, { "Email", "" } };
                }
                return null;
            });
            // Each user fake differs only in its fully qualified name. Both carry the display name
            // Ann, so only the FQN tells them apart.
            ICachedIdentity User(string fqn) => Fake<ICachedIdentity>.Create((name, args) =>
                name == "get_FullyQualifiedName" ? new FQName(fqn) : name == "get_Type" ? (object)IdentityType.User : name == "get_Properties" ? new Dictionary<string, object> { { "Name", "Ann" } } : null);
            // The role holds two users with the same name plus the group, so GetRoleUserNames must
            // list both users and leave out the group.
            var roleMembers = new[] { User("K2:CORP\\ann"), User("K2:EU\\ann"), group };
            // GetIdentityMembers returns all three members whatever it is asked.
            // GetIdentityFromName returns the group only for the exact FQN with the Group type,
            // and null for anything else.
            var identities = Fake<IIdentityService>.Create((name, args) => name == "GetIdentityMembers" ? roleMembers :
                name == "GetIdentityFromName" && ((FQName)args[0]).FQN == "K2:DOMAIN\\Sales" && (IdentityType)args[1] == IdentityType.Group ? group : null);
            // The marshalling fake hands out the identity service only when asked for
            // IIdentityService by type; every other hosted service comes back null.
            return Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" && (Type)args[0] == typeof(IIdentityService) ? identities : null);
        }

        [Fact]
        public void UserRoleManager_DescribesLabelsUsersGroupsAndRoles_AndReadsAGroupFromTheIdentityService()
        {
            // The security manager turns any name into an FQName unchanged, so the FQN input
            // reaches the identity service exactly as given.
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetFullyQualifiedName" ? new FQName((string)args[0]) : null);
            // The identity marshalling is passed first and the server marshalling second. The
            // server marshalling yields only the security manager context.
            var host = new BrokerHost(typeof(URMService), Identities(), Fake<IServerMarshaling>.Create((name, args) => name == "GetSecurityManagerContext" ? security : null));
            host.Describe(new Dictionary<string, string>());
            Assert.NotNull(host.Object("Label"));
            Assert.NotNull(host.Object("Role"));

            // Reads the group by its FQN. Name and Description come from the fake's property bag.
            var rows = host.Execute("Group", "GetGroup", new Dictionary<string, string> { { "FQN", "K2:DOMAIN\\Sales" } }, "GroupName", "Name", "Description", "Email");

            // Passing Messages as the failure text shows the broker's own error whenever the call
            // returned null.
            Assert.True(rows != null, host.Messages);
            var row = rows.Single();
            Assert.Equal("K2:DOMAIN\\Sales", row["FQN"]);
            Assert.Equal("Sales team", row["Description"]);
            // A blank address is left out rather than copied.
            Assert.Equal(DBNull.Value, row["Email"]);
        }

        [Fact]
        public void UserRoleManager_ListsTheUsersOfARoleByFqn_SoUsersSharingANameAreAllListedAndGroupsAreNot()
        {
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetFullyQualifiedName" ? new FQName((string)args[0]) : null);
            var host = new BrokerHost(typeof(URMService), Identities(), Fake<IServerMarshaling>.Create((name, args) => name == "GetSecurityManagerContext" ? security : null));
            host.Describe(new Dictionary<string, string>());

            // The fake ignores the role name and returns the same members for any role.
            var rows = host.Execute("User", "GetRoleUserNames", new Dictionary<string, string> { { "roleName", "Approvers" } }, "UserNameList");

            Assert.True(rows != null, host.Messages);
            // The list is an XML string of value elements in member order, keyed by full FQN. That
            // keeps the two Ann users distinct and leaves the group out.
            Assert.Equal("<values><value>K2:CORP\\ann</value><value>K2:EU\\ann</value></values>", rows.Single()["UserNameList"]);
        }
    
        [Fact]
        public void Workflow_DescribeOpensTheWorkflowServerAndStopsAtTheLogDatabase()
        {
            // The loopback server records each request name in Calls and answers the requests
            // registered with On.
            using (var server = new LoopbackWorkflowServer())
            {
                // Authentication is answered with a user record, so opening the workflow
                // connection succeeds and Describe goes on to the log database.
                server.On("AuthConStr", ar =>
                {
                    var answer = LoopbackWorkflowServer.Answer();
                    LoopbackWorkflowServer.WriteUser(answer, "K2:DOMAIN\\jane", "jane");
                    return answer;
                });
                var host = new BrokerHost(typeof(WorkflowService));

                // Describe must throw once it reaches the unreachable log database; any exception
                // type passes.
                Assert.ThrowsAny<Exception>(() => host.Describe(new Dictionary<string, string>
                {
                    { "Workflow Server", "Host=127.0.0.1;Port=" + server.Port + ";Integrated=False;IsPrimaryLogin=True;Authenticate=True;UserID=DOMAIN\\jane;Password=p" },
                    { "Workflow LogDB Connection String", NoDatabase },
                    { "Workflow DB Connection String", NoDatabase }
                }));
                // Finding AuthConStr in Calls shows the failure came after the workflow server was
                // contacted, not before.
                Assert.Contains("AuthConStr", server.Calls);
            }
        }
    }
}
