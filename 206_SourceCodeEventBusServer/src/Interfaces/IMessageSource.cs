using SourceCode.Logging;

namespace SourceCode.EventBus.Interfaces
{
    /// <summary>
    /// The queue the event bus server takes raised events from, loaded by the type named in the
    /// eventqueuingassembly and eventqueuingtype settings.
    /// </summary>
    public interface IMessageSource
    {
        /// <summary>
        /// Opens the queue and its error queue; false when either can't be used.
        /// </summary>
        bool InitializeQueue(string queueData, string queueErrorData, ILogger logger);

        /// <summary>
        /// Receives events until the server stops, runs on its own thread.
        /// </summary>
        void GetEventsFromQueue();

        /// <summary>
        /// The custom events in the error queue, as XML.
        /// </summary>
        string GetQueueErrorItems();

        /// <summary>
        /// Moves an error queue item back to the queue.
        /// </summary>
        bool RetryQueueErrorItem(string messageID);
    }
}
