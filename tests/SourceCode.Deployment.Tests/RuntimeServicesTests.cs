/*
 * Tests runtime services as a deployment session composes them, with a real Host supplying the
 * marshalling contexts. Composed builds a container from the primary catalog, composes fresh
 * runtime service and collation collections from it and hands the first with the container to a
 * callback, returning the callback's result once container and host are disposed. The tests check
 * which service and workflow extenders the catalog yields, how a service is matched to items by
 * namespace, base type and declared jobs, that the collection disposes what it imported, and that
 * the workflow deployment service rejects a process whose name has no folder.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Runtime.Extensibility;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.Workflow;
using SourceCode.Server.Extensibility;
using Xunit;

namespace SourceCode.Deployment.Tests
{
    /// <summary>
    /// The runtime services as a deployment session composes them: the session's composition
    /// services, initialized with the host server's contexts, build a container from the catalogs
    /// the host's configuration names and fill the session's runtime service and collator
    /// collections from it.
    /// </summary>
    public class RuntimeServicesTests
    {
        /// <summary>
        /// The result is returned after the container and host are disposed, so a test can check an
        /// object once its composition has ended.
        /// </summary>
        private static T Composed<T>(Func<RuntimeServiceCollection, System.ComponentModel.Composition.Hosting.CompositionContainer, T> use)
        {
            using (var host = new Host())
            {
                var composition = new CompositionServices();
                composition.Init(host.Engine.GetServiceMarshallingContext(), host.Engine.GetServerMarshallingContext());
                using (var container = composition.GetContainerInstance("sourceCode.runtime.primaryCatalog", null))
                {
                    var runtimeServices = new RuntimeServiceCollection();
                    // The collation collection is only passed to the call and never inspected.
                    composition.ComposeWithLogging(container, runtimeServices, new CollationServiceCollection());
                    return use(runtimeServices, container);
                }
            }
        }

        [Fact]
        public void TheSessionsContainerHoldsTheConfiguredRuntimeServicesAndTheWorkflowAndSmartWizardExtenders()
        {
            Composed((services, container) =>
            {
                // Exactly one runtime service is composed, the ItemsRuntimeService.
                Assert.IsType<ItemsRuntimeService>(Assert.Single(services.Services));

                // The workflow runtime services' part and the SmartWizards part: their extenders are
                // exported under the workflow extender contract, for the workflow runtime service
                // to import.
                var extenders = container.Catalog.Parts
                    .Where(p => p.ExportDefinitions.Any(e => e.ContractName == "SourceCode.Runtime.Workflow"))
                    .Select(p => ReflectionModelServices.GetPartType(p).Value.FullName).ToList();
                // Parts are matched by contract name, and GetPartType reads the concrete type of
                // each reflection part to give its full name.
                Assert.Contains("SourceCode.Runtime.Services.Workflow.Extenders.ProcessExtender", extenders);
                Assert.Contains("SourceCode.Runtime.Services.SmartWizards.SmartWizardExtender", extenders);
                // The callback must return a value; this one is not used.
                return 0;
            });
        }

        [Fact]
        public void AServiceHandlesTheItemsOfItsRootNamespaceAndOfItsBaseTypesForTheJobsItDeclares()
        {
            var service = Composed((services, container) =>
            {
                var items = services.Services.Single();
                var inItems = new TypeRef("Order", new FormalNamespace("urn:Tests/Items", "Orders").ToString());
                // The service handles items in namespaces under urn:Tests/Items, so a query for
                // Order finds it, while an item under urn:Tests/Other finds nothing.
                Assert.Same(items, Assert.Single(services.SupportingTypedItemRef(inItems, HandlesTypeFlags.Query)));
                Assert.Empty(services.SupportingTypedItemRef(new TypeRef("Order", "urn:Tests/Other"), HandlesTypeFlags.Query));

                // Declared for comparison only.
                var thing = new TypeRef("Thing", "urn:Tests");
                // Thing is declared for Compare only, so a Query lookup finds nothing and a
                // Compare lookup finds the service.
                Assert.Empty(services.SupportingTypedItemRef(thing, HandlesTypeFlags.Query));
                Assert.Single(services.SupportingTypedItemRef(thing, HandlesTypeFlags.Compare));

                // A session adds each service under the base types it serves: items derived from
                // them find it too.
                foreach (var baseType in items.GetBaseTypes())
                    services.AddRuntimeService(Tuple.Create(baseType.Namespace, baseType.Name), items);
                // Gear is outside the service's root namespace, so it can only be matched through
                // its base type, widget in URN:TESTS, against the base types registered above.
                var widget = new TypeRef("Gear", "urn:Tests/Other", new TypeRef("widget", "URN:TESTS"));
                Assert.Same(items, Assert.Single(services.SupportingTypedItemRef(widget, HandlesTypeFlags.Validate)));

                // The collection disposes the services it imported.
                services.Dispose();
                return (ItemsRuntimeService)items;
            });
            Assert.True(service.Disposed);
        }

        [Fact]
        public void InASessionTheWorkflowDeploymentServiceValidatesThatAProcessSitsInAFolder()
        {
            using (var host = new Host())
            {
                var composition = new CompositionServices();
                composition.Init(host.Engine.GetServiceMarshallingContext(), host.Engine.GetServerMarshallingContext());
                using (var container = composition.GetContainerInstance("sourceCode.runtime.primaryCatalog", null))
                {
                    // As the session manager composes: the session is the query context.
                    IQueryContext session = StandardQueryContext.Default;
                    // Exporting the context before composing lets imports of IQueryContext in the
                    // catalog's parts be satisfied.
                    container.ComposeExportedValue(session);
                    var runtimeServices = new RuntimeServiceCollection();
                    composition.ComposeWithLogging(container, runtimeServices, new CollationServiceCollection());

                    var process = new ComplexType("Expenses", "urn:SourceCode/Workflows", new TypeRef("Process", "urn:SourceCode/Workflow"));
                    // Of the services that validate this item, the test takes the single
                    // WorkflowDeploymentService.
                    var validator = runtimeServices.SupportingTypedItemRef(process.GetReference(), HandlesTypeFlags.Validate).OfType<WorkflowDeploymentService>().Single();
                    // The results wrap a container with no model.
                    var context = new Validation { QueryContext = session, Item = process, Results = new ValidationResults(new ExternalReferencesModel.ExternalModelContainer(null)) };
                    validator.Validate(context);
                    // A bare name with no folder part yields one error.
                    Assert.Equal(ValidationResultType.Error, Assert.Single(context.Results).Type);

                    // The backslash puts the process in the Finance folder; with the results
                    // cleared, validating again adds nothing.
                    process.Name = @"Finance\Expenses";
                    context.Results.Clear();
                    validator.Validate(context);
                    Assert.Empty(context.Results);
                    // No using block covers the collection, so it is disposed explicitly.
                    runtimeServices.Dispose();
                }
            }
        }

        /// <summary>
        /// A minimal validation context whose Model is always null; the test sets the other
        /// properties.
        /// </summary>
        private sealed class Validation : IValidationContext
        {
            public IQueryContext QueryContext { get; set; }
            public IModel Model { get { return null; } }
            public ITypedItem Item { get; set; }
            public IValidationResults Results { get; set; }
        }
    }
}
