using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Runtime;
using SourceCode.Deployment.Runtime.Extensibility;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.WebDesigner;
using SourceCode.Server.Extensibility;
using Xunit;

namespace SourceCode.Runtime.Services.SharePoint.Tests
{
    /// <summary>
    /// The web designer runtime service in a deployment session, composed from its catalog as the
    /// session manager composes the runtime services.
    /// </summary>
    public class WebDesignerRuntimeServiceTests
    {
        [Fact]
        public void TheSessionComposesTheWebDesignerServiceAndReadsAWebWorkflowUpToItsDatabase()
        {
            using (var host = new Host())
            {
                var services = host.Engine.GetServiceMarshallingContext();
                DeploymentServer.DeploymentCatalogData.Logger = (ILogger)services.GetHostedService(typeof(ILogger));
                var composition = new CompositionServices();
                composition.Init(services, host.Engine.GetServerMarshallingContext());
                using (var container = composition.GetContainerInstance("sourceCode.runtime.webDesigner", new TypeCatalog(typeof(DeploymentServer.DeploymentCatalogData))))
                {
                    IQueryContext session = StandardQueryContext.Default;
                    container.ComposeExportedValue(session);
                    var runtimeServices = new RuntimeServiceCollection();
                    composition.ComposeWithLogging(container, runtimeServices, new CollationServiceCollection());
                    foreach (var service in runtimeServices.Services)
                        service.Initialize(session, "tests");

                    // As the server session finds the service of a web workflow.
                    var workflow = new TypeRef("Folder\\Flow", "urn:SourceCode/WebWorkflows");
                    var webDesigner = Assert.IsType<WebDesignerRuntimeService>(runtimeServices.SupportingTypedItemRef(workflow, HandlesTypeFlags.Default).FirstOrDefault());

                    // The workflow's stored XML is read from the "WebDesignerDB" database, which
                    // no SQL Server serves here.
                    Assert.Throws<SqlException>(() => webDesigner.GetItem(GetItemOptions.Create(workflow)));
                    runtimeServices.Dispose();
                }
                DeploymentServer.DeploymentCatalogData.Logger = null;
            }
        }
    }
}
