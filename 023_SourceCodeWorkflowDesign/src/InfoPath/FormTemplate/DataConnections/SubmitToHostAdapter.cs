/*
 * Declares an adapter whose option is always fixed to SubmitData when it is constructed.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    public class SubmitToHostAdapter : DataAdapter
    {
        /// <summary>
        /// The fixed SubmitData option lets DataAdapterCollection.Add accept this adapter, while
        /// DataObject constructors reject it.
        /// </summary>
        public SubmitToHostAdapter(string name)
            : base(name, AdapterOptions.SubmitData)
        {

        }
    }
}
