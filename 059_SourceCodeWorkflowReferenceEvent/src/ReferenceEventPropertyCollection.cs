using System;
using System.Collections.ObjectModel;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// The properties and fields a step sets before, or reads after, its call.
    /// </summary>
    [Serializable]
    public class ReferenceEventPropertyCollection : Collection<ReferenceEventProperty>
    {
    }
}
