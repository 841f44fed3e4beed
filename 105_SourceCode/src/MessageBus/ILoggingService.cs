using System;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// The message bus log: entries are tagged with the source type and a message id.
    /// </summary>
    public interface ILoggingService
    {
        void Log<TSource>(int id, params object[] args);
        void Log<TSource>(int id, Exception ex, params object[] args);
    }
}
