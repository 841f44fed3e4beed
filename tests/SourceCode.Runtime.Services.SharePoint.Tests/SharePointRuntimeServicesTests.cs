using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Runtime;
using SourceCode.Deployment.Runtime.Extensibility;
using SourceCode.Hosting.Exceptions;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Server.Extensibility;
using Xunit;

namespace SourceCode.Runtime.Services.SharePoint.Tests
{
    /// <summary>
    /// The SharePoint runtime services in a deployment session, composed as the session manager
    /// composes them: the deployment server's catalog and the catalogs the host's configuration
    /// names, with the session as the query context.
    /// </summary>
    public class SharePointRuntimeServicesTests
    {
        [Fact]
        public void TheSessionComposesTheSharePointServicesAndMapsSitesUpToTheHostServerDatabase()
        {
            using (var host = new Host())
            {
                var services = host.Engine.GetServiceMarshallingContext();
                // The host's logger, as the deployment server's start publishes it to the catalog.
                DeploymentServer.DeploymentCatalogData.Logger = (ILogger)services.GetHostedService(typeof(ILogger));
                var composition = new CompositionServices();
                composition.Init(services, host.Engine.GetServerMarshallingContext());
                using (var container = composition.GetContainerInstance("sourceCode.runtime.primaryCatalog", new TypeCatalog(typeof(DeploymentServer.DeploymentCatalogData))))
                {
                    IQueryContext session = StandardQueryContext.Default;
                    container.ComposeExportedValue(session);
                    var runtimeServices = new RuntimeServiceCollection();
                    var collators = new CollationServiceCollection();
                    composition.ComposeWithLogging(container, runtimeServices, collators);
                    foreach (var service in runtimeServices.Services)
                        service.Initialize(session, "tests");

                    Assert.Equal(10, runtimeServices.Services.Count());
                    Assert.IsType<DeploymentCollator>(Assert.Single(collators.Services));

                    // As the server session finds the service that maps a server's sites.
                    var site = new TypeRef("na", "urn:SourceCode/SharePoint/Items", new TypeRef("Site", "urn:SourceCode/SharePoint"));
                    var sites = Assert.IsType<SPSiteServiceRuntimeService>(runtimeServices.SupportingTypedItemRef(site, HandlesTypeFlags.Default).FirstOrDefault());

                    // The SharePoint service instances are read through the SmartObject service
                    // management server, opened with the host's "HostServer" connection string,
                    // which names the database and no host server port.
                    var failure = Assert.Throws<AuthenticationException>(() => sites.GetSPSitesForMapping("*", "http://portal").ToList());
                    Assert.Contains("Host and/or Port invalid", failure.Message);
                    runtimeServices.Dispose();
                }
                DeploymentServer.DeploymentCatalogData.Logger = null;
            }
        }
    }
}
