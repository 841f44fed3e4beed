/*
 * Deploys designer expression models through a ComponentController and checks the workflow objects
 * they become, then loads a rich text field back. The controller finds an exporter or importer
 * from the object passed in. Export and import share one ShapesView, because the importer reads
 * the view entry the exporter recorded for each part.
 */
using System.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using Xunit;
using DesignerProcess = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process;

namespace SourceCode.WebDesigner.Deployment.Tests
{
    /// <summary>
    /// Expressions (172): found through the deployment lookup, they deploy as the K2Field of the step holding them;
    /// rich text expressions deploy as markup around their smart fields and load back into their elements.
    /// </summary>
    public class ExpressionTests
    {
        [Fact]
        public void ASetFolioStepDeploysItsFolioExpressionAsTheSourceOfTheFolioMapping()
        {
            using (var controller = new ComponentController())
            {
                controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\"}");
                var folio = new Expression();
                folio.smartFields.Add(new TextField { text = "Leave request" });
                // The folio expression sits in the step's configuration as folioField; the step
                // deploys as an Event.
                var step = new SetFolio { systemName = "SetFolio", title = "Set folio", configuration = new SetFolioConfiguration { folioField = folio } };

                var deployed = controller.GetExporter<IDeploy>(step, controller, null, null).DeployWithErrorContext<Event>(step);

                // The event item is a data transfer item, and its first mapping's source holds the
                // deployed folio expression.
                var source = Assert.IsType<DataTransferEventItem>(deployed.EventItem).Mappings[0].Source;
                // A single text smart field deploys as a single ValueTypePart carrying the literal
                // text.
                Assert.Equal("Leave request", Assert.IsType<ValueTypePart>(Assert.Single(source.Parts)).Text);
            }
        }

        [Fact]
        public void ARichTextExpressionDeploysAsMarkupAndLoadsBackIntoItsElements()
        {
            using (var controller = new ComponentController())
            {
                controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\"}");
                var bold = new HtmlElementField { name = "b" };
                bold.attributes.Add(new HtmlElementAttribute { name = "class", value = "x" });
                // The '&' must be escaped as "&amp;" in the deployed markup and turned back into
                // '&' on load.
                bold.children.Add(new TextField { text = "Tom & Ann" });
                var body = new Expression { richText = true };
                body.smartFields.Add(bold);
                var view = new ShapesView();

                var field = controller.GetExporter<IDeploy>(body, controller, view, null).DeployWithErrorContext<K2Field>(body);
                // Joining the parts' text rebuilds the markup: element name, attribute, and
                // escaped text.
                Assert.Equal("<b class=\"x\">Tom &amp; Ann</b>", string.Concat(field.Parts.Cast<K2FieldPart>().Select(part => part.Text)));

                // The importer is chosen by the deployed field's type and reads the same view the
                // export wrote to.
                var loaded = controller.GetImporter<ILoad>(field, controller, view, null).Load<Expression>(field);
                Assert.True(loaded.richText);
                // It loads as rich text, but not as raw HTML.
                Assert.False(loaded.html);
                var element = Assert.IsType<HtmlElementField>(Assert.Single(loaded.smartFields));
                Assert.Equal("b", element.name);
                Assert.Equal("x", Assert.Single(element.attributes).value);
                Assert.Equal("Tom & Ann", element.text);
            }
        }

        [Fact]
        public void ATextPartTaggedWithAContextTypeNoHandlerClaimsLoadsBackAsText()
        {
            using (var controller = new ComponentController())
            {
                var text = new TextField { text = "Approve" };
                var view = new ShapesView();
                // Deploying as object lets the result be cast to the ValueTypePart that a text
                // field produces.
                var part = (ValueTypePart)controller.GetExporter<IDeploy>(text, controller, view, null).DeployWithErrorContext<object>(text);
                // After deploy, the part's view entry is tagged WFContextActivity. No load handler
                // claims that type, so loading falls back to a TextField.
                view.ItemData.GetViewItem<ShapeViewItem>(part).ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.WFContextActivity;

                var loaded = controller.GetImporter<ILoad>(part, controller, view, null).Load<object>(part);

                Assert.Equal("Approve", Assert.IsType<TextField>(loaded).text);
            }
        }
    }
}
