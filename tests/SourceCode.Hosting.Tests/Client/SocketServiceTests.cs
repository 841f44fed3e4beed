/*
 * Runs the socket service in-process on a loopback port and drives it from both ends: through the
 * client API's connection, through the in-host shortcut that skips the socket, and as raw 16-byte
 * headers plus serialized bodies written straight to a TcpClient. The fixture's fakes feed the
 * service its port, product version and session id, and route every server call to Answer, which
 * records it in Calls. One fixture is shared by the test class. Only UnloadStopsListeningOnThePort
 * builds and disposes a second one on another port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;
using SourceCode.SocketService;
using Xunit;

namespace SourceCode.Hosting.Tests.Client
{
    /// <summary>
    /// The socket service as the host loads it (Init, SetSessionManager, then the running event),
    /// listening on a free loopback port, with the host's managers as fakes.
    /// </summary>
    public sealed class SocketServiceFixture : IDisposable
    {
        public readonly int Port = FreePort();
        public readonly List<string> Calls = new List<string>();
        public readonly AsyncSocketService Service = new AsyncSocketService();

        public SocketServiceFixture()
        {
            // Only the Port getter is answered; every other configuration member gets null or its
            // type's default from Fake.
            var configuration = Fake<IConfigurationManager>.Create((name, args) => name == "get_Port" ? (object)Port : null);
            // The client later reads this version back through ServerInfo.ProductVersion.
            var environment = Fake<IHostEnvironment>.Create((name, args) => name == "get_ProductVersion" ? "5.6" : null);
            var loadBalancing = Fake<ILoadBalancedServerManager>.Create((name, args) => name == "get_Environment" ? environment : null);
            var session = Fake<IHostSession>.Create();
            // "cookie-1" from StartSession becomes the last segment of the client's session
            // cookie.
            var sessions = Fake<ISessionManager>.Create((name, args) =>
                name == "StartSession" ? "cookie-1" : name == "GetActiveSession" ? session : null);
            var security = Fake<ISecurityManager>.Create();
            var logger = Fake<ILogger>.Create();
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
            {
                switch (name)
                {
                    case "GetHostedService": return logger;
                    case "GetLoadBalancedServerManagerContext": return loadBalancing;
                    case "GetSecurityManagerContext": return security;
                    case "GetSessionManagerContext": return sessions;
                    case "GetConfigurationManagerContext": return configuration;
                    default: return null;
                }
            });
            // SessionMarshal's first three arguments are taken as type name, method name and
            // parameter array and handed to Answer. That makes Answer the server side of every
            // client call in these tests.
            var server = Fake<IServerMarshaling>.Create((name, args) =>
                name == "SessionMarshal" ? Answer((string)args[0], (string)args[1], (object[])args[2]) :
                name == "GetConfigurationManagerContext" ? configuration : null);

            Service.Init(services, server);
            Service.SetSessionManager(sessions);
            ((ISupportLoadBalancedEvents)Service).OnServerRunning(Fake<ILoadBalancedServer>.Create());
        }

        public string ConnectionString => "Host=127.0.0.1;Port=" + Port + ";Integrated=True;IsPrimaryLogin=True;Authenticate=False";

        private object Answer(string typeName, string methodName, object[] parameters)
        {
            // The lock serializes additions when calls arrive on the service's own threads.
            lock (Calls) Calls.Add(typeName + "." + methodName);
            switch (methodName)
            {
                // Any method other than these two throws. For example, RemoveSecurityLabel("K2")
                // fails with "Label K2 is in use.", built from its first parameter.
                case "GetSecurityProviderList": return new[] { "K2", "AD" };
                // True only for the provider name "K2", so "Other" gives false.
                case "CheckSecurityEntry": return (string)parameters[0] == "K2";
                default: throw new InvalidOperationException("Label " + parameters[0] + " is in use.");
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port. The listener is stopped so the
        /// service, or nobody, can take it.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Service.Unload();
        }
    }

    /// <summary>
    /// IClassFixture gives every test here the same started service. It is unloaded once, after the
    /// last test.
    /// </summary>
    public class SocketServiceTests : IClassFixture<SocketServiceFixture>
    {
        private readonly SocketServiceFixture _server;

        public SocketServiceTests(SocketServiceFixture server)
        {
            _server = server;
        }

        [Fact]
        public void BaseApiClientCallsTheServerOverTheSocketAndGetsItsAnswer()
        {
            var api = new SecurityManagementAPI();
            Assert.True(api.CreateConnection().Open(_server.ConnectionString));
            try
            {
                Assert.Equal(new[] { "K2", "AD" }, api.GetSecurityProviderList());
                Assert.True(api.CheckSecurityEntry("K2"));
                Assert.False(api.CheckSecurityEntry("Other"));
                // The recorded type-qualified name shows the call went through SessionMarshal to
                // Answer.
                Assert.Contains("SourceCode.Hosting.Servers.SecurityManagement.CheckSecurityEntry", _server.Calls);

                Assert.Equal("5.6", api.Connection.ServerInfo.ProductVersion);
                string cookie = api.Connection.GetSessionCookie();
                Assert.StartsWith("k2-tcp://", cookie);
                // The cookie ends with the fixture's port and the session id from the fake session
                // manager, e.g. ":50123/cookie-1".
                Assert.EndsWith(":" + _server.Port + "/cookie-1", cookie);
            }
            finally
            {
                api.DeleteConnection();
            }
        }

        [Fact]
        public void InsideTheHostALocalConnectionGoesToTheServiceWithoutTheSocket()
        {
            // The fake server context hands out the fixture's service when asked for
            // IServerMarshalingService. The client can then reach it without a socket.
            HostServerContext.Current = Fake<IServerContext>.Create((name, args) =>
                name == "GetService" && (Type)args[0] == typeof(IServerMarshalingService) ? _server.Service : null);
            var api = new SecurityManagementAPI();
            try
            {
                // The fixture does not listen on port 1, so a successful call here proves the
                // socket was bypassed.
                Assert.True(api.CreateConnection().Open("Host=localhost;Port=1;Authenticate=False"));
                Assert.Equal(new[] { "K2", "AD" }, api.GetSecurityProviderList());
            }
            finally
            {
                api.DeleteConnection();
                // Resetting to null keeps later tests going over the socket.
                HostServerContext.Current = null;
            }
        }

        [Fact]
        public void ServerExceptionIsThrownOnTheClientAndTheConnectionStaysUsable()
        {
            var api = new SecurityManagementAPI();
            api.CreateConnection().Open(_server.ConnectionString);
            try
            {
                var error = Assert.Throws<InvalidOperationException>(() => api.RemoveSecurityLabel("K2"));
                Assert.Equal("Label K2 is in use.", error.Message);
                // A second call on the same connection still succeeds after the failed one.
                Assert.True(api.CheckSecurityEntry("K2"));
            }
            finally
            {
                api.DeleteConnection();
            }
        }

        [Fact]
        public void ServiceFramesAnswersAndRejectsUnknownMessagesAndConnections()
        {
            using (var client = new TcpClient("127.0.0.1", _server.Port))
            {
                NetworkStream stream = client.GetStream();
                var packet = new ArchiveX();
                // A body holding only version 12 is sent under message type 0x1234, which the
                // service does not handle.
                packet.AddVersion(12);
                packet.Update();
                var header = new MemoryStream();
                var writer = new BinaryWriter(header);
                // The header is 16 bytes: uint at offset 0, ushort at 4, message type ushort at 6,
                // uint at 8, and body length uint at 12.
                writer.Write(0x44484353u);
                writer.Write((ushort)1);
                writer.Write((ushort)0x1234);
                writer.Write(0u);
                writer.Write((uint)packet.Size);
                stream.Write(header.ToArray(), 0, 16);
                stream.Write(packet.Buffer, 0, packet.Size);

                byte[] response = ReadExactly(stream, 16);
                Assert.Equal(0x44484353u, BitConverter.ToUInt32(response, 0));
                // An error reply uses type 0xFF00, and its body carries the exception object.
                Assert.Equal(0xFF00, BitConverter.ToUInt16(response, 6));
                // The body length read from offset 12 decides how many more bytes to read.
                var answer = new ArchiveX(ReadExactly(stream, (int)BitConverter.ToUInt32(response, 12)));
                Assert.IsType<NotSupportedException>(answer.GetObject());
            }

            using (var client = new TcpClient("127.0.0.1", _server.Port))
            {
                // An 8-byte header that does not start with the expected value is rejected.
                client.GetStream().Write(new byte[] { 0xFF, 2, 3, 4, 5, 6, 7, 8 }, 0, 8);
                // A Read that returns 0 means the service closed the connection. The timeout turns
                // a hang into an exception after 10 seconds.
                client.ReceiveTimeout = 10000;
                Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
            }
        }

        [Fact]
        public void OlderCallPacketTakesItsTypeListAndRefusesAnyOtherSerializedType()
        {
            ushort messageType;
            // A Type[] of {string} is accepted: the reply type is 0x100, followed by a bool and
            // the call's result, false for "Other".
            ArchiveX answer = SendOlderCall(new[] { typeof(string) }, out messageType);
            Assert.Equal(0x100, messageType);
            Assert.True(answer.GetBool());
            Assert.Equal(false, answer.GetObject());

            // Any object other than a type list in that slot is refused with an error reply
            // holding a SerializationException.
            answer = SendOlderCall(new Version(4, 6), out messageType);
            Assert.Equal(0xFF00, messageType);
            Assert.IsType<System.Runtime.Serialization.SerializationException>(answer.GetObject());
        }

        private ArchiveX SendOlderCall(object parameterTypes, out ushort messageType)
        {
            // Body layout: version 8, type name, method name, argument count 1, parameter types,
            // the argument "Other", then a bool array.
            var packet = new ArchiveX();
            packet.AddVersion(8);
            packet.AddString("SourceCode.Hosting.Servers.SecurityManagement");
            packet.AddString("CheckSecurityEntry");
            packet.AddInt32(1);
            packet.AddObject(parameterTypes);
            packet.AddString("Other");
            packet.AddObject(new[] { false });
            packet.Update();
            using (var client = new TcpClient("127.0.0.1", _server.Port))
            {
                NetworkStream stream = client.GetStream();
                // Unlike the raw test, the header goes straight onto the stream, with the body
                // following through the same writer.
                var header = new BinaryWriter(stream);
                header.Write(0x44484353u);
                header.Write((ushort)1);
                header.Write((ushort)8);
                header.Write(0u);
                header.Write((uint)packet.Size);
                header.Write(packet.Buffer, 0, packet.Size);

                byte[] response = ReadExactly(stream, 16);
                messageType = BitConverter.ToUInt16(response, 6);
                return new ArchiveX(ReadExactly(stream, (int)BitConverter.ToUInt32(response, 12)));
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            // Read may return fewer bytes than asked, so the loop continues until count bytes are
            // in. A 0 read means the connection closed early and fails the test.
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                Assert.NotEqual(0, n);
                read += n;
            }
            return buffer;
        }

        [Fact]
        public void UnloadStopsListeningOnThePort()
        {
            // A separate fixture on its own port, so unloading it leaves the shared service
            // running.
            var other = new SocketServiceFixture();
            using (new TcpClient("127.0.0.1", other.Port))
            {
            }
            other.Dispose();
            // After Unload, nothing accepts connections on that port, so connecting is refused.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", other.Port));
        }

        [Fact]
        public void OpenFailsWithoutAServerHostOrPortAndCallsNeedAnOpenConnection()
        {
            var api = new SecurityManagementAPI();
            api.CreateConnection();
            // A free port has no listener, so Open throws SocketException and the connection stays
            // unconnected.
            Assert.Throws<SocketException>(() => api.Connection.Open("Host=127.0.0.1;Port=" + SocketServiceFixture.FreePort() + ";Authenticate=False"));
            Assert.False(api.Connection.IsConnected);

            // Without a Port entry, Open fails with an authentication error rather than a socket
            // error.
            var error = Assert.Throws<AuthenticationException>(() => new SecurityManagementAPI().CreateConnection().Open("Host=127.0.0.1;Authenticate=False"));
            Assert.Equal(AuthExceptionCode.AuthenticationFailed, error.ExceptionCode);

            // A call on an API with no connection created fails with APICommunicationException.
            Assert.Throws<APICommunicationException>(() => new SecurityManagementAPI().GetPrimarySecurityProvider());
        }
    }
}
