/*
 * Hosts a web designer management server in a host server engine and drives it through the
 * management client, whose connection hands each call to the engine's broker under one session.
 * The server is initialised with the engine's marshalling contexts and enrolled before any call,
 * so the broker can find it hosted. With no database behind the host, the broker's lookup of the
 * session's user fails, and the framework call ends in AuthenticationException.
 */
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.WebDesigner.Management;
using Xunit;
using WebDesignerServer = SourceCode.WebDesigner.Runtime.Management.WebDesignerManagementServer;

namespace SourceCode.WebDesigner.Framework.Tests
{
    public class WebDesignerServerTests
    {
        [Fact]
        public void TheManagementClientsFrameworkCallReachesTheWebDesignerServer()
        {
            using (var engine = new HostServerEngine())
            {
                // The host's configuration enrolls the web designer server; with no database the host starts none.
                engine.StartHostServer();
                try
                {
                    var server = new WebDesignerServer();
                    server.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                    engine.EnrollHostableTypeInstance(server);
                    IServerMarshaling broker = engine.GetServerMarshallingContext();
                    // The cookie is captured by the wire's delegate, so every client call is
                    // marshalled under this one session.
                    string cookie = engine.GetSessionManagerContext().StartSession("127.0.0.1");
                    var client = new WebDesignerManagementServer { Connection = new Wire((type, method, args) => broker.SessionMarshal(type, method, args, cookie)) };

                    // The broker finds the server hosted and asks for the session's user first, which needs the database.
                    Assert.Throws<AuthenticationException>(() => client.ExecuteFrameworkMethod("GetLoggedInUserName", "bob", string.Empty));
                }
                finally
                {
                    // Stopping in finally shuts the engine down even when an assertion throws,
                    // before using disposes it.
                    engine.StopHostServer();
                }
            }
        }
    }
}
