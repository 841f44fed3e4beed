namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IMessageContext interface.
    /// Makes available the properties of the message being sent or received.
    /// </summary>
    /// <remarks>This is implemented because we need to pass the message object via our marshalling interface (IServiceMarshalling) and anything we use as a system message will need to implement this interface.
    /// The IServiceMarshalling will call our typed serializer to serialize the use client contract object
    /// which then in turn masks up the client contract object and sends a keyed version of it across to the server on the callout.</remarks>
    public interface IMessageContext
    {
        /// <summary>
        /// Gets or sets the body of the messsage.
        /// Always a text field, so it can be serialzed in any way the user sees fit.
        /// </summary>
        string Body { get; }
        /// <summary>
        /// Gets or sets the message sender.
        /// </summary>
        string From { get; }
        /// <summary>
        /// Gets or sets the subject of the message.
        /// </summary>
        string Subject { get; }
        /// <summary>
        /// Gets or sets the recipient of the message.
        /// </summary>
        string To { get; }
    }
}
