/*
 * A custom awaitable that resumes the rest of an async method without a SynchronizationContext. If
 * no context is current, IsCompleted is true and execution just continues. Otherwise the
 * continuation runs with the context cleared, and the previous context is restored afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.SP.Entities;

namespace SourceCode.Sync.Providers.SP
{
    public struct SynchronizationContextRemover : INotifyCompletion
    {
        public bool IsCompleted => SynchronizationContext.Current == null;

        public void OnCompleted(Action continuation)
        {
            var prevContext = SynchronizationContext.Current;
            try
            {
                SynchronizationContext.SetSynchronizationContext(null);
                // The continuation runs synchronously here, and the previous context is restored
                // once it returns or reaches its next pending await.
                continuation();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prevContext);
            }
        }

        public SynchronizationContextRemover GetAwaiter()
        {
            return this;
        }

        public void GetResult() { }
    }
}
