using System;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// One condition or action policy of a custom event, as the authoring tools send it to the
    /// event bus server.
    /// </summary>
    [Serializable]
    public class PolicyMapping
    {
    }
}
