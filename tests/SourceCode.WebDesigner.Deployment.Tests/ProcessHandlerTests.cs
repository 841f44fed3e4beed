using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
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
                var exporter = controller.GetExporter<IDeploy>(jsonProcess, controller);

                var ex = Assert.ThrowsAny<Exception>(() => exporter.DeployWithErrorContext<Process>(jsonProcess));

                Assert.Contains("'Leave'", ex.Message);
                Assert.Equal("SourceCode.Framework.K2LicenseProvider", Assert.IsType<TypeInitializationException>(ex.InnerException).TypeName);
            }
        }

        [Fact]
        public void DataFieldsKeepTheProcessScopeAndTakeTheActivityScopeOtherwise()
        {
            using (var controller = new ComponentController())
            {
                var jsonProcess = controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\",\"configuration\":{\"dataFields\":[" +
                    "{\"componentId\":50000,\"title\":\"Days\",\"scope\":1},{\"componentId\":50000,\"title\":\"Approver\",\"scope\":3}]}}");

                foreach (var modelField in jsonProcess.configuration.dataFields)
                {
                    var exporter = controller.GetExporter<IDeploy>(modelField, controller, null, null);
                    var field = exporter.DeployWithErrorContext<DataField>(modelField);

                    Assert.Equal(modelField.title, field.Name);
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
                var importer = controller.GetImporter<ILoad>(saved, controller, null, null);

                var field = importer.Load<ModelDataField>(saved);

                Assert.Equal("Days", field.title);
                Assert.Equal(DataFieldScope.process, field.scope);
                Assert.Equal(DataFieldTypes.number, field.type);
            }
        }
    }
}
