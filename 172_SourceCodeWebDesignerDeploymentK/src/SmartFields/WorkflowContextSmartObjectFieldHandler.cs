/*
 * Turns a workflow context smart field into a SmartObject method call part that looks up the
 * process originator's manager and returns that person's email. Deploy handles only the
 * PROCESSORIGINATORMANAGEREMAIL field name, matched without regard to case, and returns default(T)
 * for every other name. For that name, a part for the UMUser read method is built with its server
 * taken from the default SmartObject environment field. Its FQN input is filled with the
 * originator-manager context field, and its Email return is marked as selected.
 */
using System;
using SourceCode.Framework;
using SourceCode.WebDesigner.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Expressions.Design;
using SourceCode.Workflow.Functions.Design;
using k2FunctionsDesign = SourceCode.Workflow.Functions.Design;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    /// <summary>
    /// Handler for <see cref="WorkflowContextField"/> to <see cref="K2FieldPart"/>.
    /// </summary>
    public class WorkflowContextSmartObjectFieldHandler : HandlerBase
    {
        /// <summary>
        /// These identify the UMUser SmartObject and its read method, plus the names of the input
        /// and return properties that BuildProcesOriginatorManagerEmail fills in.
        /// </summary>
        public const string SmartObjectName = "UMUser";
        public const string SmartObjectGuid = "c4b7ee28-59b4-4ce1-9038-eee9e670f727";
        public const string SmartObjectMethod = "Get_User_Details";
        public const string SmartObjectMethodType = "read";
        public const string SmartInputFQN = "FQN";
        public const string SmartReturnEmail = "Email";

        public WorkflowContextSmartObjectFieldHandler()
        {

        }

        public WorkflowContextSmartObjectFieldHandler(ComponentController controller)
            : base(controller)
        {

        }

        public WorkflowContextSmartObjectFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {

        }


        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
                throw new ArgumentNullException(nameof(modelObject));

            var configuredField = modelObject as WorkflowContextField;
            // ToUpperInvariant makes the match ignore case, so a field name written in any mix of
            // upper and lower case reaches the same branch.
            string fieldName = configuredField.fieldName.ToUpperInvariant();
            switch (fieldName)
            {
                case "PROCESSORIGINATORMANAGEREMAIL":
                    return (T)(object)BuildProcesOriginatorManagerEmail(configuredField);
                default:
                    break;
            }
            // Any field name without a case here yields default(T), which is null for reference
            // types, instead of an exception.
            return default(T);

        }

        /// <summary>
        /// Builds a new part on every call, so the inputs and returns changed afterwards never leak
        /// into later calls. The display name, method name and method type are each wrapped as a
        /// K2Field holding a ValueTypePart. Server comes from the default environment field of
        /// SmartObjectField type, looked up through this handler's Controller.
        /// </summary>
        public SmartObjectFieldPart GetUMUserGetUserDetailsMethod()
        {
            var smartObjectFieldPart = new SmartObjectFieldPart();
            smartObjectFieldPart.Name = new K2Field(new ValueTypePart(SmartObjectName));
            smartObjectFieldPart.SmartObjectGuid = Guid.Parse(SmartObjectGuid);
            smartObjectFieldPart.DisplayName = new K2Field(new ValueTypePart("Get User Details"));
            smartObjectFieldPart.MethodName = new K2Field(new ValueTypePart(SmartObjectMethod));
            smartObjectFieldPart.MethodType = new K2Field(new ValueTypePart(SmartObjectMethodType));
            smartObjectFieldPart.IsListMethod = false;
            smartObjectFieldPart.Server = EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(Controller, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
            return smartObjectFieldPart;
        }
        private WorkflowContextFieldPart CreateWorkflowContextFieldPart(WorkflowContextProperty property, string displayText)
        {
            return new WorkflowContextFieldPart(property)
            {
                DisplayText = displayText
            };
        }
        public K2FieldPart BuildProcesOriginatorManagerEmail(WorkflowContextField modelWorkflowContextField)
        {
            SmartObjectFieldPart UMUserGetUserDetailsMethod = this.GetUMUserGetUserDetailsMethod();
            //Update FQN Input
            UMUserGetUserDetailsMethod.Properties.Inputs[SmartInputFQN] = new Input(SmartInputFQN
                                , "Text"
                                , new [] { new K2Field(CreateWorkflowContextFieldPart(WorkflowContextProperty.ProcessOriginatorManager, modelWorkflowContextField.title)) });
            //Update Email
            UMUserGetUserDetailsMethod.Properties.Returns[SmartReturnEmail] = new Return(SmartReturnEmail, SmartReturnEmail, null, "Text", true, false);
            // The Email return is also added to Properties under the same name, in addition to
            // being placed in Returns and marked as selected.
            UMUserGetUserDetailsMethod.Properties.Returns[SmartReturnEmail].IsSelected = true;
            var emailReturn = new SourceCode.Workflow.Design.Property(SmartReturnEmail, SmartReturnEmail, null, "Text", false);
            UMUserGetUserDetailsMethod.Properties.Properties.Add(SmartReturnEmail, emailReturn);

            return UMUserGetUserDetailsMethod;

        }

        protected override object Load(PersistableObject persistableObject)
        {
            return null;
        }
    }
}
