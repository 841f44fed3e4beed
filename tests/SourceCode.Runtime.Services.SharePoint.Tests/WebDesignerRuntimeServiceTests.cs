/*
 * Tests the web designer runtime service in two ways. The first test composes it the way a
 * deployment session would and follows a web workflow lookup until it reaches the database. The
 * second test builds the service on a recording store, deploys the same flow twice and compares
 * the process XML it saved each time. The static catalog logger, the container's exports and the
 * order of composition, initialization and lookup have to be set up before the service is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Runtime;
using SourceCode.Deployment.Runtime.Extensibility;
using SourceCode.Hosting.Server.Interfaces;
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
        /// <summary>
        /// Composes the session's runtime services from the named catalog, initializes each one,
        /// then resolves the service for a web workflow type and calls GetItem on it.
        /// </summary>
        [Fact]
        public void TheSessionComposesTheWebDesignerServiceAndReadsAWebWorkflowUpToItsDatabase()
        {
            using (var host = new Host())
            {
                var services = host.Engine.GetServiceMarshallingContext();
                // The logger is static and is cleared once the test ends, so it doesn't outlive
                // this host.
                DeploymentServer.DeploymentCatalogData.Logger = (ILogger)services.GetHostedService(typeof(ILogger));
                var composition = new CompositionServices();
                composition.Init(services, host.Engine.GetServerMarshallingContext());
                // The named catalog is composed together with a type catalog that adds
                // DeploymentCatalogData to the container.
                using (var container = composition.GetContainerInstance("sourceCode.runtime.webDesigner", new TypeCatalog(typeof(DeploymentServer.DeploymentCatalogData))))
                {
                    IQueryContext session = StandardQueryContext.Default;
                    // The query context is exported before composing, so parts that import it can
                    // be satisfied.
                    container.ComposeExportedValue(session);
                    var runtimeServices = new RuntimeServiceCollection();
                    composition.ComposeWithLogging(container, runtimeServices, new CollationServiceCollection());
                    foreach (var service in runtimeServices.Services)
                        service.Initialize(session, "tests");

                    // As the server session finds the service of a web workflow.
                    var workflow = new TypeRef("Folder\\Flow", "urn:SourceCode/WebWorkflows");
                    // If no service handles the type, FirstOrDefault gives null and IsType fails.
                    var webDesigner = Assert.IsType<WebDesignerRuntimeService>(runtimeServices.SupportingTypedItemRef(workflow, HandlesTypeFlags.Default).FirstOrDefault());

                    // The workflow's stored XML is read from the "WebDesignerDB" database, which
                    // no SQL Server serves here.
                    Assert.Throws<SqlException>(() => webDesigner.GetItem(GetItemOptions.Create(workflow)));
                    runtimeServices.Dispose();
                }
                DeploymentServer.DeploymentCatalogData.Logger = null;
            }
        }

        /// <summary>
        /// Deploys the flow once with the form renamed and once without, and checks the XML saved
        /// each time.
        /// </summary>
        [Fact]
        public void ASecondDeploymentRenamesOnlyWhatItsOwnModelChanged()
        {
            using (var host = new Host())
            {
                var store = new Store();
                // The service is built directly on the recording store, and its imports are
                // satisfied by hand with the logger and the caller.
                var webDesigner = new WebDesignerRuntimeService(store);
                var container = new CompositionContainer();
                container.ComposeExportedValue((ILogger)host.Engine.GetServiceMarshallingContext().GetHostedService(typeof(ILogger)));
                container.ComposeExportedValue(Caller<IServerMarshaling>.Of(host.Engine.GetServerMarshallingContext(), "Tests:tests\\deployer"));
                container.SatisfyImportsOnce(webDesigner);

                // The first model renamed the form "Orders" to "Sales"; the second changed nothing.
                webDesigner.Deploy(new Deployment(Flow(true)));
                // This second model has no changeset, so the stored form name stays "Orders".
                webDesigner.Deploy(new Deployment(Flow(false)));

                // Saved holds the XML in call order: index 0 is the first deploy and index 1 is
                // the second.
                Assert.Contains("<FormsForms>Sales</FormsForms>", store.Saved[0]);
                Assert.Contains("<FormsForms>Orders</FormsForms>", store.Saved[1]);
            }
        }

        /// <summary>
        /// Builds a model holding a form with a Name property, a workflow type and a web workflow.
        /// The web workflow's definition file names the form "Orders". When renamed is true, a
        /// committed changeset sets Name to "Sales".
        /// </summary>
        private static ComplexType Flow(bool renamed)
        {
            var model = Model.Create("Flows");
            var form = new ComplexType("Form", "urn:tests");
            form.Members.Add(new Property("Name", "urn:tests", new TypeRef(DataType.String), AssignableModifiers.ReadWrite, new ValueRef("Orders"), false));
            var workflow = new ComplexType("Flow", "urn:SourceCode/Workflows");
            var flow = new ComplexType("Folder\\Flow", "urn:SourceCode/WebWorkflows");
            model.Members.Add(form);
            model.Members.Add(workflow);
            model.Members.Add(flow);
            // The web workflow refers to the workflow type in the same model.
            flow.References.Add(new TypeRef("Flow", "urn:SourceCode/Workflows"));
            flow.Definition = new FileItem("Flow.xml", "urn:SourceCode/WebWorkflows", null);
            using (var stream = flow.Definition.Create())
            {
                // The CtxParams element FormsForms holds the form name, which the deploy checks
                // are looking for in the saved XML.
                var bytes = Encoding.UTF8.GetBytes("<Process><WebWorkflowView><ContextType>List</ContextType><Project/><Settings/><CtxParams><FormsForms>Orders</FormsForms></CtxParams></WebWorkflowView><Activities/></Process>");
                stream.Write(bytes, 0, bytes.Length);
            }
            if (renamed)
                using (var changeset = model.CreateChangeset("Rename form"))
                {
                    form.GetMember<Property>("Name", "urn:tests").Value = new ValueRef("Sales");
                    // The rename is committed, so the model records it as a change.
                    changeset.Commit();
                }
            return flow;
        }

        /// <summary>
        /// A minimal deployment context whose model comes from the item. It supplies no comparison
        /// results.
        /// </summary>
        private class Deployment : IDeploymentContext
        {
            public Deployment(ComplexType item) { Item = item; }
            public ITypedItem Item { get; }
            public IModel Model { get { return Item.Model; } }
            public IQueryContext QueryContext { get { return StandardQueryContext.Default; } }
            public DeploymentResult Result { get; set; }
            public IComparisonResults ComparisonResults { get { return null; } }
        }

        /// <summary>
        /// Records every XML passed to SaveProcess. The other members throw, so a deploy that
        /// called them would fail the test.
        /// </summary>
        private class Store : IWebDesignerDataService
        {
            public readonly List<string> Saved = new List<string>();
            /// <summary>
            /// Returns the new count as the id, so the first save returns 1 and the second returns
            /// 2.
            /// </summary>
            public long SaveProcess(string processName, string processId, string userName, string status, string listType, string processXml) { Saved.Add(processXml); return Saved.Count; }
            public string GetLatestDeployedProcessXMlByProcessName(string processName, out string listType) { throw new NotSupportedException(); }
            public long GetLatestDeployedProcessByProcessName(string processName) { throw new NotSupportedException(); }
            public string GetLatestDeployedProcessById(int id) { throw new NotSupportedException(); }
            public IEnumerable<string> GetLatestDeployedProcessesByWildcardName(string wildcard) { throw new NotSupportedException(); }
            public string ProcessIsSmartObjectLinkedIgnoreScope(Guid smartObjectGuid) { throw new NotSupportedException(); }
        }
    }
}
