using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Interfaces;
using SourceCode.Serialization;
using Xunit;

namespace SourceCode.SmartObjects.Runtime.Tests
{
    /// <summary>
    /// The SmartObject client and management servers as the host server has them: enrolled by type
    /// name from the hostedTypes of the configuration, then hosted as the type loader hosts a
    /// licensed server. Without the host server database a client's session is not authenticated,
    /// and without the SmartObject database the servers run up to their first query.
    /// </summary>
    public class HostingTests
    {
        [Fact]
        public void ClientReachesTheClientServerThroughTheHostAndTheServerRunsUpToItsDatabase()
        {
            using (var host = new Host())
            {
                host.Serve(Host.ClientServer);

                var client = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
                client.CreateConnection();
                client.Connection.Open("Host=localhost;Port=1;Authenticate=False");
                var refused = Assert.Throws<AuthenticationException>(() => client.GetSmartObject("Employee"));
                Assert.Equal(AuthExceptionCode.AuthenticationRequired, refused.ExceptionCode);
                Assert.Contains(Host.ClientServer + ".GetSmartObject", refused.Message);

                var error = Assert.ThrowsAny<Exception>(() => host.Broker.SingletonMarshal(Host.ClientServer, "GetSmartObject", new object[] { "Employee", SmartObjectVersion.Latest }));
                Assert.IsAssignableFrom<DbException>(error.GetBaseException());

                // The other hosted servers query SmartObjects through the service it hosts.
                var service = (ISmartObjectService)host.Engine.GetHostedService(typeof(ISmartObjectService));
                var queryError = Assert.ThrowsAny<Exception>(() => service.ExecuteSQLQueryReader("SELECT * FROM [Employee]", new DacParameterCollection(), false, null));
                Assert.IsAssignableFrom<DbException>(queryError.GetBaseException());
            }
        }

        [Fact]
        public void AnInsertTableOfPlainValuesIsReadAndOneWhoseSchemaNamesAnyOtherTypeIsRefused()
        {
            using (var host = new Host())
            {
                host.Serve(Host.ClientServer);

                var plain = Assert.ThrowsAny<Exception>(() => host.Broker.SingletonMarshal(Host.ClientServer, "ExecuteInstance", new object[] { new byte[0], InsertTable(typeof(Guid), Guid.Empty) }));
                Assert.IsNotType<SerializationException>(plain.GetBaseException());

                var other = Assert.ThrowsAny<Exception>(() => host.Broker.SingletonMarshal(Host.ClientServer, "ExecuteInstance", new object[] { new byte[0], InsertTable(typeof(Version), new Version(1, 2)) }));
                Assert.IsType<SerializationException>(other.GetBaseException());
            }
        }

        /// <summary>
        /// The insert table as the SmartObject client sends it: a gzip-compressed XmlSerializer
        /// form of the table, in an archive.
        /// </summary>
        private static byte[] InsertTable(Type columnType, object value)
        {
            var table = new DataTable("Employee");
            table.Columns.Add("Value", columnType);
            table.Rows.Add(value);
            var archive = new ArchiveX();
            using (var stream = new MemoryStream())
            {
                using (var gz = new GZipStream(stream, CompressionMode.Compress))
                    new XmlSerializer(typeof(DataTable)).Serialize(gz, table);
                archive.AddByteArray(stream.ToArray());
            }
            return archive.Buffer;
        }

        [Fact]
        public void ManagementServerIsHostedAndRunsUpToItsDatabase()
        {
            using (var host = new Host())
            {
                host.Serve(Host.ManagementServer);

                var events = (IEventService)host.Engine.GetHostedService(typeof(IEventService));
                Assert.True(events.IsEventRegistered(Host.ManagementServer, "DeploySmartObjects") && events.IsEventRegistered(Host.ManagementServer, "DeleteSmartObject"));

                var error = Assert.ThrowsAny<Exception>(() => host.Broker.SingletonMarshal(Host.ManagementServer, "GetSmartObjectInfo", new object[] { Guid.NewGuid() }));
                Assert.IsAssignableFrom<DbException>(error.GetBaseException());
            }
        }
    }
}
