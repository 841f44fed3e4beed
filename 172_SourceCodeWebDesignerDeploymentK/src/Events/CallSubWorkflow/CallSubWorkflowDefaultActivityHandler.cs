/*
 * Translates a call-sub-workflow event between the web designer's model configuration and a
 * workflow authoring activity, in both directions. DeployInternal turns the model's wait mode into
 * a SubProcessSucceedingRule and its slot instance data into a SubProcessDestinationRule whose
 * field is always a string list. A dynamic, non-list field is wrapped in a Split function, and a
 * decorated shape view item is registered for it. LoadInternal reverses the mapping:
 * LoadSlotInstanceDataExpression uses that view item to unwrap the Split, so the designer sees the
 * original field again.
 */
using System;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Workflow.Functions;
using SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;
using Event = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Event;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.CallSubWorkflow
{
    public class CallSubWorkflowDefaultActivityHandler : HandlerBase
    {
        #region Constructors

        public CallSubWorkflowDefaultActivityHandler(ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView)
        {

        }
        #endregion

        #region Fields
        private const string Function_Split_Name = "Split";
        private const string Function_Split_MethodDescription = "Split(Text, Seperator)";
        /// <summary>
        /// Assembly-qualified type name of the function class, then the method name after the pipe.
        /// </summary>
        private const string Function_Split_MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Split";
        private const string Function_Split_Input_Value = "Text";
        /// <summary>
        /// Input names must match the parameter names in Function_Split_MethodDescription.
        /// </summary>
        private const string Function_Split_Input_Seperator = "Seperator";
        #endregion


        #region HandlerBase Members

        /// <summary>
        /// Changes defaultActivity only when the event's configuration is a
        /// CallSubWorkflowEventConfiguration with call type SubProcess; otherwise it returns
        /// without touching it.
        /// </summary>
        public void DeployInternal(DefaultActivity defaultActivity, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity, Event modelEvent)
        {
            if (defaultActivity == null)
                throw new ArgumentNullException("defaultActivity");

            if (modelActivity == null)
                throw new ArgumentNullException("modelActivity");

            if (modelActivity.configuration != null)
            {
                CallSubWorkflowEventConfiguration modelCallSubWorkflowConfiguration = modelEvent.configuration as CallSubWorkflowEventConfiguration;

                if (modelCallSubWorkflowConfiguration != null && modelCallSubWorkflowConfiguration.subWorkflowCallType == CallSubWorkflowCallingType.SubProcess)
                {
                    // The succeeding rule is assigned before the destination rule is built, so if
                    // GetSubProcessDestinationRule throws, SucceedingRule has already been set on
                    // the activity.
                    defaultActivity.SucceedingRule = GetSubProcessSuccedingRule(modelCallSubWorkflowConfiguration);
                    defaultActivity.DestinationRule = GetSubProcessDestinationRule(modelCallSubWorkflowConfiguration, ShapesView);
                    defaultActivity.Type = SourceCode.Workflow.Authoring.ActivityTypes.SubProcess;
                }
            }
        }

        /// <summary>
        /// Maps the three model wait modes one to one; any other value leaves WaitMode at the
        /// default of a new SubProcessSucceedingRule.
        /// </summary>
        private SubProcessSucceedingRule GetSubProcessSuccedingRule(CallSubWorkflowEventConfiguration modelCallSubWorkflowConfiguration)
        {
            var subProcessSucceedingRule = new SubProcessSucceedingRule();

            switch (modelCallSubWorkflowConfiguration.waitMode)
            {
                case CallSubWorkflowWaitMode.LastItemOnly:
                    subProcessSucceedingRule.WaitMode = SourceCode.Workflow.Design.Shapes.WaitMode.LastItemOnly;
                    break;

                case CallSubWorkflowWaitMode.MoveToNextItem:
                    subProcessSucceedingRule.WaitMode = SourceCode.Workflow.Design.Shapes.WaitMode.MoveToNext;
                    break;

                case CallSubWorkflowWaitMode.WaitForTurnNumber:
                    subProcessSucceedingRule.WaitMode = SourceCode.Workflow.Design.Shapes.WaitMode.WaitForActivityNumber;
                    break;
            }
            return subProcessSucceedingRule;
        }

        private SubProcessDestinationRule GetSubProcessDestinationRule(CallSubWorkflowEventConfiguration modelCallSubWorkflowConfiguration, ShapesView shapesView)
        {
            var subProcessDestinationRule = new SubProcessDestinationRule();

            // CreateAuthoringModel, from HandlerBase, converts the model expression into an
            // authoring K2Field whose parts are inspected below.
            var slotInstanceData = CreateAuthoringModel<K2Field>(modelCallSubWorkflowConfiguration.slotInstanceData);

            // Counts how many parts are themselves lists, to decide below whether the field is
            // accepted as is, wrapped or rejected.
            var listFieldCount = slotInstanceData.Parts.Cast<K2FieldPart>().Count(fieldPart => fieldPart.IsList);

            // Output Slot InstanceData contains a list, fail early.
            if (listFieldCount > 1 || (listFieldCount == 1 && slotInstanceData.Parts.Count > 1))
            {
                throw new InvalidOperationException(Resource.ex_CallSubWorkflow_SlotInstanceData_OnlyOneListField);
            }

            // Output Slot InstanceData is set to dynamic mode and is not a list.
            if (listFieldCount == 0 && modelCallSubWorkflowConfiguration.slotInstanceData.isDynamic)
            {
                // Wrap InputField in a Split function.
                slotInstanceData = WrapInSplitFunction(slotInstanceData);

                // Add ShapeViewitem for expression, required to store back to model.
                shapesView.AddShapeViewItem("SlotInstanceData", slotInstanceData, modelCallSubWorkflowConfiguration.slotInstanceData.internalId).ShapeExpressionItem = new ShapeExpressionItem() { IsDecoratedPart = true, IsDynamic = modelCallSubWorkflowConfiguration.slotInstanceData.isDynamic };
            }

            // Every accepted field is marked as a string list, whether it was a single list part,
            // a wrapped field or a plain field.
            slotInstanceData.ValueType = typeof(string);
            slotInstanceData.IsList = true;
            subProcessDestinationRule.SlotInstanceData = slotInstanceData;

            return subProcessDestinationRule;

        }

        /// <summary>
        /// A field that is already a list is returned unchanged. Otherwise the result is a new
        /// K2Field with a single FunctionFieldPart that splits the text on a semicolon.
        /// </summary>
        private K2Field WrapInSplitFunction(K2Field inputField)
        {
            if (inputField == null)
            {
                throw new ArgumentNullException("inputField");
            }

            if (inputField.IsList)
            {
                return inputField;
            }
            // Function: Split
            var function = new FunctionFieldPart()
            {
                WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(),
                Name = Function_Split_Name,
                ValueType = typeof (string),
                ReturnType = typeof (string[]),
                IsList = true,
                MethodDescription = Function_Split_MethodDescription,
                MethodPath = Function_Split_MethodPath
            };
            // The wrapped field must be the first input: LoadSlotInstanceDataExpression reads
            // Inputs[0] to recover it.
            function.Inputs.Add(new FunctionInput { Name = Function_Split_Input_Value, Type = typeof(string), Value = new K2Field(new K2FieldPart[] { inputField }) });
            // The separator is fixed to a semicolon, so a dynamic value is expected to hold items
            // delimited that way.
            function.Inputs.Add(new FunctionInput { Name = Function_Split_Input_Seperator, Type = typeof(string), Value = new K2Field(new K2FieldPart[] { new ValueTypePart(";") }) });

            // The function is the only part, which is why loading reads it from Parts[0].
            return new K2Field(new K2FieldPart[] { function });
        }

        /// <summary>
        /// Does nothing when the configuration is null. A destination or succeeding rule that is
        /// not the sub-process kind is ignored, and an unmatched wait mode leaves the model's
        /// waitMode as it was.
        /// </summary>
        public void LoadInternal(SourceCode.Workflow.Authoring.Activity activity, CallSubWorkflowEventConfiguration modelCallSubWorkflowEventConfiguration)
        {
            if (modelCallSubWorkflowEventConfiguration != null)
            {
                if (activity.DestinationRule != null)
                {
                    var destinationRule = activity.DestinationRule as SubProcessDestinationRule;

                    if (destinationRule?.SlotInstanceData != null)
                    {
                        modelCallSubWorkflowEventConfiguration.slotInstanceData = LoadSlotInstanceDataExpression(destinationRule.SlotInstanceData, ShapesView, ProcessView);
                    }
                }

                if (activity.SucceedingRule != null)
                {
                    var subProcessSucceedingRule = activity.SucceedingRule as SubProcessSucceedingRule;

                    if (subProcessSucceedingRule != null)
                    {
                        switch (subProcessSucceedingRule.WaitMode)
                        {
                            case SourceCode.Workflow.Design.Shapes.WaitMode.MoveToNext:
                                modelCallSubWorkflowEventConfiguration.waitMode = CallSubWorkflowWaitMode.MoveToNextItem;
                                break;

                            case SourceCode.Workflow.Design.Shapes.WaitMode.WaitForActivityNumber:
                                modelCallSubWorkflowEventConfiguration.waitMode = CallSubWorkflowWaitMode.WaitForTurnNumber;
                                break;

                            case SourceCode.Workflow.Design.Shapes.WaitMode.LastItemOnly:
                                modelCallSubWorkflowEventConfiguration.waitMode = CallSubWorkflowWaitMode.LastItemOnly;
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty Expression for a null field. Otherwise it converts either the whole
        /// field or, for a decorated Split wrapper, only the field passed into it.
        /// </summary>
        internal Expression LoadSlotInstanceDataExpression(K2Field slotInstanceData, ShapesView shapesView, ProcessView processView)
        {
            if (slotInstanceData == null)
            {
                return new Expression();
            }

            // Finds the view item registered for this field, such as the one added in
            // GetSubProcessDestinationRule.
            var viewItem = shapesView.ItemData.GetViewItem<ShapeViewItem>(slotInstanceData);

            // Example: deploy wrapped field F as K2Field[Split(Text = K2Field[F], Seperator =
            // ";")]. The decorated view item leads here, and Inputs[0].Value yields K2Field[F], so
            // the model gets F back without the Split.
            if (viewItem?.ShapeExpressionItem?.IsDecoratedPart == true)
            {
                // The input field parameter is the field on which the function/udm etc is called.
                var function = slotInstanceData?.Parts[0] as FunctionFieldPart;

                // If the first part is not a function or has no inputs, this falls through and the
                // whole field is converted unchanged.
                if (function != null && function.Inputs.Count > 0)
                {
                    return CreateModelObject<Expression>(function.Inputs[0].Value, shapesView, processView);
                }
            }

            return CreateModelObject<Expression>(slotInstanceData, shapesView, processView);
        }

        #endregion
    }
}
