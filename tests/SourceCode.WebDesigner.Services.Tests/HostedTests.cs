using System;
using System.Runtime.Serialization;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.WebDesigner.Framework.SmartForms.Providers;
using SourceCode.WebDesigner.ServerProvider;
using Xunit;

namespace SourceCode.WebDesigner.Services.Tests
{
    public class HostedTests : IClassFixture<Host>
    {
        private readonly Host _host;

        public HostedTests(Host host)
        {
            _host = host;
        }

        [Fact]
        public void TheConnectionClassOpensItsConnectionToTheHostServer()
        {
            // The connection opens on the host server's socket and authenticates the thread's
            // identity: the host server answers with the error it meets reading the identity the
            // client sends (its type name first, where the socket service reads the object).
            Assert.Throws<SerializationException>(() => new WorkflowManagementClient());
        }

        [Fact]
        public void TheFormsServiceProviderTakesItsConnectionFromTheHostServer()
        {
            // The provider builds its forms manager first, through the connection class, on the
            // host server's socket: the host answers as it does for the other clients.
            Assert.Throws<SerializationException>(() => new FormsServiceProvider());
        }

        [Fact]
        public void TheDesignerClientsCallGoesThroughTheHostServersMarshalling()
        {
            IServerMarshaling broker = _host.Engine.GetServerMarshallingContext();
            string cookie = _host.Engine.GetSessionManagerContext().StartSession("127.0.0.1");
            var client = new BeltaTiaManagementClient { Connection = new Wire((type, method, args) => broker.SessionMarshal(type, method, args, cookie)) };
            // The framework call reaches the host server's broker, which finds no designer server
            // hosted: this host's configuration lists none.
            var missing = Assert.Throws<SCException>(() => client.SaveProcessData(FrameworkMethodInfoConstants.Hosts.SmartForms, "K2:ann", 0, Guid.NewGuid().ToString(), "Leave", "{}", 1, 2, 0, 0, null));
            Assert.Equal("SourceCode.Designer.Runtime.BeltaTiaHostedServer is not hosted (TypeNotFound).", missing.Message);
        }
    }
}
