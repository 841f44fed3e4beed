/*
 * Declares a three-level message severity and a logging contract that raises LogReceived for each
 * logged message.
 */
using System;

namespace SourceCode.MigrationTool.Common
{
    public enum MessageType
    {
        Normal,
        Success,
        Error
    }

    public interface ILoggingService
    {
        event EventHandler<LogEventArgs> LogReceived;
        void Log(string message);
        void Log(string message, MessageType messageType);
    }
}
