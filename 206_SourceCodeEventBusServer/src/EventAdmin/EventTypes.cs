namespace SourceCode.EventBus.EventAdmin
{
    /// <summary>
    /// A custom event's EventTypeID, as SourceCode.EventBus.Common.Enumerators.EventType numbers
    /// them; a user defined event runs the policies it was given.
    /// </summary>
    public enum EventTypes
    {
        DefaultEvent = 1,
        UserDefinedNotification = 3,
        Scheduled = 4,
        UserDefined = 5
    }
}
