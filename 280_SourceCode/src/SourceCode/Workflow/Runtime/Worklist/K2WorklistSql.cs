using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.Worklist
{
    /// <summary>
    /// The worklist's cache of event definitions by event id, which a deployment that updates an
    /// event clears.
    /// </summary>
    internal static class K2WorklistSql
    {
        internal static Dictionary<int, object> m_Events = new Dictionary<int, object>();
    }
}
