using System;
using System.Collections.Generic;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// A source of messages, started with the connections of its type.
    /// </summary>
    public interface IMessageOrigin
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        void Start(IEnumerable<ConnectionInformation> connections);
        void Stop();
    }
}
