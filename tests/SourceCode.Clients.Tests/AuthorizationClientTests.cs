/*
 * Exercises AuthorizationClient against FakeHostServer, whose handler receives each remote method
 * name with its arguments and returns the answer. The server records every call's type, method and
 * arguments, and Last holds the latest one. Archive answers are written with ArchiveX in the field
 * order the client reads them; AddEntity and AddIdentity write the two records that recur in them.
 * The last test checks that nothing is sent without a usable connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Authorization;
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;
using Xunit;
using IdentityReference = SourceCode.Authorization.IdentityReference;

namespace SourceCode.Clients.Tests
{
    public class AuthorizationClientTests
    {
        private static readonly Guid ClassId = new Guid("0c2a7a8e-7d0f-4b1e-9a55-3b1f2f6f0a01");
        private static readonly Guid ObjectId = new Guid("0c2a7a8e-7d0f-4b1e-9a55-3b1f2f6f0a02");
        /// <summary>
        /// The user identity that the rights calls are expected to send as its fully qualified name
        /// and identity type.
        /// </summary>
        private static readonly IIdentityReference Jdoe = new IdentityReference(4, new FQName("K2:jdoe"), IdentityType.User);

        /// <summary>
        /// With authenticated false the fake connection reports itself as unauthenticated. The
        /// client gets the connection through its Connection property, not CreateConnection.
        /// </summary>
        private static AuthorizationClient Connect(Func<string, object[], object> handler, out FakeHostServer server, bool authenticated = true)
        {
            server = new FakeHostServer(handler, authenticated);
            return new AuthorizationClient { Connection = server };
        }

        /// <summary>
        /// An entity record: its id, then the name written twice.
        /// </summary>
        private static void AddEntity(ArchiveX ax, Guid id, string name)
        {
            ax.AddGuid(id);
            ax.AddString(name);
            ax.AddString(name);
        }

        /// <summary>
        /// An identity record: id, fully qualified name, the user type as a byte, a true flag and
        /// the name again.
        /// </summary>
        private static void AddIdentity(ArchiveX ax, int id, string fqn)
        {
            ax.AddInt32(id);
            ax.AddString(fqn);
            ax.AddByte((byte)IdentityType.User);
            ax.AddBool(true);
            ax.AddString(fqn);
        }

        [Fact]
        public void ARegisteredClassReadsBackFromTheServer()
        {
            var stored = new Dictionary<Guid, byte[]>();
            // The handler stores each registered archive under the first Guid it holds and answers
            // GetClass with the same bytes. The class read back is therefore a round trip of the
            // client's own serialization.
            AuthorizationClient client = Connect((m, a) =>
            {
                if (m == "RegisterClass")
                {
                    stored[new ArchiveX((byte[])a[0]).GetGuid()] = (byte[])a[0];
                    return ClassId;
                }
                return stored[(Guid)a[0]];
            }, out FakeHostServer server);

            Guid id = client.Register(new AuthorizationClass(ClassId, "Forms", false, true, AuthorizationClass.EmptyEntity, Jdoe));
            IAuthorizationClass read = client.GetClass(ClassId);

            Assert.Equal(ClassId, id);
            Assert.Equal(new[] { "RegisterClass", "GetClass" }, server.Calls.Select(c => c.Method));
            Assert.Equal("SourceCode.Authorization.Runtime.AuthorizationServer", server.Last.Type);
            // The constructor's two flags, false then true, must come back as Inherit and
            // Propagate in that order.
            Assert.Equal((ClassId, "Forms", false, true), (read.ID, read.Name, read.Inherit, read.Propagate));
            Assert.Equal("K2:jdoe", read.Owner.FullyQualifiedName.FQN);
        }

        [Fact]
        public void GetClassesSendsTheCriteriaAndReadsTheTotal()
        {
            var criteria = new Criteria { PageSize = 10, PageIndex = 2 };
            criteria.SortBy(SortProperty.IdentityName, SortDirection.Descending);
            // The reply holds a total of 42 and a count of one, then one class: id, name, two
            // flags, an entity with an empty id and null name, and the owner identity.
            AuthorizationClient client = Connect((m, a) => FakeHostServer.Answer(ax =>
            {
                ax.AddInt32(42);
                ax.AddInt32(1);
                ax.AddGuid(ClassId); ax.AddString("Forms"); ax.AddBool(true); ax.AddBool(false);
                AddEntity(ax, Guid.Empty, null);
                AddIdentity(ax, 4, "K2:jdoe");
            }), out FakeHostServer server);

            IAuthorizationClass only = client.GetClasses(criteria).Single();

            // The criteria archive starts with version 1, and its first two values are the page
            // size 10 and the page index 2. The sort added above follows as its property and
            // direction.
            ArchiveX sent = new ArchiveX((byte[])server.Last.Args[0]);
            Assert.Equal(1, sent.Version);
            Assert.Equal((10, 2, -1, false, true, 1), (sent.GetInt32(), sent.GetInt32(), sent.GetInt32(), sent.GetBool(), sent.GetBool(), sent.GetInt32()));
            Assert.Equal(((int)SortProperty.IdentityName, (int)SortDirection.Descending), (sent.GetInt32(), sent.GetInt32()));
            // Reading the reply writes the total back into the criteria object that the caller
            // passed.
            Assert.Equal(42, criteria.TotalResults);
            Assert.Equal("Forms", only.Name);
        }

        [Fact]
        public void AnObjectAceKeepsItsEntityTypesAndRevokesBothMasks()
        {
            // The ACE reply holds the entity type as one byte, four masks, three entities and two
            // identities; only GetObjectAce is answered.
            AuthorizationClient client = Connect((m, a) => m != "GetObjectAce" ? null : FakeHostServer.Answer(ax =>
            {
                ax.AddByte((byte)EntityType.Object);
                ax.AddInt64(5); ax.AddInt64(2); ax.AddInt64(0); ax.AddInt64(0);
                AddEntity(ax, ObjectId, "Leave");
                AddEntity(ax, ClassId, "Forms");
                AddEntity(ax, ObjectId, "Leave");
                AddIdentity(ax, 4, "K2:jdoe");
                AddIdentity(ax, 1, "K2:admin");
            }), out FakeHostServer server);

            IAuthorizationAce ace = client.GetObjectAce("K2:jdoe", IdentityType.User, ObjectId);
            client.RevokeRights(ace);

            Assert.Equal(new object[] { "K2:jdoe", IdentityType.User, ObjectId }, server.Calls[0].Args);
            // Only one entity type byte is sent, yet the second entity is expected to read as the
            // class and the first and third as the object. The second identity becomes the owner.
            Assert.Equal((EntityType.Object, EntityType.Class, EntityType.Object), (ace.Entity.EntityType, ace.ClassEntity.EntityType, ace.AuthoritativeEntity.EntityType));
            Assert.Equal((ClassId, "K2:admin"), (ace.ClassEntity.ID, ace.OwnerIdentity.FullyQualifiedName.FQN));
            Assert.Equal("RevokeObjectRights", server.Last.Method);
            // The revoke sends the first two masks combined: 5 | 2, binary 101 | 010, gives 111,
            // which is 7.
            Assert.Equal(new object[] { "K2:jdoe", IdentityType.User, ObjectId, 7L }, server.Last.Args);
        }

        [Fact]
        public void RightsCallsFollowTheEntityType()
        {
            AuthorizationClient client = Connect((m, a) => m.StartsWith("IsAuthorized") ? (object)true : null, out FakeHostServer server);
            var cls = new AuthorizationEntity(ClassId, "Forms", EntityType.Class);

            Assert.True(client.IsAuthorized(Jdoe, new AuthorizationObject(ObjectId, "Leave", true, true, cls, AuthorizationObject.EmptyEntity, AuthorizationClass.EmptyEntity, Jdoe), 3L));
            client.GrantRights(Jdoe, cls, 8L);
            // DenyRights on an action entity throws before anything is sent, so the server records
            // only the two calls checked below.
            Assert.Throws<ArgumentOutOfRangeException>(() => client.DenyRights(Jdoe, new AuthorizationEntity(Guid.NewGuid(), "Open", EntityType.Action), 1L));

            Assert.Equal(new[] { "IsAuthorizedForObject", "GrantClassRights" }, server.Calls.Select(c => c.Method));
            Assert.Equal(new object[] { "K2:jdoe", IdentityType.User, ObjectId, 3L }, server.Calls[0].Args);
            Assert.Equal(new object[] { "K2:jdoe", IdentityType.User, ClassId, 8L }, server.Calls[1].Args);
        }

        [Fact]
        public void GetIdentityByTypeSearchesThatKindOnly()
        {
            AuthorizationClient client = Connect((m, a) => FakeHostServer.Answer(ax => AddIdentity(ax, 9, "K2:Sales")), out FakeHostServer server);

            IIdentityReference group = client.GetIdentity("K2:Sales", IdentityType.Group);

            // Asking for a group sends the Groups search option, not the identity type.
            Assert.Equal(new object[] { "K2:Sales", AuthorizationIdentitySearchOptions.Groups }, server.Last.Args);
            Assert.Equal((9, "K2:Sales"), (group.ID, group.FullyQualifiedName.FQN));
        }

        [Fact]
        public void CallsNeedAnOpenAuthenticatedUndisposedConnection()
        {
            var unconnected = new AuthorizationClient();
            AuthorizationClient anonymous = Connect((m, a) => null, out FakeHostServer server, authenticated: false);
            AuthorizationClient disposed = Connect((m, a) => null, out FakeHostServer other);
            disposed.Dispose();

            Assert.Equal("The connection has not been created; call CreateConnection first.", Assert.Throws<InvalidOperationException>(() => unconnected.GetCurrentUser()).Message);
            Assert.Equal("The connection is not authenticated.", Assert.Throws<InvalidOperationException>(() => anonymous.GetCurrentUser()).Message);
            Assert.Contains(typeof(AuthorizationClient).FullName, Assert.Throws<ObjectDisposedException>(() => disposed.GetCurrentUser()).Message);
            // Each failing call throws before sending, as the unauthenticated server's empty call
            // list shows.
            Assert.Empty(server.Calls);
        }
    }
}
