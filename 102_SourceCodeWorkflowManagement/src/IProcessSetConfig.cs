/*
 * Read-only count limits for process and activity instances, each paired with a TimeSpan.
 */
using System;

namespace SourceCode.Workflow.Management
{
    public interface IProcessSetConfig
    {
        int ProcInstCountLimit { get; }
        TimeSpan ProcInstCountDuration { get; }
        int ActInstCountLimit { get; }
        TimeSpan ActInstCountDuration { get; }
    }
}
