/*
 * Declares two empty types, one for process criteria and one for process filters.
 */
using System;

namespace SourceCode.Workflow.Management.ProcessCriteria
{
    [Serializable]
    public class ProcessCriteria
    {

    }

    public class ProcessFilter
    {

    }
}
