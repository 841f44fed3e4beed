/*
 * Disposable background work queue. Callers enqueue actions by priority, optionally with a start
 * message. They report progress through UpdateProgress, which ProgressChanged signals to
 * listeners, and they can cancel, activate or deactivate the queue.
 */
using System;

namespace SourceCode.Management.Controls.Framework
{
    public interface IAsyncTaskManagerService : IDisposable
    {
        void Enqueue(QueuePriority queuePriority, Action workItem);
        void Enqueue(QueuePriority priority, string startMessage, Action callback);
        void Cancel();

        bool IsProcessing { get; }
        bool IsAvailable { get; }

        void UpdateProgress(int totalItems, int itemsProcessed, string description);

        event EventHandler<UIProgressChangedEventArgs> ProgressChanged;

        void Activate();
        void Deactivate();
    }
}
