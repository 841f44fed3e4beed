namespace SourceCode.EventBus.Interfaces.Utils
{
    /// <summary>
    /// Hands the id of a saved custom event instance to the event bus server, which processes it
    /// at once; the answer tells the sender to poll again soon.
    /// </summary>
    public static class Message
    {
        public delegate bool MessageRecievedDelegate(object sender, int e);

        public static event MessageRecievedDelegate OnMessageRecieved;

        /// <summary>
        /// False when no server listens.
        /// </summary>
        public static bool Send(object sender, int customEventInstanceID)
        {
            MessageRecievedDelegate handler = OnMessageRecieved;
            return handler != null && handler(sender, customEventInstanceID);
        }
    }
}
