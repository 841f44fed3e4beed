/*
 * Supplies the event item for a default event: deploying yields a new DataEventItem, and loading
 * yields null for any input. DefaultEventHandler.Deploy uses it to fill a DataEvent's EventItem
 * before the event description is set.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Deployment.K2Process.Events.Data;
using SourceCode.WebDesigner.Deployment.K2Process.Events.SetDataFields;
using SourceCode.WebDesigner.Deployment.K2Process.Events.SetFolio;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.DefaultE;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.DataEvent;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Framework;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Default
{
    /// <summary>
    /// Used for default events i.e server and client as they have no configurations
    /// </summary>
    public class DefaultEventItemHandler : HandlerBase
    {
        #region Constructors

        public DefaultEventItemHandler() { }

        public DefaultEventItemHandler(ComponentController controller)
            : base(controller)
        {
        }

        public DefaultEventItemHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        #endregion

        #region Deploy

        public override T Deploy<T>(object modelObject)
        {
            // Unlike the other handlers, no null check is made here, so a model object of another
            // type still deploys; the result is cast to T, which must accept a DataEventItem.
            return (T)Deploy(Controller, modelObject as DefaultEventConfiguration);
        }

        public object Deploy(ComponentController controller, DefaultEventConfiguration modelItem)
        {
            // A new item is created on every call, so no two events share one item.
            return new DataEventItem();
        }

        protected override object Load(PersistableObject persistableObject)
        {
            // Every load returns null, whatever object is passed in.
            return null;
        }

        #endregion
    }
}
