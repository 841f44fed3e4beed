namespace SourceCode.Designer.Client.EventPlatform
{
    /// <summary>
    /// The answer of the event service to a subscription request: its HTTP status and body.
    /// </summary>
    public interface ISubscriptionResult
    {
        int StatusCode { get; }

        string ReasonPhrase { get; }

        string Data { get; }
    }
}
