using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Core
{
    /// <summary>
    /// Requires the interface <see cref="IDataConnection"/>.
    /// </summary>
    public interface IHaveDataConnections
    {
        /// <summary>
        /// Collection of data connections.
        /// </summary>
        DataConnectionCollection DataConnections { get; }
    }
}
