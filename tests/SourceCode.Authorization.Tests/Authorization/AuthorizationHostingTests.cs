using System;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Runtime;
using SourceCode.Authorization.Service;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Authorization.Tests.Authorization
{
    public class AuthorizationHostingTests
    {
        private const string Server = "SourceCode.Authorization.Runtime.AuthorizationServer";
        private static readonly Guid ClassId = new Guid("0c2a7a8e-7d0f-4b1e-9a55-3b1f2f6f0a01");

        [Fact]
        public void TheHostServesTheAuthorizationServiceAndItsServerRunsUpToTheHostServerDatabase()
        {
            using (var host = new Host())
            {
                Assert.Equal(HostedTypeStatus.TypeHosted, host.Engine.GetHostedTypeStatus(typeof(AuthorizationService).FullName));
                Assert.NotNull(host.Engine.GetHostedService(typeof(IRoleManager)));

                // The identity service reads the database in its Init, so it is not hosted, and the
                // server, which needs it, cannot be.
                Assert.False(host.Engine.IsServiceHosted(typeof(IIdentityService).FullName));
                var notHosted = Assert.Throws<ApplicationException>(() => host.Serve<AuthorizationServer>());
                Assert.Equal("The identity service is not hosted by the host server.", notHosted.Message);

                // With the identity service enrolled (without its Init), the server is hosted. A
                // client's session cannot be authenticated without the database, so its call is
                // refused; the host's own call reaches the service and stops at the database.
                host.Engine.AddHostedService(typeof(IdentityService), new IdentityService());
                host.Serve<AuthorizationServer>();
                var refused = Assert.Throws<AuthenticationException>(() => host.Broker.SessionMarshal(Server, "GetClass", new object[] { ClassId }, host.ClientSession()));
                Assert.Equal(AuthExceptionCode.AuthenticationRequired, refused.ExceptionCode);
                Assert.Throws<SqlException>(() => host.Broker.SingletonMarshal(Server, "GetClass", new object[] { ClassId }));
            }
        }

        [Fact]
        public void TheServiceChecksCriteriaAndArgumentsBeforeTheDatabase()
        {
            using (var host = new Host())
            {
                var service = (IAuthorizationService)host.Engine.GetHostedService(typeof(IAuthorizationService));

                // Sorts and filters become columns of the query; classes have no audit column.
                var byAudit = new Criteria();
                byAudit.SortBy(SortProperty.AuditTimestamp);
                var unsupported = Assert.Throws<NotSupportedException>(() => service.GetClasses(byAudit, 1));
                Assert.Equal("The specified sort criteria property is not supported for the current context.", unsupported.Message);

                var byName = new Criteria { Filter = new NotEqualsExpression(new PropertyExpression(FilterProperty.ClassName), new ValueExpression("Forms")) };
                byName.SortBy(SortProperty.ClassParentName, SortDirection.Descending);
                Assert.Throws<SqlException>(() => service.GetClasses(byName, 1).ToList());

                // Options that name no kind of identity, and an empty class id, are refused.
                var noKind = Assert.Throws<ArgumentException>(() => service.GetIdentity("K2:jdoe", AuthorizationIdentitySearchOptions.IncludeDisabledIdentities));
                Assert.StartsWith("The identity search option specified is invalid.", noKind.Message);
                Assert.Equal("classId", Assert.Throws<ArgumentException>(() => service.DenyClassRights(4, Guid.Empty, 1, 1)).ParamName);
            }
        }
    }
}
