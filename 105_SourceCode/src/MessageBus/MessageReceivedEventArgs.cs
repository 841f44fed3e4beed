using System;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// A message an origin received. Commit tells the origin the message is dealt with; an origin
    /// overrides it to remove the message from its source.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(IMessage message)
        {
            Message = message;
        }

        public IMessage Message { get; private set; }

        public bool IsCommitted { get; private set; }

        public virtual void Commit()
        {
            IsCommitted = true;
        }
    }
}
