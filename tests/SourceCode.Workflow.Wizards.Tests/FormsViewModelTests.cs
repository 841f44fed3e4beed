/*
 * Builds forms in memory (a view with its controls, rules, handlers and actions) and gives that
 * view to a RuleHelper as its Origin. It then wraps one rule or one action in a view model and
 * checks that the model takes its name, location, indent and id from that helper. Each helper is
 * made with the connection text "Host=none" and disposed at the end of its using block. In both
 * tests the Origin is set before the model is made.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using Xunit;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// The forms wizards list a form's rules and their actions through view models named by the
    /// forms rule helper.
    /// </summary>
    public class FormsViewModelTests
    {
        [Fact]
        public void RuleModel_ShowsTheRuleHelpersNameForAControlRule()
        {
            var view = new View("Customer_Capture", "Captures a customer") { DisplayName = "Customer capture" };
            var box = view.Controls.Add("NameBox", "TextBox");
            // The rule points at the text box through SourceGuid, which lets the helper name the
            // control ("NameBox") in the rule's display text.
            var rule = new Event { EventType = EventType.Rule, SourceType = EventSourceType.Control, SourceGuid = box.Guid, Name = "OnChange", DefinitionGuid = Guid.NewGuid() };
            view.Events.Add(rule);

            using (var helper = new RuleHelper("Host=none"))
            {
                helper.Origin = view;
                var model = new RuleModel(rule, helper);

                // Only the start of the text is pinned, ending with the view's display name and
                // the control name, so anything the helper appends after the trailing space is
                // free.
                Assert.StartsWith("Rule Name Control Event Name Current Customer capture NameBox ", model.DisplayName);
                Assert.Equal(model.DisplayName, model.ToString());
                Assert.Equal(helper.GetEventLocation(rule), model.Location);
                // The model's ID is the rule's DefinitionGuid rather than a new value.
                Assert.Equal(rule.DefinitionGuid, model.ID);
            }
        }

        [Fact]
        public void ActionModel_InsideAnActionUnderAConditionalIfHandler_IsIndentedTwoLevels()
        {
            var view = new View("Customer_Capture", "Captures a customer") { DisplayName = "Customer capture" };
            var target = new Event { EventType = EventType.Rule, DefinitionGuid = Guid.NewGuid() };
            view.Events.Add(target);

            // Nesting built here: rule, then the If handler with one condition, then the outer
            // action, then a plain handler, then the inner action the model wraps.
            var outer = new Action(Guid.NewGuid()) { ActionType = ActionType.Code };
            var ifHandler = new Handler { HandlerType = HandlerType.If };
            ifHandler.Conditions.Add(new Condition());
            ifHandler.Actions.Add(outer);
            var inner = new Action(Guid.NewGuid()) { ActionType = ActionType.Code };
            // The inner action's EventID names the target rule's DefinitionGuid, so it refers to
            // an event that exists in the view.
            inner.Properties.Set("EventID", target.DefinitionGuid.ToString());
            var innerHandler = new Handler();
            innerHandler.Actions.Add(inner);
            outer.Handlers.Add(innerHandler);
            var rule = new Event { EventType = EventType.Rule };
            rule.Handlers.Add(ifHandler);
            view.Events.Add(rule);

            using (var helper = new RuleHelper("Host=none"))
            {
                helper.Origin = view;
                var model = new ActionModel(inner, helper, isDeployed: true);

                // The inner action sits two action levels deep, which the model shows as a left
                // margin of 40 with the other margins at zero.
                Assert.Equal("40,0,0,0", model.Indent);
                // The display name is the helper's friendly action name plus one trailing space.
                Assert.Equal(helper.GetActionFriendlyName(inner) + " ", model.DisplayName);
                Assert.Same(helper, model.RuleHelper);
            }
        }
    }
}
