/*
 * Tests the user-role manager client against a fake host connection that keeps every call's type,
 * method and arguments and answers through the handler each test supplies. Every test builds a
 * client with Connect, calls one client method, then checks two things: what the client sent,
 * through server.Last or server.Calls, and how it parsed the XML answer into users or groups. The
 * handler's return value is the whole answer, so each test fixes the server's reply up front.
 * Argument checks must throw before the connection is touched, which the empty call list proves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Client;
using Xunit;

namespace SourceCode.Clients.Tests
{
    public class UserRoleManagerClientTests
    {
        /// <summary>
        /// The marker the runtime reads as null (UserRoleManagerServer.SCNULL in part 074).
        /// </summary>
        private const string ServerNull = "_scnull_";

        /// <summary>
        /// The handler gets the method name and the argument array of each call and returns the raw
        /// answer the client will parse. The fake is handed back through the out parameter so a
        /// test can inspect what was sent.
        /// </summary>
        private static UserRoleManagerServer Connect(Func<string, object[], object> handler, out FakeHostServer server)
        {
            server = new FakeHostServer(handler);
            return new UserRoleManagerServer { Connection = server };
        }

        /// <summary>
        /// Builds one user element in the answer format; properties is inner XML whose child
        /// elements become property entries, so an email element is read back as
        /// Properties["email"].
        /// </summary>
        private static string User(string fqn, string name, string properties = "") =>
            "<user><userid>" + fqn + "</userid><name>" + name + "</name><properties>" + properties + "</properties></user>";

        [Fact]
        public void GetUserQualifiesTheNameAndSplitsTheCertificates()
        {
            // Two base64 blobs are joined by the separator token, so a client that splits on it
            // and decodes each part yields the byte arrays {1, 2} and {3}.
            string certificates = Convert.ToBase64String(new byte[] { 1, 2 }) + "BREAKHERE" + Convert.ToBase64String(new byte[] { 3 });
            UserRoleManagerServer client = Connect((m, a) => User("K2:jdoe", "jdoe", "<email>j@x.org</email><UserCertificate>" + certificates + "</UserCertificate>"), out FakeHostServer server);

            // The bare name and the label are joined with a colon before sending, and the null
            // third argument goes out as an empty string, not as the null marker that FindUsers
            // uses.
            IUser user = client.GetUser("jdoe", "K2", null);

            Assert.Equal("SourceCode.Security.UserRoleManager.Runtime.UserRoleManagerServer", server.Last.Type);
            Assert.Equal(("GetUser", "K2:jdoe", ""), (server.Last.Method, server.Last.Args[0], server.Last.Args[1]));
            Assert.Equal(("K2:jdoe", "jdoe", "j@x.org"), (user.UserID, user.UserName, user.Properties["email"]));
            Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 3 } }, (List<byte[]>)user.Properties["UserCertificate"]);
        }

        [Fact]
        public void NamesWithoutALabelAreRefusedBeforeAnyCall()
        {
            // The handler returns null but must never run: every call below fails its argument
            // check first.
            UserRoleManagerServer client = Connect((m, a) => null, out FakeHostServer server);

            // A name with no label prefix and a null label parameter is refused with the message
            // that offers both ways of giving the label.
            Assert.Equal("The fully qualified name should begin with the label name and be in the format LabelName:Name or the label name parameter should be set.",
                Assert.Throws<ArgumentException>(() => client.GetGroup("Sales", null, null)).Message);
            // The two-argument overload refuses an unqualified name with the shorter message,
            // which offers no label parameter.
            Assert.Equal("The fully qualified name should begin with the label name and be in the format LabelName:Name",
                Assert.Throws<ArgumentException>(() => client.GetUser("jdoe", "extra")).Message);
            // The name is already qualified here, yet an empty label parameter is still refused.
            Assert.Equal("Label name cannot be null or empty.",
                Assert.Throws<ArgumentException>(() => client.FindUsers("K2:Sales", new Dictionary<string, object>(), "")).Message);
            Assert.Empty(server.Calls);
        }

        [Fact]
        public void FindUsersSendsNullsAsTheServersMarkerAndReadsTheUsers()
        {
            UserRoleManagerServer client = Connect((m, a) => "<users>" + User("K2:ann", "ann") + User("K2:bob", "bob") + "</users>", out FakeHostServer server);

            // Both the search name and the email value are null, so both should reach the server
            // as the marker.
            IUserCollection users = client.FindUsers(null, new Dictionary<string, object> { { "email", null }, { "name", "a*" } }, "K2");

            // Nulls at either level, top argument or dictionary value, become the marker; the
            // pattern "a*" and the label pass through unchanged.
            Assert.Equal(new object[] { ServerNull, new Dictionary<string, object> { { "email", ServerNull }, { "name", "a*" } }, "K2" }, server.Last.Args);
            Assert.Equal(new[] { "K2:ann", "K2:bob" }, users.Cast<IUser>().Select(u => u.UserID));
            // The collection indexer is 1-based: index 2 is the second user in answer order.
            Assert.Equal("bob", users[2].UserName);
        }

        [Fact]
        public void FindGroupsReadsTheGroupsAndAnEmptyAnswerIsAnEmptyList()
        {
            string answer = "<groups><group><groupid>K2:Sales</groupid><name>Sales</name><properties><description>All sales</description></properties></group></groups>";
            UserRoleManagerServer client = Connect((m, a) => answer, out FakeHostServer server);

            IGroupCollection groups = client.FindGroups("K2:ann", new Dictionary<string, object>(), "K2");
            // The handler lambda reads the captured variable at call time, so clearing it changes
            // only the second call's answer.
            answer = "";
            IGroupCollection none = client.FindGroups("K2:ann", new Dictionary<string, object>(), "K2");

            Assert.Equal(("FindGroups", "K2:ann"), (server.Calls[0].Method, server.Calls[0].Args[0]));
            IGroup sales = groups.Cast<IGroup>().Single();
            Assert.Equal(("K2:Sales", "Sales", "All sales"), (sales.GroupID, sales.GroupName, sales.Properties["description"]));
            // An empty answer string yields an empty collection rather than a parse error.
            Assert.Empty(none.Cast<IGroup>());
        }

        [Fact]
        public void ResolveQueueReadsTheRolesUsersAndResolveQueueExHidesFaults()
        {
            // Only ResolveQueue gets an answer; any other method, ResolveQueueEx's call included,
            // makes the handler throw.
            UserRoleManagerServer client = Connect((m, a) => m == "ResolveQueue" ? (object)("<users>" + User("K2:ann", "ann") + "</users>") : throw new InvalidOperationException("down"), out FakeHostServer server);

            IUserCollection members = client.ResolveQueue("K2:Approvers", true);
            string[] names = client.ResolveQueueEx("K2:Approvers");

            // The boolean flag is sent as given, next to the qualified role name.
            Assert.Equal(new object[] { "K2:Approvers", true }, server.Calls[0].Args);
            // Index 1 is the first user, since the indexer is 1-based.
            Assert.Equal("K2:ann", members[1].UserID);
            // ResolveQueueEx returns null when its call throws instead of passing the exception
            // on.
            Assert.Null(names);
        }
    }
}
