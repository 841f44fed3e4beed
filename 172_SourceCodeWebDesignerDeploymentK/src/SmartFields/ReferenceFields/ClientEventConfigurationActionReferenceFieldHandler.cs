/*
 * Turns a reference to a client event configuration action into a string ValueTypePart that holds
 * the action's title. The generic Deploy passes the handler's own Controller to the typed
 * overload. That overload resolves the reference through Helper.ResolveReference and builds the
 * part from the resolved action's actionTitle. Load gives back no model object for such parts.
 */
using System;
using SourceCode.WebDesigner.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Expressions.Design;
using SourceCode.Workflow.Functions.Design;
using k2FunctionsDesign = SourceCode.Workflow.Functions.Design;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields.ReferenceFields
{
    /// <summary>
    /// Handler for <see cref="ClientEventConfigurationActionReferenceField"/> to <see cref="ValueTypePart"/>.
    /// </summary>
    public class ClientEventConfigurationActionReferenceFieldHandler : HandlerBase
    {
        public ClientEventConfigurationActionReferenceFieldHandler()
        {

        }

        public ClientEventConfigurationActionReferenceFieldHandler(ComponentController controller)
            : base(controller)
        {

        }

        public ClientEventConfigurationActionReferenceFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {

        }

        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
                throw new ArgumentNullException(nameof(modelObject));
            // A model object of another type becomes null through the as cast and then fails the
            // argument check in the typed overload.
            return (T)Deploy(Controller, modelObject as ClientEventConfigurationActionReferenceField);
        }

        internal object Deploy(ComponentController controller, ClientEventConfigurationActionReferenceField modelClientEventConfigurationActionReferenceField)
        {
            if (controller == null)
                throw new ArgumentNullException(nameof(controller));
            if (modelClientEventConfigurationActionReferenceField == null)
                throw new ArgumentNullException(nameof(modelClientEventConfigurationActionReferenceField));
            // The reference is resolved against the controller passed in. The part holds only the
            // action's title text, not a link back to the action.
            var modelClientEventConfigurationAction = Helper.ResolveReference<ClientEventConfigurationAction>(controller, modelClientEventConfigurationActionReferenceField.reference);
            var clientEventConfigurationActionReferenceField = new ValueTypePart(modelClientEventConfigurationAction.actionTitle) { ValueType = typeof(string) };
            return clientEventConfigurationActionReferenceField;
        }

        protected override object Load(PersistableObject persistableObject)
        {
            return null;
        }
    }
}
