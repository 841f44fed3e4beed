/*
 * Holds sync output in memory: each processed page is added to a concurrent bag, the latest sync
 * state string is taken from state pages, and GetCount adds up the instruction counts of all
 * stored pages.
 */
using SourceCode.Sync.Interfaces;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Repository
{
    /// <summary />
    [ExcludeFromCodeCoverage]
    public sealed class InMemoryRepository : IProviderRepository
    {
        /// <summary />
        public ConcurrentBag<SyncRepositoryPage> Pages { get; }

        /// <summary />
        public string SyncState { get; private set; }

        /// <summary />
        public InMemoryRepository()
        {
            Pages = new ConcurrentBag<SyncRepositoryPage>();
        }

        /// <summary />
        public async Task ProcessAsync(SyncRepositoryPage page, CancellationToken cancellationToken)
        {
            // Stores the page reference, not a copy; SyncController hands each flush its own page.
            Pages.Add(page);
            await Task.CompletedTask;
        }

        /// <summary />
        public async Task RemoveAsync(string providerName, string providerInstanceName, CancellationToken cancellationToken)
        {
            // The exception is raised inside the started task, so it surfaces as
            // NotSupportedException when awaited, or as a cancellation if the token is already
            // cancelled before the task starts.
            await Task.Factory.StartNew(() =>
            {
                throw new System.NotSupportedException();
            }, cancellationToken);
        }

        /// <summary />
        public async Task ProcessSyncStateAsync(SyncRepositoryPage page, CancellationToken cancellationToken)
        {
            // Only the state string is copied out, so later state flushes that reuse the same page
            // object do not change it; each call replaces the previous value.
            SyncState = page.State;
            await Task.CompletedTask;
        }

        /// <summary />
        public int GetCount()
        {
            int result = 0;

            foreach (var page in Pages)
            {
                result += page.InstructionCount;
            }

            return result;
        }
    }
}
