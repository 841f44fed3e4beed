namespace SourceCode.EventBus.EventAdmin
{
    /// <summary>
    /// The event type of the custom events an application keeps for itself: worklist item
    /// notifications.
    /// </summary>
    public enum ApplicationIDs
    {
        MobileNotification = 2
    }
}
