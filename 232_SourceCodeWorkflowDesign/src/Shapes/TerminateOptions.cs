using System.Linq;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    /// Provides a collection of terminate options.
    /// </summary>
    public enum TerminateOptions
    {
        /// <summary>The activity instance will be disconnected from the process instance.</summary>
        Disconnect = 0,
        /// <summary>The activity instance will be deleted from the database.</summary>
        Delete = 1,
        /// <summary>The activity instance will remain in the state it is in.</summary>
        Terminate = 2
    }
}
