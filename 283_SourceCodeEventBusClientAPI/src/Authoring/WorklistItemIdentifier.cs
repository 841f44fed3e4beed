using System;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// Names the worklist item whose notification the event bus server adds or removes; the
    /// authoring counterpart of SourceCode.EventBus.Common.WorklistItemIdentifier.
    /// </summary>
    [Serializable]
    public class WorklistItemIdentifier
    {
    }
}
