namespace SourceCode.Designer.Client.EventPlatform
{
    /// <summary>
    /// Event objects and subscriptions of the event platform, as the designer asks for them.
    /// </summary>
    public interface IEventPlatformManager
    {
        string GetEventsObjects();

        ISubscriptionResult CreateSubscription(string json);

        ISubscriptionResult GetSubscription(string identifier);

        ISubscriptionResult DeleteSubscription(string identifier);
    }
}
