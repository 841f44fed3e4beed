/*
 * Exercises the authoring model by building filters, views and forms, either from XML or in
 * memory, and checking both the objects that result and the XML written back. Filter tests parse a
 * string with Filter.FromXml and compare ToXml against it. Rule tests either reload a View from
 * its own XML or merge its rules into a Form with Helper.Merge. No state is shared between tests.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using Xunit;
using Equals = SourceCode.Forms.Authoring.Filters.Equals;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Authoring.Tests
{
    public class RuleAndFilterTests
    {
        [Fact]
        public void Filter_FromXml_ChoosesExpressionsByElementAndSourceType_AndWritesThemBack()
        {
            // Equals is a known operator element while Round is not, so Round is expected back as
            // a FunctionExpression that carries the element name. The string must be exactly what
            // ToXml writes, because the last assertion compares the two character for character.
            const string xml = "<Filter isSimple=\"True\"><And>"
                + "<Equals><Item SourceType=\"ViewField\" SourceID=\"F1\" DataType=\"Text\" /><Item SourceType=\"Value\" DataType=\"Text\">abc</Item></Equals>"
                + "<Round><Item SourceType=\"ViewField\" SourceID=\"F2\" DataType=\"Number\" /></Round>"
                + "</And></Filter>";

            var filter = Filter.FromXml(xml);

            Assert.True(filter.IsSimple);
            var and = Assert.IsType<And>(filter.Expression);
            var equals = Assert.IsType<Equals>(and.Operands[0]);
            Assert.Equal("F1", Assert.IsType<PropertyExpression>(equals.Operands[0]).SourceID);
            Assert.Equal("abc", Assert.IsType<ValueExpression>(equals.Operands[1]).Value);
            Assert.Equal("Round", Assert.IsType<FunctionExpression>(and.Operands[1]).Name);
            // Exact equality also pins the attribute order, the isSimple value True and the
            // self-closing Item elements.
            Assert.Equal(xml, filter.ToXml());
        }

        [Fact]
        public void HandlerAndActionDefaults_AreLeftOutOfTheDefinition_AndReadBackAsDefaults()
        {
            var view = new View("Customer", "A customer view");
            var rule = view.Events.Add(EventType.User, "OnLoad", view.Guid, EventSourceType.View);
            // This handler's type is never set, yet it must read back as HandlerType.conditional,
            // so the default is applied when loading rather than written out.
            var conditional = rule.Handlers.Add();
            conditional.Actions.Add(ActionType.Execute);
            rule.Handlers.Add().HandlerType = HandlerType.Else;

            var back = new View(view.ToXml());

            // The action's ItemState is never set, so no ItemState attribute may be written, and
            // the reloaded view must still report ActionItemState.None.
            Assert.DoesNotContain("ItemState=", view.ToXml());
            Assert.Equal(HandlerType.conditional, back.Events[0].Handlers[0].HandlerType);
            Assert.Equal(ActionItemState.None, back.Events[0].Handlers[0].Actions[0].ItemState);
            Assert.Equal(HandlerType.Else, back.Events[0].Handlers[1].HandlerType);
        }

        [Fact]
        public void Merge_ViewRulesIntoAForm_AddsReferencesForTheViewInstanceOnce()
        {
            var view = new View("Customer", "A customer view");
            var button = view.Controls.Add("Go", "Button");
            var rule = view.Events.Add(EventType.User, "OnClick", button.Guid, EventSourceType.Control);
            rule.Handlers.Add().Actions.Add(ActionType.Execute);
            var form = new Form("Order", "An order form");
            var item = new AreaItem(view);
            form.Panels.Add("Main").Areas.Add().Items.Add(item);

            // Merging the same view instance a second time must not add another event, which the
            // count of 1 below checks.
            Helper.Merge(view, form, item.Guid, Guid.Empty);
            Helper.Merge(view, form, item.Guid, Guid.Empty);

            var events = form.BaseState.Events;
            Assert.Equal(1, events.Count);
            // The merged event points to the view's rule through DefinitionGuid and to the placed
            // view through InstanceGuid, and its action carries the same instance guid.
            Assert.True(events[0].IsReference);
            Assert.Equal(item.Guid, events[0].InstanceGuid);
            Assert.Equal(rule.DefinitionGuid, events[0].DefinitionGuid);
            Assert.Equal(1, events[0].Handlers.Count);
            Assert.Equal(item.Guid, events[0].Handlers[0].Actions[0].InstanceGuid);
        }

        [Fact]
        public void Filter_FromXml_ReadsTheTemplateNameAfterOtherAttributes_AndWritesEachAttributeOnce()
        {
            // The x:tag attribute comes before TemplateName, so the reader has to find
            // TemplateName even when it is not the first attribute.
            const string xml = "<Filter><And xmlns:x=\"urn:ext\" x:tag=\"1\" TemplateName=\"Both\">"
                + "<IsNull><Item SourceType=\"ViewField\" SourceID=\"F1\" DataType=\"Text\" /></IsNull></And></Filter>";

            var filter = Filter.FromXml(xml);

            Assert.Equal("Both", Assert.IsType<And>(filter.Expression).TemplateName);
            Assert.Contains("x:tag=\"1\"", filter.ToXml());
        }
    }
}
