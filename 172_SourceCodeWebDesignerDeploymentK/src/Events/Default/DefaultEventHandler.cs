/*
 * Turns a designer default-event model into a DataEvent for deployment, and on load decides which
 * designer model a stored workflow event becomes. Deploy names the DataEvent from the model,
 * obtains its event item from DefaultEventItemHandler and then calls SetActivityEventDescription.
 * Load works by runtime type: a ServerEvent becomes an empty DefaultEvent, while a DataEvent or
 * DataTransferEvent goes to SetFolioEventHandler or SetDataFieldsEventHandler. The IsSetFolio
 * checks choose between those two by looking for a single mapping that writes only the process
 * folio, and both event families share that test through IsSetFolioK2FieldPart.
 */
using SourceCode.WebDesigner.Deployment.K2Process.Events.Data;
using SourceCode.WebDesigner.Deployment.K2Process.Events.SetDataFields;
using SourceCode.WebDesigner.Deployment.K2Process.Events.SetFolio;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.DefaultE;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.DataEvent;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Framework;
using System;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Default
{
    public class DefaultEventHandler : EventHandlerBase
    {
        #region Constructors

        public DefaultEventHandler() { }

        public DefaultEventHandler(ComponentController controller)
            : base(controller)
        {
        }

        public DefaultEventHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        #endregion

        #region Deploy

        public override T Deploy<T>(object modelObject)
        {
            // Any model object that is not a DefaultEvent becomes null and is rejected by the
            // inner Deploy with ArgumentNullException; the returned DataEvent is then cast to T.
            return (T)Deploy(Controller, modelObject as DefaultEvent);
        }

        internal object Deploy(ComponentController controller, DefaultEvent modelEvent)
        {
            if (controller == null) throw new ArgumentNullException("controller");
            if (modelEvent == null) throw new ArgumentNullException("modelEvent");

            SourceCode.Workflow.Design.DataEvent.DataEvent dataEvent = new SourceCode.Workflow.Design.DataEvent.DataEvent();
            dataEvent.DisplayName = modelEvent.title;
            dataEvent.Name = modelEvent.systemName;

            /*********************************
             * Event item creation
             * *******************************/
            DefaultEventItemHandler dataEventHandler = new DefaultEventItemHandler(controller, this.ShapesView, null);
            // The item handler gets the same shapes view but a null process view, and its Deploy
            // returns a fresh DataEventItem whatever the configuration holds, so nothing from the
            // configuration reaches the deployed event item.
            dataEvent.EventItem = dataEventHandler.Deploy<DataEventItem>(modelEvent.configuration);

            /*********************************
             * Create custom xml on Event
             * ******************************/
            SetActivityEventDescription(dataEvent, modelEvent);

            return dataEvent;
        }

        #endregion

        #region Load

        protected override object Load(PersistableObject persistableObject)
        {
            // Anything that is not an Event, and any Event that matches none of the branches
            // below, ends with the null at the bottom.
            if (persistableObject is Event)
            {
                /*********************************
                 * Check if this is a server event
                 * *******************************/
                if (persistableObject is ServerEvent)
                {
                    // ServerEvent is tested first, so an object matching it never reaches the
                    // folio or data-field handlers; it loads as a DefaultEvent with an empty
                    // configuration, carrying nothing over from the stored event.
                    DefaultEvent retValue = new DefaultEvent();
                    retValue.configuration = new DefaultEventConfiguration();

                    return retValue;
                }

                /*************************
                 * Check if this is set folio
                 * ***********************/
                if (persistableObject is SourceCode.Workflow.Design.DataEvent.DataEvent)
                {
                    /***********************
                     * Auto mapped K2 graph
                     * *********************/
                    SourceCode.Workflow.Design.DataEvent.DataEvent dataEvent = persistableObject as SourceCode.Workflow.Design.DataEvent.DataEvent;
                    // A DataEvent with no event item skips this block and falls through to the
                    // DataTransferEvent check and, failing that, to the final null.
                    if (dataEvent != null && dataEvent.EventItem != null)
                    {
                        SourceCode.Workflow.Design.DataEvent.DataEventItem dataEventItem = dataEvent.EventItem;
                        // Example: one mapping whose destination is the single part ProcessFolio
                        // loads as SetFolio; two mappings, or one mapping whose destination has
                        // two parts, loads as SetDataFieldsEvent even when the folio is among the
                        // targets.
                        if (IsSetFolioDataEventLegacy(dataEventItem))
                        {
                            SetFolioEventHandler setFolioEventHandler = new SetFolioEventHandler(this.Controller, ShapesView, ProcessView);
                            // The whole persisted event, not just its item, is handed to the
                            // chosen handler, together with this handler's controller and views.
                            return setFolioEventHandler.Load<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolio>(persistableObject);
                        }
                        else
                        {
                            SetDataFieldsEventHandler setDataFieldsEventHandler = new SetDataFieldsEventHandler(this.Controller, ShapesView, ProcessView);
                            return setDataFieldsEventHandler.Load<SetDataFieldsEvent>(persistableObject);
                        }
                    }
                }

                /****************************
                 * Normal intalio graph check
                 * **************************/
                if (persistableObject is DataTransferEvent)
                {
                    DataTransferEvent dataEvent = persistableObject as DataTransferEvent;
                    if (dataEvent != null && dataEvent.EventItem != null)
                    {
                        DataTransferEventItem dataEventItem = dataEvent.EventItem;
                        // Same decision as in the DataEvent branch, but it reads
                        // DataTransferEventItem.Mappings instead of MappingCollection.
                        if (IsSetFolioDataEvent(dataEventItem))
                        {
                            SetFolioEventHandler setFolioEventHandler = new SetFolioEventHandler(this.Controller, ShapesView, ProcessView);
                            return setFolioEventHandler.Load<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolio>(persistableObject);
                        }
                        else
                        {
                            SetDataFieldsEventHandler setDataFieldsEventHandler = new SetDataFieldsEventHandler(this.Controller, ShapesView, ProcessView);
                            return setDataFieldsEventHandler.Load<SetDataFieldsEvent>(persistableObject);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if this is a set folio event
        /// </summary>
        /// <param name="dataEventItem">Data event item</param>
        /// <returns>State indicating if this is a set folio evnet</returns>
        internal bool IsSetFolioDataEventLegacy(SourceCode.Workflow.Design.DataEvent.DataEventItem dataEventItem)
        {
            // Indexing at [0] is reached only after both count checks pass, so an empty mapping
            // collection or a destination with no parts returns false instead of throwing.
            if (dataEventItem.MappingCollection.Count == 1 && dataEventItem.MappingCollection[0].Destination.Parts.Count == 1)
            {
                K2FieldPart part = dataEventItem.MappingCollection[0].Destination.Parts[0];
                return IsSetFolioK2FieldPart(part);
            }
            return false;
        }

        /// <summary>
        /// Checks if this is a set folio event
        /// </summary>
        /// <param name="dataEventItem">Data event item</param>
        /// <returns>State indicating if this is a set folio evnet</returns>
        internal bool IsSetFolioDataEvent(DataTransferEventItem dataEventItem)
        {
            // Mirrors IsSetFolioDataEventLegacy for DataTransferEventItem: the same one-mapping,
            // one-part rule applies, and any other shape returns false.
            if (dataEventItem.Mappings.Count == 1 && dataEventItem.Mappings[0].Destination.Parts.Count == 1)
            {
                K2FieldPart part = dataEventItem.Mappings[0].Destination.Parts[0];
                return IsSetFolioK2FieldPart(part);
            }
            return false;
        }

        /// <summary>
        /// Checks if he set folio works on K2FieldPart to set its state
        /// </summary>
        /// <param name="part">K2 Field Part to check for</param>
        /// <returns>State indicating if K2FieldPart is set folio</returns>
        private bool IsSetFolioK2FieldPart(K2FieldPart part)
        {
            // Parts of any other type, including null, fail the is test and count as not setting
            // the folio.
            if (!(part is WorkflowContextFieldPart))
            {
                return false;
            }

            WorkflowContextFieldPart workflowContextFieldPart = (WorkflowContextFieldPart)part;
            if (workflowContextFieldPart == null)
            {
                return false;
            }

            // Only ProcessFolio qualifies; any other workflow context property, even on a
            // single-part destination, returns false, so the event loads as a data-fields event.
            return workflowContextFieldPart.WorkflowContextProperty == SourceCode.Workflow.Design.WorkflowContextProperty.ProcessFolio;
        }

        #endregion
    }
}
