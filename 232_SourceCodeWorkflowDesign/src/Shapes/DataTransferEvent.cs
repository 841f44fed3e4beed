/*
 * Creates a plain workflow event that starts with a DataTransferEventItem and exposes the base
 * event item through a typed property.
 */
namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Data Transfer Configuration
    /// </summary>
    public class DataTransferEvent : SourceCode.Workflow.Authoring.Event
    {
        public DataTransferEventItem EventItem
        {
            // The cast gives null if the base item is another type.
            get { return base.EventItem as DataTransferEventItem; }
            set { base.EventItem = value; }
        }

        public DataTransferEvent()
        {
            this.Type = SourceCode.Workflow.Authoring.EventTypes.Event;
            this.EventItem = new DataTransferEventItem();
        }
    }
}
