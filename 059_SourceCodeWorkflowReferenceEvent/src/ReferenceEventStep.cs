using System;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// One step of a reference event: a call into a referenced assembly.
    /// </summary>
    [Serializable]
    public class ReferenceEventStep
    {
    }
}
