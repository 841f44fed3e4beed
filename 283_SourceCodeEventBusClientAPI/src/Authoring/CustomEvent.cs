using System;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// A custom event as the authoring tools and the event bus server exchange it; the client API
    /// sends and receives it whole.
    /// </summary>
    [Serializable]
    public class CustomEvent
    {
    }
}
