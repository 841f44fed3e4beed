using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using Xunit;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities.Tests
{
    public class RuleHelperTests
    {
        [Fact]
        public void BuildContext_ActionRunningAnotherRuleOfItsView_NamesTheRuleExecuteTemplateTheViewAndTheRule()
        {
            // A view with two rules: the second runs the first through a Code action naming it by
            // its definition id, as the rule designer writes it.
            var view = new View("Customer_Capture", "Captures a customer") { DisplayName = "Customer capture" };
            var target = new Event { EventType = EventType.Rule, DefinitionGuid = Guid.NewGuid() };
            view.Events.Add(target);
            var action = new Action(Guid.NewGuid()) { ActionType = ActionType.Code };
            action.Properties.Set("EventID", target.DefinitionGuid.ToString());
            var handler = new Handler();
            handler.Actions.Add(action);
            var rule = new Event { EventType = EventType.Rule };
            rule.Handlers.Add(handler);
            view.Events.Add(rule);

            // The designer pages name an action the same way, with no server call for a view they hold.
            using (var helper = new RuleHelper("Host=none"))
            {
                helper.Origin = view;
                RuleHelper.Context context = helper.BuildContext(action);

                Assert.Equal("RuleExecute", context.RuleActionName);
                Assert.Same(rule, context.Event);
                Assert.Same(view, context.View);
                Assert.Equal("Customer capture", context.viewName);
                Assert.Equal("Customer_Capture", context.viewSystemName);
                Assert.Equal(target.DefinitionGuid, context.TargetEventGuid);
            }
        }

        [Fact]
        public void BuildContext_ControlEventOfItsView_NamesTheRuleAfterTheViewControlAndEvent()
        {
            // A rule raised by a control of the view being designed: its name comes from the rule
            // helper's texts and the view definitions' ViewControlEvent entry.
            var view = new View("Customer_Capture", "Captures a customer") { DisplayName = "Customer capture" };
            var box = view.Controls.Add("NameBox", "TextBox");
            var rule = new Event { EventType = EventType.Rule, SourceType = EventSourceType.Control, SourceGuid = box.Guid, Name = "OnChange" };
            view.Events.Add(rule);

            using (var helper = new RuleHelper("Host=none"))
            {
                helper.Origin = view;
                RuleHelper.Context context = helper.BuildContext(rule);

                Assert.Equal("ViewControlEvent", context.RuleEventName);
                Assert.StartsWith("Rule Name Control Event Name Current Customer capture NameBox ", context.RuleFriendlyName);
                Assert.Equal(context.RuleFriendlyName, rule.Properties["RuleFriendlyName"]);
            }
        }
    }
}
