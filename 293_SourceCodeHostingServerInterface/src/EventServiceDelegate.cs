namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Delegate object.
    /// </summary>
    /// <param name="eventData">An initial value that can encapsulate whatever the subscriber wants to hang on this event.</param>
    public delegate void EventServiceDelegate(object eventData);
}
