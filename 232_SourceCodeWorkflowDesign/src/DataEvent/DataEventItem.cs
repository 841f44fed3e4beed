using SourceCode.Workflow.Design.Shapes;

namespace SourceCode.Workflow.Design.DataEvent
{
    /// <summary>
    ///     The item of the earlier designers' data event: a data transfer item under its former name.
    /// </summary>
    public class DataEventItem : DataTransferEventItem
    {
        /// <summary>
        /// The mappings, each a source value and the field it is written to, under their former name.
        /// </summary>
        public DataMappingCollection MappingCollection
        {
            get { return this.Mappings; }
        }
    }
}
