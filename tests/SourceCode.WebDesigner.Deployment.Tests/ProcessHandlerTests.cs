/*
 * Exercises the deployment handlers that turn designer model objects into workflow authoring
 * objects and back, each found through GetExporter or GetImporter by the object given. In these
 * tests the process-level export fails in the licence provider's type initializer, so activities,
 * data fields, event platform subscriptions and item references are deployed by calling their own
 * handlers. The ModelDataField and DataField aliases separate the designer's field model from the
 * authoring field, since both have the same short name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Design;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Deployment.K2Process.EventPlatform;
using SourceCode.WebDesigner.Deployment.K2Process.Processes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using SourceCode.Workflow.Design.EventPlatform;
using SourceCode.Workflow.Authoring;
using Xunit;
using ModelDataField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField;
using DataField = SourceCode.Workflow.Authoring.DataField;
using DesignerProcess = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process;

namespace SourceCode.WebDesigner.Deployment.Tests
{
    /// <summary>
    /// The designer's process handlers (172): the deployment's process compile loads the designer JSON and finds the
    /// exporter of each component through the object model's deployment lookup.
    /// </summary>
    public class ProcessHandlerTests
    {
        [Fact]
        public void TheProcessExporterRunsUpToTheLicenceOfTheWorkflowProcess()
        {
            using (var controller = new ComponentController())
            {
                // As Deployment.ExportJsonToProcess does it; building the workflow process is licensed, and refused here.
                var jsonProcess = controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\"}");
                // The process exporter is requested without a view, unlike the component exporters
                // further down.
                var exporter = controller.GetExporter<IDeploy>(jsonProcess, controller);

                var ex = Assert.ThrowsAny<Exception>(() => exporter.DeployWithErrorContext<Process>(jsonProcess));

                // The error message quotes the process title, so the failing process can be
                // identified from it.
                Assert.Contains("'Leave'", ex.Message);
                // The inner exception is a type initializer failure whose TypeName is the licence
                // provider.
                Assert.Equal("SourceCode.Framework.K2LicenseProvider", Assert.IsType<TypeInitializationException>(ex.InnerException).TypeName);
            }
        }

        [Fact]
        public void DataFieldsKeepTheProcessScopeAndTakeTheActivityScopeOtherwise()
        {
            using (var controller = new ComponentController())
            {
                // Both fields share a componentId and differ only in scope: 1 for Days, 3 for
                // Approver.
                var jsonProcess = controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\",\"configuration\":{\"dataFields\":[" +
                    "{\"componentId\":50000,\"title\":\"Days\",\"scope\":1},{\"componentId\":50000,\"title\":\"Approver\",\"scope\":3}]}}");

                foreach (var modelField in jsonProcess.configuration.dataFields)
                {
                    var exporter = controller.GetExporter<IDeploy>(modelField, controller, null, null);
                    // Each field gets its own exporter, found from the field object.
                    var field = exporter.DeployWithErrorContext<DataField>(modelField);

                    Assert.Equal(modelField.title, field.Name);
                    // Days, with scope 1, must become FieldScope.Process, while Approver, with
                    // scope 3, must become FieldScope.Activity.
                    Assert.Equal(modelField.title == "Days" ? FieldScope.Process : FieldScope.Activity, field.Scope);
                }
            }
        }

        [Fact]
        public void TheDataFieldImporterReadsASavedFieldBackIntoTheDesignerModel()
        {
            using (var controller = new ComponentController())
            {
                // As Deployment.LoadKprx does it: the importer is found by the saved object's type.
                var saved = new DataField { Name = "Days", Type = DataTypes.Integer, Value = 5, Scope = FieldScope.Process };
                // No view or extra arguments are needed to load a data field.
                var importer = controller.GetImporter<ILoad>(saved, controller, null, null);

                var field = importer.Load<ModelDataField>(saved);

                Assert.Equal("Days", field.title);
                Assert.Equal(DataFieldScope.process, field.scope);
                // Integer maps to the designer type number, and FieldScope.Process maps to
                // DataFieldScope.process.
                Assert.Equal(DataFieldTypes.number, field.type);
            }
        }

        [Fact]
        public void AProcessWithAnActivityAndALineStopsAtTheLicenceWhileItsActivityDeploysThroughTheLookup()
        {
            using (var controller = new ComponentController())
            {
                // A start node, an Approve node with a child event and exception logging, and one
                // link named Go.
                var jsonProcess = controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\",\"nodes\":[" +
                    "{\"componentId\":40000,\"internalId\":1,\"title\":\"Start\",\"isStartActivity\":true}," +
                    "{\"componentId\":40000,\"internalId\":2,\"title\":\"Approve\",\"systemName\":\"Approve\",\"configuration\":{\"exceptionSettings\":{\"logException\":true}}," +
                    "\"children\":[{\"componentId\":30013,\"internalId\":4,\"title\":\"Note\",\"systemName\":\"Note\"}]}]," +
                    "\"links\":[{\"componentId\":50002,\"internalId\":3,\"title\":\"Go\"}]}");

                // The process itself is licensed, and refused here, before its nodes and lines are built.
                var ex = Assert.ThrowsAny<Exception>(() => controller.GetExporter<IDeploy>(jsonProcess, controller).DeployWithErrorContext<Process>(jsonProcess));
                // Checking the inner exception confirms that the failure comes from the licence
                // and not from the JSON.
                Assert.IsType<TypeInitializationException>(ex.InnerException);

                // The activity beyond the start is found by its component id and built as a step of its own.
                var node = jsonProcess.nodes.Single(n => !n.isStartActivity);
                // Unlike the process export, exporting the activity is given a ShapesView.
                var activity = controller.GetExporter<IDeploy>(node, controller, new ShapesView(), null).DeployWithErrorContext<DefaultActivity>(node);

                Assert.Equal("Approve", activity.Name);
                // logException set to true in the exception settings yields a BasicExceptionRule
                // on the activity.
                Assert.True(activity.Exception is SourceCode.Workflow.Design.Shapes.Rules.BasicExceptionRule);
                // Its event is found by its own component id too: a default event is built as a data event.
                Assert.Equal("Note", Assert.IsType<SourceCode.Workflow.Design.DataEvent.DataEvent>(Assert.Single(activity.Events)).Name);
            }
        }

        [Fact]
        public void EachEventPlatformSubscriptionDeploysItsOwnFieldMappings()
        {
            using (var controller = new ComponentController())
            {
                // Two subscriptions, each with one mapping whose value is a literal text, "First"
                // and "Second".
                var configuration = new EventPlatformConfiguration();
                foreach (var folio in new[] { "First", "Second" })
                {
                    var value = new Expression();
                    value.smartFields.Add(new TextField { text = folio });
                    var subscription = new Subscription();
                    // The folio entry needs no data field to resolve.
                    subscription.mapping.data.fields.Add(new SetDataFieldMapping { dataFieldReference = "09dfaa24-ac04-4827-8082-646bc8918f80", value = value });
                    configuration.subscriptions.Add(subscription);
                }

                // The handler is built directly; Deploy returns an object that must be cast to the
                // shape configuration.
                var deployed = (ShapeEventPlatformConfiguration)new ConfigurationHandler(controller, null, null).Deploy(controller, configuration);

                var second = deployed.ShapeSubscriptionCollection.Cast<ShapeSubscription>().Last();
                // The last subscription must hold exactly one mapping, with the text "Second". If
                // the subscriptions shared one mapping list, it would hold two entries, or
                // "First".
                Assert.Equal("Second", Assert.Single(second.ShapeMapping.ShapeData.ShapeMappingCollection.Cast<ShapeFieldMapping>()).Value.Text);
            }
        }

        [Fact]
        public void AnItemReferenceWithTwoPropertiesLoadsBackBothOfThem()
        {
            using (var controller = new ComponentController())
            {
                var reference = new ItemReference { systemName = "Order", title = "Order", type = ItemReferenceItemTypes.StaticItem };
                reference.properties.Add(new ItemReferenceProperty { name = "Id", value = "1" });
                reference.properties.Add(new ItemReferenceProperty { name = "Name", value = "Tom" });
                var view = new ShapesView();
                // Both properties are deployed into one XmlField. A second handler instance then
                // loads it using the same view.
                var field = new ItemReferenceHandler(controller, view, null).Deploy<XmlField>(new VariantListCollection<ItemReference> { reference });

                var loaded = new ItemReferenceHandler(controller, view, null).Load<List<ItemReference>>(field);

                // Both property names must come back, in the order they were added.
                Assert.Equal(new[] { "Id", "Name" }, Assert.Single(loaded).properties.Select(p => p.name));
            }
        }
    }
}
