using System;
using System.Collections;
using System.Reflection;
using SourceCode.KO;
using SourceCode.Logging;
using SourceCode.Workflow.Runtime;
using Xunit;

namespace SourceCode.KO.Tests
{
    /// <summary>
    /// How the server reaches other servers: IPC targets named as this server go in-process,
    /// others over the network; cluster messages written by one server are read back by another.
    /// </summary>
    [Collection("Workflow server")]
    public class IpcAndClusterTests
    {
        private readonly WorkflowServerFixture _fixture;

        public IpcAndClusterTests(WorkflowServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void IpcTargetsNamedAsThisServerStayInProcessAndOthersGoOverTheNetwork()
        {
            bool local = false;
            foreach (string name in new[] { null, "", " localhost ", "LOCAL", Environment.MachineName.ToUpper() })
            {
                Assert.Equal(Environment.MachineName, K2IPC.IsServerNameLocal(name, ref local));
                Assert.True(local, name);
            }
            Assert.Equal("Other", K2IPC.IsServerNameLocal(" Other ", ref local));
            Assert.False(local);

            var args = new object[] { "", "localhost", "0", "unchanged" };
            Assert.IsType<InternalCommunication>(CreateConnection.Invoke(null, args));
            Assert.Equal("unchanged", args[3]);

            // 127.0.0.1 is not one of this server's names: the remote sign-on reaches this
            // server through its port and is refused there, as it has not finished starting.
            args = new object[] { "", "127.0.0.1", _fixture.Port.ToString(), "unchanged" };
            var error = Assert.Throws<TargetInvocationException>(() => CreateConnection.Invoke(null, args));
            Assert.Equal("K2IPC.CreateConnection", Assert.IsType<LoggerException>(error.InnerException).Source);
            Assert.Equal("unchanged", args[3]);
        }

        // Its return type, the workflow client's connection interface, is internal to the client.
        private static readonly MethodInfo CreateConnection = typeof(K2IPC).GetMethod("CreateConnection");

        [Fact]
        public void ACallToStartAnInstanceOnAConnectionThatHasNotSignedOnIsRefused()
        {
            var sent = new ArrayList();
            var connection = new ClientConnection { m_Version = 19, m_Connection = Fake<IK2Connection>.Create((name, args) => { sent.Add(name); return null; }) };
            bool anonymous = K2Server.m_Anonymous;
            K2Server.m_Anonymous = true;
            try
            {
                // An anonymous sign-on whose rights cannot be read leaves the connection with
                // its user but not signed on.
                connection.m_RecvBuf = Call("AuthConStr", call => call.AddString("Anonymous"));
                EvlaRix.Marshal(connection);
            }
            finally
            {
                K2Server.m_Anonymous = anonymous;
            }
            Assert.NotEqual(AuthState.Ok, connection.m_AuthState);
            sent.Clear();

            connection.m_RecvBuf = Call("RecvIPCSync", call => { new IPC().Save(call); call.AddString("Label:someone"); });
            Assert.ThrowsAny<Exception>(() => EvlaRix.Marshal(connection));
            Assert.Equal("Anonymous", connection.m_User.FQN);
            Assert.Empty(sent);
        }

        private static byte[] Call(string method, Action<ArchiveX> arguments)
        {
            var call = new ArchiveX();
            call.AddVersion(19);
            call.AddString(method);
            arguments(call);
            call.Update();
            return call.GetBytes();
        }

        [Fact]
        public void ThresholdChangesBroadcastToTheClusterAreReadBackByTheirOwnKind()
        {
            var sent = new ArrayList();
            IDataService saved = K2Cluster.m_DataService;
            K2Cluster.m_DataService = Fake<IDataService>.Create((name, args) =>
            {
                if (name == "ClusterBroadcast")
                    sent.Add(new ArchiveX(((ArchiveX)args[1]).GetBytes()));
                return null;
            });
            try
            {
                EvlaRix.BroadcastServerThresholdChange(new ProcSetThreshold(7, TimeSpan.FromHours(1), 70, TimeSpan.FromHours(2), true));
                K2Cluster.ReadMessages(sent);
                Assert.Equal(7, K2Server.m_DefaultProcInstCount);
                Assert.Equal(TimeSpan.FromHours(1), K2Server.m_DefaultProcInstTimespan);
                Assert.Equal(70, K2Server.m_DefaultActInstCount);
                Assert.Equal(TimeSpan.FromHours(2), K2Server.m_DefaultActInstTimespan);

                // A process set's threshold leaves the server's defaults alone.
                sent.Clear();
                EvlaRix.BroadcastProcSetThresholdChange(12, new ProcSetThreshold(3, TimeSpan.FromMinutes(5), 30, TimeSpan.FromMinutes(10), false));
                K2Cluster.ReadMessages(sent);
                Assert.Equal(7, K2Server.m_DefaultProcInstCount);
                Assert.Equal(70, K2Server.m_DefaultActInstCount);
            }
            finally
            {
                K2Cluster.m_DataService = saved;
            }
        }
    }
}
