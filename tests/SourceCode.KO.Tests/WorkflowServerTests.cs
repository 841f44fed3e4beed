using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using SourceCode.Logging;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using Xunit;

namespace SourceCode.KO.Tests
{
    /// <summary>
    /// The workflow server's jobs as far as they go without SQL Server: its start inside the host,
    /// workflow frames passed on by the host's socket service, and a workflow client opening a
    /// connection through the host's port.
    /// </summary>
    [Collection("Workflow server")]
    public class WorkflowServerTests
    {
        private readonly WorkflowServerFixture _fixture;

        public WorkflowServerTests(WorkflowServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void InitStartsTheServerUpToTheWorkflowDatabase()
        {
            var error = Assert.IsType<LoggerException>(_fixture.InitError);
            Assert.Equal("K2Sql.OpenConnection", error.Source);
        }

        [Fact]
        public void AWorkflowFrameReachesTheServerThroughTheSocketServiceAndItsAnswerComesBack()
        {
            using (var client = new TcpClient("127.0.0.1", _fixture.Port))
            {
                Stream stream = client.GetStream();
                var request = new ArchiveX();
                request.AddVersion(50);
                request.Update();
                stream.Write(BitConverter.GetBytes(5u), 0, 4);
                stream.Write(BitConverter.GetBytes((uint)request.Size), 0, 4);
                stream.Write(request.Buffer, 0, request.Size);

                byte[] header = Read(stream, 8);
                byte[] body = Read(stream, (int)BitConverter.ToUInt32(header, 4));

                // The server answers with an error frame: message 28014, it has not finished
                // starting, because its Init stopped at the database.
                Assert.Equal(0, header[0]);
                Assert.StartsWith("28014", Encoding.Unicode.GetString(body));
            }
        }

        [Fact]
        public void AWorkflowClientReachesTheServerWhichHasNotFinishedStarting()
        {
            using (var connection = new Connection())
            {
                // The client's sign-on reaches the server, which answers 28014: not started.
                var error = Assert.Throws<ClientException>(() => connection.Open("127.0.0.1:" + _fixture.Port, "Integrated=False;IsPrimaryLogin=True;Authenticate=True;UserID=DOMAIN\\jane;Password=p"));
                Assert.StartsWith("28014", error.Message);
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(data, read, count - read);
                Assert.NotEqual(0, n);
                read += n;
            }
            return data;
        }
    }
}
