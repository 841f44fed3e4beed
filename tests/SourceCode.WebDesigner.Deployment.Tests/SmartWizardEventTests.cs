/*
 * Builds a designer smart wizard event in memory, hands it to the component controller's IDeploy
 * exporter and checks the authoring event it yields. Each test first loads a process holding only
 * a title into the controller, then fills a SmartWizardConfiguration whose controlValues are keyed
 * by control name. The same key comes back as a field name on the deployed event item, and that
 * field's Text holds the serialized control value. The helper at the end builds the equality
 * expressions the filter test nests.
 */
using SourceCode.Designer.Client;
using SourceCode.Framework;
using SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.SmartWizards.Runtime.Resolver;
using Xunit;
using DesignerProcess = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process;

namespace SourceCode.WebDesigner.Deployment.Tests
{
    /// <summary>
    /// The designer's smart wizard step (172): found through the deployment lookup as an activity's events are, it
    /// becomes a wizard event whose item runs the smart wizard runtime's step on the server.
    /// </summary>
    public class SmartWizardEventTests
    {
        [Fact]
        public void ASmartWizardStepDeploysToAnEventWhoseItemRunsTheSmartWizardOnTheServer()
        {
            using (var controller = new ComponentController())
            {
                // The process is loaded before any exporter is requested, so exporting works
                // against a controller that already holds a process.
                controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\"}");
                var configuration = new SmartWizardConfiguration();
                // The list option's filterOption "First" is expected to come out as the empty
                // element <First /> in the ListOptions field.
                configuration.controlValues.Add("ListOptions", new ControlValueCollection { listOptions = new SmartObjectListOptions { filterOption = "First" } });
                var modelEvent = new SmartWizardEvent { systemName = "SaveLeave", title = "Save leave", configuration = configuration };

                var exporter = controller.GetExporter<IDeploy>(modelEvent, controller, null, null);
                // The controller is passed both as the source of the exporter and as an argument
                // to it; DeployWithErrorContext then turns the model event into an authoring
                // Event.
                var deployed = exporter.DeployWithErrorContext<SourceCode.Workflow.Authoring.Event>(modelEvent);

                // Assert.IsType demands the exact type, so a subclass would fail here; it also
                // returns the cast value for the checks that follow.
                var wizardEvent = Assert.IsType<JalteTecWizardEvent>(deployed);
                Assert.Equal("SaveLeave", wizardEvent.Name);
                Assert.Equal(WizardStatus.Complete, wizardEvent.WizardDefinition.Status);
                var eventItem = Assert.IsType<JalteTecWizardEventItem>(wizardEvent.EventItem);
                Assert.Equal("<First />", eventItem.Fields["ListOptions"].Text);
                // The extender must be an AssemblyExtender whose ExecutionType is the runtime's
                // SmartWizardEventItem, which is how the item runs the wizard step on the server.
                Assert.Equal(typeof(SmartWizardEventItem), Assert.IsType<AssemblyExtender>(eventItem.Extender).ExecutionType);
            }
        }

        [Fact]
        public void AFilterGroupAfterAnOperatorIsThatOperatorsRightOperand()
        {
            using (var controller = new ComponentController())
            {
                controller.LoadFromJson<DesignerProcess>("{\"title\":\"Leave\"}");
                // A and (B or C)
                var group = new ConfiguredComplexLogicalGroupExpression();
                // The group is a flat list of B, Or, C: an operator sits between its two operands
                // instead of holding them.
                group.expressions.Add(PropertyEquals("B"));
                group.expressions.Add(new ConfiguredGroupOperator { expressionOperator = ComplexOperator.Or });
                group.expressions.Add(PropertyEquals("C"));
                var filter = new ConfiguredFilter();
                filter.expressions.Add(PropertyEquals("A"));
                filter.expressions.Add(new ConfiguredGroupOperator { expressionOperator = ComplexOperator.And });
                // Placing the whole group after And makes it And's right operand, so the
                // serialized tree nests Or inside And's right element.
                filter.expressions.Add(group);
                var configuration = new SmartWizardConfiguration();
                configuration.controlValues.Add("Filter", new ControlValueCollection { filterValue = filter });
                var modelEvent = new SmartWizardEvent { systemName = "ReadOrder", title = "Read order", configuration = configuration };

                var deployed = controller.GetExporter<IDeploy>(modelEvent, controller, null, null).DeployWithErrorContext<SourceCode.Workflow.Authoring.Event>(modelEvent);

                // The field name matches the controlValues key "Filter" used above.
                var text = ((JalteTecWizardEventItem)deployed.EventItem).Fields["Filter"].Text;
                // The text opens with And, whose left operand is the A equality, with the property
                // written as a propertyexp carrying a single-quoted name.
                Assert.StartsWith("<And><left><equals><left><propertyexp name='A'", text);
                // It closes C's equals, then Or as And's right operand, then And, so the group
                // stayed one nested operand instead of being flattened into A and B or C.
                Assert.EndsWith("</valueexp></right></equals></right></Or></right></And>", text);
            }
        }

        /// <summary>
        /// Builds a Text-typed equals on the named property whose right side is an Expression
        /// holding one TextField with the lower-cased name; for "A" the right side is "a".
        /// </summary>
        private static ConfiguredFilterExpression PropertyEquals(string property)
        {
            var value = new Expression();
            value.smartFields.Add(new TextField { text = property.ToLowerInvariant() });
            return new ConfiguredFilterExpression { property = property, propertyType = "Text", configuredOperator = "equals", rightExpression = value };
        }
    }
}
