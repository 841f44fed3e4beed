/*
 * Turns each Log call into a LogReceived event carrying the text and severity. Nothing is stored,
 * so messages logged before any handler subscribes are lost.
 */
using System;

namespace SourceCode.MigrationTool.Common
{
    public class LogEventArgs : EventArgs
    {
        public string Message { get; }
        public MessageType MessageType { get; }

        public LogEventArgs(string message, MessageType messageType)
        {
            Message = message;
            MessageType = messageType;
        }
    }

    public class LoggingService : ILoggingService
    {
        public event EventHandler<LogEventArgs> LogReceived;

        public void Log(string message)
        {
            // The null-conditional invoke does nothing when no handler is attached. This overload
            // always tags the message Normal.
            LogReceived?.Invoke(this, new LogEventArgs(message, MessageType.Normal));
        }

        public void Log(string message, MessageType messageType)
        {
            LogReceived?.Invoke(this, new LogEventArgs(message, messageType));
        }
    }
}
