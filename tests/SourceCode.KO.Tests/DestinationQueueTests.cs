/*
 * Builds destination queue 901 with four users and fakes the identity service so that the group
 * K2:DOMAIN\Sales has members ann, bob and dan. It then runs the queue's refresh. The refresh
 * works out each member's new flag and then throws when it opens the workflow database connection,
 * and the test checks the flags left behind. The static identity service is swapped only for the
 * run and restored afterwards.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.KO;
using SourceCode.Logging;
using Xunit;

namespace SourceCode.KO.Tests
{
    /// <summary>
    /// A destination queue's refresh: its members are compared with the directory group it is
    /// named after, and each member is marked as staying, joining or leaving.
    /// </summary>
    [Collection("Workflow server")]
    public class DestinationQueueTests
    {
        /// <summary>
        /// Taking the fixture makes the "Workflow server" collection set up the shared server
        /// before this test runs.
        /// </summary>
        public DestinationQueueTests(WorkflowServerFixture fixture)
        {
        }

        [Fact]
        public void ARefreshMarksMembersAsStayingJoiningOrLeavingAndDropsThoseWhoHadAlreadyLeft()
        {
            var queue = new DestQueue(901, "Root", "K2:DOMAIN\\Sales", string.Empty, 600);
            queue.m_Users.Add("K2:DOMAIN\\ann", 0);
            queue.m_Users.Add("K2:DOMAIN\\bob", -1);
            queue.m_Users.Add("K2:DOMAIN\\cat", 0);
            queue.m_Users.Add("K2:DOMAIN\\eve", -1);
            var group = Identity("K2:DOMAIN\\Sales");
            var members = new List<ICachedIdentity> { Identity("K2:DOMAIN\\ann"), Identity("K2:DOMAIN\\bob"), Identity("K2:DOMAIN\\dan") };

            // K2Server.m_IdentityService is static, so the previous value is saved here and
            // restored in finally for the other tests.
            IIdentityService saved = K2Server.m_IdentityService;
            // GetIdentityFromName answers only for the Sales name, and GetIdentityMembers answers
            // only when handed that same group object; every other call gets null.
            K2Server.m_IdentityService = Fake<IIdentityService>.Create((name, args) =>
                name == "GetIdentityFromName" && ((FQName)args[0]).FQN == "K2:DOMAIN\\Sales" ? group
                : name == "GetIdentityMembers" && args[0] == group ? members : (object)null);
            // These static tables may still be null here, so they are created, with the name
            // lookup ignoring case, before the queue is added.
            if (K2DestQueue.m_DestQueues == null)
            {
                K2DestQueue.m_DestQueues = new Dictionary<int, DestQueue>();
                K2DestQueue.m_DestQueueLookup = new Dictionary<string, DestQueue>(StringComparer.CurrentCultureIgnoreCase);
            }
            K2DestQueue.AddDestQueue(queue);
            try
            {
                // The new members are worked out before they are saved, the call that needs the
                // workflow database.
                Assert.Equal("K2Sql.OpenConnection", Assert.Throws<LoggerException>(() => K2DestQueue.RunDestQueue(901)).Source);
            }
            finally
            {
                K2Server.m_IdentityService = saved;
            }

            // ann was 0 and is still a member, so 0; bob was -1 and is back, so 1; cat was 0 and
            // is gone, so -1; dan is new, so 1; eve was -1 and is gone, so she is dropped.
            Assert.Equal(new Dictionary<string, sbyte>
            {
                { "K2:DOMAIN\\ann", 0 }, { "K2:DOMAIN\\bob", 1 }, { "K2:DOMAIN\\cat", -1 }, { "K2:DOMAIN\\dan", 1 },
            }, queue.m_Users);
            Assert.True(queue.m_Modified);
            // Count 3 is ann, bob and dan, so cat, who is marked -1, is not counted, and
            // ContainsUser matches bob whatever the case.
            Assert.Equal(3, queue.Count);
            Assert.True(queue.ContainsUser("k2:domain\\BOB"));
            Assert.False(queue.ContainsUser("K2:DOMAIN\\cat"));
        }

        /// <summary>
        /// Answers FullyQualifiedName and Type, as a user, and returns null for every other member.
        /// </summary>
        private static ICachedIdentity Identity(string fqn)
        {
            return Fake<ICachedIdentity>.Create((name, args) =>
                name == "get_FullyQualifiedName" ? new FQName(fqn) : name == "get_Type" ? (object)IdentityType.User : null);
        }
    }
}
