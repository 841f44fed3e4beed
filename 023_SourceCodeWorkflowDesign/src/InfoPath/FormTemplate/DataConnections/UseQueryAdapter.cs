namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// A receive adapter to use on a query.
    /// </summary>
    public class UseQueryAdapter : DataAdapter
    {
        /// <summary>
        /// Always a receive adapter. No caller can choose the option.
        /// </summary>
        internal UseQueryAdapter(string name) : base(name, AdapterOptions.ReceiveData) { }
    }
}
