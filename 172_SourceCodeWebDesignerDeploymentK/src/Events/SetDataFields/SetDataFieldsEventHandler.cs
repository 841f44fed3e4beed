using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SetDataFields
{
    /// <summary>
    /// Handles the logic for converting model set data fields event objects to and from server set data event objects.
    /// </summary>
    public class SetDataFieldsEventHandler : EventHandlerBase
    {
        /// <remarks>
        /// There <b>must</b> be a parameterless constructor for late binding.
        /// </remarks>
        public SetDataFieldsEventHandler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDataFieldsEventHandler"/> class.
        /// </summary>
        /// <param name="controller">A <see cref="ComponentController" /> instance.</param>
        public SetDataFieldsEventHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDataFieldsEventHandler"/> class.
        /// </summary>
        /// <param name="controller">A <see cref="ComponentController"/> instance.</param>
        /// <param name="view">A <see cref="ShapesView"/> instance.</param>
        /// <param name="processView">A <see cref="ProcessView"/> instance.</param>
        public SetDataFieldsEventHandler(ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView)
        {
        }

        /// <summary>
        /// Deploys the specified model object as a server object.
        /// </summary>
        /// <typeparam name="T">The server type.</typeparam>
        /// <param name="modelObject">The model object.</param>
        /// <returns>An instance of the specified type.</returns>
        public override T Deploy<T>(object modelObject)
        {
            return (T)this.Deploy(Controller, modelObject as SetDataFieldsEvent);
        }

        internal object Deploy(ComponentController controller, SetDataFieldsEvent modelSetDataFieldsEvent)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (modelSetDataFieldsEvent == null)
            {
                throw new ArgumentNullException(nameof(modelSetDataFieldsEvent));
            }

            var dataTransferEvent = new DataTransferEvent { Name = modelSetDataFieldsEvent.systemName, DisplayName = modelSetDataFieldsEvent.title };
            // The item handler gets no process view, and the returned item is cast to
            // DataTransferEventItem as the event's item.
            dataTransferEvent.EventItem = new SetDataFieldsEventItemHandler(controller, this.ShapesView, null).Deploy<DataTransferEventItem>(modelSetDataFieldsEvent.configuration);

            // set activity event description
            this.SetActivityEventDescription(dataTransferEvent, modelSetDataFieldsEvent);

            return dataTransferEvent;
        }

        /// <summary>
        /// Loads the specified server event as a model set data fields event.
        /// </summary>
        /// <param name="persistableObject">The persistable object.</param>
        /// <returns>The defined type.</returns>
        protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
        {
            // Any non-event object loads as null, and no wizard id is assigned.
            var workflowEvent = persistableObject as SourceCode.Workflow.Authoring.Event;
            if (workflowEvent == null)
            {
                return null;
            }

            var modelSetDataFieldsEvent = new SetDataFieldsEvent();

            // Fixed wizard id that marks the model event as a set data fields event in the
            // designer.
            modelSetDataFieldsEvent.wizardId = 3003;
            modelSetDataFieldsEvent.systemName = workflowEvent.Name;
            modelSetDataFieldsEvent.title = workflowEvent.DisplayName;
            var setDataFieldsEventItemHandler = new SetDataFieldsEventItemHandler(this.Controller, this.ShapesView, this.ProcessView);
            // The item handler decides between the legacy and the newer item shape, so
            // configuration may be null for an unrecognised item.
            modelSetDataFieldsEvent.configuration = setDataFieldsEventItemHandler.Load<SetDataFieldsConfiguration>(workflowEvent.EventItem);
            return modelSetDataFieldsEvent;
        }
    }
}
