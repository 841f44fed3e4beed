using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Security.UserRoleManager.Tests;
using Xunit;

namespace SourceCode.Forms.Runtime.Tests
{
    /// <summary>
    /// The forms servers in a host server started from the test configuration, which lists them
    /// among its hosted types. There is no host server database: no licence loads, so the host
    /// does not host them itself. Serve takes up where the licence check would have let them
    /// through, as the host's type loader does: it creates the server, calls Init with the
    /// host's contexts and enrolls it.
    /// </summary>
    public class HostingTests : IDisposable
    {
        private const string Client = "SourceCode.Forms.Runtime.ClientServer";
        private const string Management = "SourceCode.Forms.Runtime.ManagementServer";
        private const string LicenseManagement = "SourceCode.Hosting.Servers.LicenseManagement";

        private readonly HostServerEngine _engine = new HostServerEngine();

        public HostingTests()
        {
            _engine.StartHostServer();
        }

        public void Dispose()
        {
            _engine.StopHostServer();
            _engine.Dispose();
        }

        private T Serve<T>() where T : IHostableType, new()
        {
            return (T)Serve(typeof(T));
        }

        private IHostableType Serve(Type type)
        {
            var server = (IHostableType)Activator.CreateInstance(type);
            server.Init(_engine.GetServiceMarshallingContext(), _engine.GetServerMarshallingContext());
            _engine.EnrollHostableTypeInstance(server);
            return server;
        }

        private Wire Session()
        {
            IServerMarshaling broker = _engine.GetServerMarshallingContext();
            string cookie = _engine.GetSessionManagerContext().StartSession("127.0.0.1");
            return new Wire((type, method, args) => broker.SessionMarshal(type, method, args, cookie));
        }

        [Fact]
        public void UnlicensedTheFormsServersAreNotHostedAndServedTheirClientsStopAtSessionAuthentication()
        {
            var formsClient = new FormsClient { Connection = Session() };
            Assert.Equal(Client + " is not hosted (" + _engine.GetHostedTypeStatus(Client) + ").", Assert.Throws<SCException>(() => formsClient.GetThemes()).Message);

            Serve<ClientServer>();
            Serve<ManagementServer>();
            Assert.Equal(HostedTypeStatus.TypeHosted, _engine.GetHostedTypeStatus(Client));
            Assert.Equal(HostedTypeStatus.TypeHosted, _engine.GetHostedTypeStatus(Management));
            // Their Init stops at the identity service, which the host hosts only with its database.
            Assert.False(_engine.GetServiceMarshallingContext().IsServiceHosted(typeof(IIdentityService).ToString()));

            // Each session gets servers of its own; without the database it is never authenticated.
            var refused = Assert.Throws<AuthenticationException>(() => formsClient.GetThemes());
            Assert.Equal("Authentication is required to call " + Client + ".GetThemesAx", refused.Message);
            var formsManager = new FormsManager { Connection = Session() };
            refused = Assert.Throws<AuthenticationException>(() => formsManager.GetFormDefinition(Guid.NewGuid()));
            Assert.Equal("Authentication is required to call " + Management + ".GetFormDefinition", refused.Message);
        }

        [Fact]
        public void TheLicenceAdministrationCountsFormsThroughTheManagementServerUpToSqlServer()
        {
            Serve(Type.GetType(LicenseManagement + ", " + LicenseManagement, true));
            var forms = Serve<ManagementServer>();
            Assert.Equal(LicensedObjectType.Form, forms.ObjectType);

            Assert.ThrowsAny<SqlException>(() => _engine.GetServerMarshallingContext().SingletonMarshal(LicenseManagement, "GetObjectCountForLicenses", null));
        }

        [Fact]
        public void ANewSessionOnTheManagementServerDoesNotKeepTheGroupsOfTheUserBefore()
        {
            var server = new ManagementServer();
            ((IHostableServerBase)server).RegisterSession("first");
            server._sessionUserContainers = new HashSet<string> { @"Domain\Designers" };

            ((IHostableServerBase)server).RegisterSession("second");

            Assert.Null(server._sessionUserContainers);
        }

        [Fact]
        public void AMailFromTheFormsClientIsReadAndStopsAtTheMessageBusService()
        {
            var server = Serve<ClientServer>();
            const string mail = "<MailMessage IsBodyHtml=\"false\"><From Address=\"hr@example.com\" /><To Address=\"ann@example.com\" DisplayName=\"Ann\" />"
                + "<Subject>Leave</Subject><Body>Approved</Body><files><file FileName=\"a.txt\" ContentType=\"text/plain\">aGk=</file></files></MailMessage>";

            var error = Assert.Throws<ApplicationException>(() => server.SendEmail(Encoding.UTF8.GetBytes(mail)));
            Assert.StartsWith("The service agent", error.Message);
        }
    }
}
