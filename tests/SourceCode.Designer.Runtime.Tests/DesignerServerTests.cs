using System.Data.Common;
using SourceCode.Designer.Runtime;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WebDesigner.Process;
using SourceCode.WebDesigner.Services.Tests;
using Xunit;

namespace SourceCode.Designer.Runtime.Tests
{
    public class DesignerServerTests : IClassFixture<Host>
    {
        private readonly Host _host;

        public DesignerServerTests(Host host)
        {
            _host = host;
        }

        [Fact]
        public void TheHostServerHandsTheDesignerClientsCallToTheDesignerServer()
        {
            var server = new BeltaTiaHostedServer();
            server.Init(_host.Engine.GetServiceMarshallingContext(), _host.Engine.GetServerMarshallingContext());
            _host.Engine.EnrollHostableType(typeof(BeltaTiaHostedServer));
            _host.Engine.EnrollHostableTypeInstance(server);
            IServerMarshaling broker = _host.Engine.GetServerMarshallingContext();
            string cookie = _host.Engine.GetSessionManagerContext().StartSession("127.0.0.1");
            // The broker finds the designer server hosted and asks for the session's user first,
            // which needs the database.
            Assert.Throws<AuthenticationException>(() => broker.SessionMarshal(typeof(BeltaTiaHostedServer).FullName, "FindProcessesByName", new object[] { "Leave" }, cookie));
        }

        [Fact]
        public void TheProcessDataServiceOpensTheDatabaseForTheProcessId()
        {
            // The designer server creates the process data service and asks it for the id of the
            // process it copies: the lookup stops where it opens its database.
            Assert.ThrowsAny<DbException>(() => new ProcessDataService().GetProcessId("Leave"));
        }
    }
}
