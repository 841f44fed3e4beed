/*
 * Extends the data-approval review form for one workflow step by showing what kind of change is
 * being approved. Create runs the base build first, then adds an Approval Status tab based on the
 * form-info view and a hidden action label. It also defines a "Format Action" expression that
 * turns the label's text into a message. On load, the form fills the label from the primary
 * SmartObject's ApprovalStatus and then writes a heading and that message into the status view. On
 * submit, it saves the record with PendingApproval set to false. The base form must already supply
 * the "formrule Load" event, a "formrule Submit" event with at least two handlers, and at least
 * three actions in the second handler.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.AppForm
{
    class Review : DataApproval.AppForm.Review
    {
        public Review(AppCreator appCreator, int stepIndex)
            : base(appCreator, stepIndex)
        {
            _stepIndex = stepIndex;
        }

        public override void Create()
        {
            base.Create();

            //Create a view to show the approval status of the record being processed
            Guid viewGuid = Base.FormBase.AddViewToFormTab("Approval Status", false, true, 2, hm.GetFrameworkObject(FrameworkType.FormInfo).Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            Control destinationControl = ControlCreator.CreateDataLabel("hidden Action Data Label", false);
            FormDefinition.Controls.Add(destinationControl);

            GridLayout grid = ControlCreator.CreateGridControl("hidden Grid", 4, 1, FormDefinition.Controls, FormDefinition.Panels[0].Areas);

            ControlCreator.AddControlToGrid(3, 0, destinationControl, grid);

            // The nested expression reads If(Equals(label, "Add"), addMessage, If(Equals(label,
            // "Delete"), deleteMessage, unknownMessage)). For example, a label of "Delete" fails
            // the first test, goes to the inner If, and returns the deletion message.
            FunctionExpression expression1 = new FunctionExpression("If");
            FunctionExpression equalsExpression1 = new FunctionExpression("Equals");
            expression1.Parameters.Add(equalsExpression1);
            equalsExpression1.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Control, destinationControl.Guid.ToString(), ExpressionType.Text));
            equalsExpression1.Parameters.Add(RuleHelper.StringValueExpression("Add"));
            expression1.Parameters.Add(RuleHelper.StringValueExpression("A new record has been flagged to be added to the list and requires your approval."));

            FunctionExpression expression2 = new FunctionExpression("If");
            // The inner If is added after the first If's true value, so it becomes that If's else
            // branch.
            expression1.Parameters.Add(expression2);
            FunctionExpression equalsExpression2 = new FunctionExpression("Equals");
            expression2.Parameters.Add(equalsExpression2);
            equalsExpression2.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Control, destinationControl.Guid.ToString(), ExpressionType.Text));
            equalsExpression2.Parameters.Add(RuleHelper.StringValueExpression("Delete"));
            expression2.Parameters.Add(RuleHelper.StringValueExpression("A record has been flagged for deletion from the list and requires your approval to permanently remove the detail."));

            // The third parameter of the inner If is its else value, used when the label is
            // neither "Add" nor "Delete".
            ExpressionCollection unknownCollection = expression2.Parameters;
            const string deleteMissingUserNameValueXml =
                @"<Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">An Unknown action: </SourceValue></Item>" +
                @"<Item SourceType=""Control"" SourceID=""{0}"" SourceName=""{1}"" SourceDisplayName=""{1}"" DataType=""Text"" />";
            // The XML template gets the label's Guid as {0} and its name as {1}. It produces the
            // fixed text "An Unknown action: " followed by the label's own value.
            unknownCollection.Add((ValueExpression)Expression.FromXml(string.Format(deleteMissingUserNameValueXml, destinationControl.Guid.ToString(), destinationControl.Name)));

            // Registering the expression on the form lets the load mapping below use its Guid as a
            // source.
            ControlExpression formatActionExpression = new ControlExpression("Format Action", expression1);
            FormDefinition.Expressions.Add(formatActionExpression);

            IntermediateSmartObject so = hm.GetSmartObjectByType(AppComponentType.AppPrimary);

            Event onLoadEvent = RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events);
            Handler loadHandler = RuleHelper.GetOrAddFirstConditionlessHandler(RuleType.Form, onLoadEvent);
            ActionCollection loadActions = loadHandler.Actions;

            // The heading is a fixed value and the detail comes from the Format Action expression.
            loadActions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid
            ,    new List<Mapping>
                 {
                     RuleHelper.CreateValueMapping(MappingTargetType.Control, "ContentHeading", viewGuid, "List Record Action Approval"),
                     RuleHelper.CreateBasicMapping(MappingTargetType.Control, "ContentDetail", viewGuid, MappingSourceType.Expression, formatActionExpression.Guid.ToString()),
                 }
            ));

            ActionCollection onLoadActions = loadHandler.Actions;
            // onLoadActions is the same collection as loadActions. Inserting at Count - 1 puts the
            // SmartObject load just before the transfer added above, so in the action list the
            // label is filled before the message is built from it.
            onLoadActions.Insert(onLoadActions.Count - 1, RuleHelper.ExecuteSmartObjectMethod(RuleType.Form, "Load", so.Guid,
            new List<Mapping>
            {
                RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, so.IDColumn, MappingSourceType.Property, "InstanceID", Guid.Empty),
            },
            new List<Mapping>
            {
                RuleHelper.CreateBasicMapping(MappingTargetType.Property,  destinationControl.Guid.ToString(), MappingSourceType.Parameter, @"ApprovalStatus", Guid.Empty),
            })
            );

            // Handlers[1] is the submit event's second handler and must exist.
            ActionCollection onSubmitActions = RuleHelper.GetEventByRuleName("formrule Submit", FormDefinition.Events).Handlers[1].Actions;
            // The Save goes in at index 3 of that handler's actions, so the handler needs at least
            // three existing actions.
            const int userMayUpdatePosition = 3;
            onSubmitActions.Insert
            (
                userMayUpdatePosition,
                RuleHelper.ExecuteSmartObjectMethod(RuleType.Form, "Save", so.Guid,
                new List<Mapping>
                {
                    RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, so.IDColumn, MappingSourceType.Property, "InstanceID", Guid.Empty),
                    RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "PendingApproval", "false")
                },
                new List<Mapping>
                {
                }
                )
            );
        }
    }
}
