using SourceCode.Workflow.Design.Shapes;

namespace SourceCode.Workflow.Design.DataEvent
{
    /// <summary>
    ///     The data event of the earlier designers: a data transfer event under its former name, whose item copies
    ///     values into fields.
    /// </summary>
    public class DataEvent : DataTransferEvent
    {
        /// <summary>
        /// Typed view over the base event item; the getter returns null if the base item is not a DataEventItem.
        /// </summary>
        public new DataEventItem EventItem
        {
            get { return base.EventItem as DataEventItem; }
            set { base.EventItem = value; }
        }

        public DataEvent()
        {
            this.EventItem = new DataEventItem();
        }
    }
}
