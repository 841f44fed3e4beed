/*
 * Converts a designer client-event action configuration into a workflow EventAction for
 * deployment, and turns a stored EventAction back into that configuration on load. Deploy copies
 * the action title into the event name and the alwaysVisible flag into BatchProcessed, and Load
 * reads those same two properties back, so both pairs must stay matched for a round trip to keep
 * their values. Both directions tie the model to the shape view through the model's internalId:
 * Deploy registers it, and Load copies it from the mapped view item.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using System;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.Framework;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Client
{
    public class ClientEventActionHandler : HandlerBase
    {
        #region Constructors

        public ClientEventActionHandler()
        {
        }

        public ClientEventActionHandler(ComponentController controller)
            : base(controller)
        {
        }

        public ClientEventActionHandler(ComponentController controller, ShapesView shapesView, ProcessView processView)
            : base(controller, shapesView, processView)
        {
        }

        #endregion

        #region Deploy

        /// <summary>
        /// The as-cast turns a model object of any other type into null, which the inner Deploy
        /// rejects with ArgumentNullException; the result is then cast to T, so T must be
        /// compatible with EventAction.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            return (T)Deploy(Controller, modelObject as ClientEventConfigurationAction);
        }

        protected object Deploy(ComponentController controller, ClientEventConfigurationAction modelClientEventConfigurationAction)
        {
            if (modelClientEventConfigurationAction == null) throw new ArgumentNullException("modelClientEventConfigurationAction");

            //Create Event Action
            EventAction k2EventAction = new EventAction();
            k2EventAction.Name = modelClientEventConfigurationAction.actionTitle;
            k2EventAction.EnableEvents();

            //We always have it on server
            k2EventAction.ActionItem = new UserTaskOutcomeAction();

            // alwaysVisible is stored in BatchProcessed, and Load reads it back from that same
            // property.
            k2EventAction.BatchProcessed = modelClientEventConfigurationAction.alwaysVisible;

            /***********************************
             * Add visio view item mapping
             * ********************************/
            if (ShapesView != null)
            {
                // The internalId registered here links the shape to this action; when ShapesView
                // is null the step is skipped and no link is recorded.
                ShapesView.AddShapeViewItem("ClientEventAction", k2EventAction, modelClientEventConfigurationAction.internalId);
            }

            return k2EventAction;
        }

        #endregion

        #region Load

        protected override object Load(PersistableObject persistableObject)
        {
            EventAction k2EventAction = persistableObject as EventAction;
            if (k2EventAction != null)
            {
                ClientEventConfigurationAction clientEventConfigurationAction = this.Controller.CreateModel<ClientEventConfigurationAction>();

                clientEventConfigurationAction.actionTitle = k2EventAction.Name;

                clientEventConfigurationAction.alwaysVisible = k2EventAction.BatchProcessed;
                // continueWorkflow is not written by Deploy, so every loaded action gets true,
                // whatever the model held before deployment.
                clientEventConfigurationAction.continueWorkflow = true;

                //Update internal id for model object
                if (MappedViewItem != null) clientEventConfigurationAction.internalId = MappedViewItem.InternalId;

                return clientEventConfigurationAction;
            }
            return null;
        }

        #endregion
    }
}
