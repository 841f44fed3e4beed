using SourceCode.Sync.Enums;
using SourceCode.Sync.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncController : ISyncController
    {
        private readonly object _lock = new object();

        /// <summary />
        public string ProviderName { get; }

        /// <summary />
        public ProviderType ProviderType { get; }

        /// <summary />
        public List<ISyncInstruction> Instructions { get; } = new List<ISyncInstruction>();

        /// <summary />
        public List<ISyncData> SyncData { get; } = new List<ISyncData>();

        /// <summary />
        public IReadOnlyDictionary<string, IEnumerable<string>> ProviderObjects { get; }

        /// <summary />
        public string ProviderInstanceName { get; }

        /// <summary />
        public IProviderRepository ProviderRepository { get; }

        /// <summary />
        public string SyncState { get; private set; }

        /// <summary />
        public int PageSize { get; }

        /// <summary />
        public int BatchSize { get; }

        /// <summary>
        /// A flush fires when adding an instruction brings the count to PageSize or beyond.
        /// </summary>
        internal bool ShouldFlush => ResultCount >= PageSize;

        internal int ResultCount
        {
            get
            {
                lock (_lock)
                {
                    // Read under the lock, because writers may add or clear the list on other
                    // threads.
                    return Instructions?.Count ?? 0;
                }
            }
        }

        internal bool HasValue => ResultCount > 0;

        /// <summary>
        /// A single page object is reused on every sync state flush, so its contents are replaced
        /// each time it is handed to the repository.
        /// </summary>
        internal SyncRepositoryPage FlushPage;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncController"/> class./>.
        /// </summary>
        /// <param name="providerName">The provider name.</param>
        /// <param name="providerType">.</param>
        /// <param name="providerInstanceName">.</param>
        /// <param name="providerObjects">.</param>
        /// <param name="repository">A provier repository for the controller to use.</param>
        public SyncController(
            string providerName,
            ProviderType providerType,
            string providerInstanceName,
            IReadOnlyDictionary<string, IEnumerable<string>> providerObjects,
            IProviderRepository repository)
            : this(providerName, providerType, providerInstanceName, providerObjects, repository, 500)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncController"/> class./>.
        /// </summary>
        /// <param name="providerName">The provider name.</param>
        /// <param name="providerType">.</param>
        /// <param name="providerInstanceName">.</param>
        /// <param name="providerObjects">.</param>
        /// <param name="repository">A provier repository for the controller to use.</param>
        /// <param name="pageSize">.</param>
        public SyncController(
            string providerName,
            ProviderType providerType,
            string providerInstanceName,
            IReadOnlyDictionary<string, IEnumerable<string>> providerObjects,
            IProviderRepository repository,
            int pageSize)
            : this(providerName, providerType, providerInstanceName, providerObjects, repository, pageSize, 1000)
        {
        }

        /// <summary />
        public SyncController(string providerName, ProviderType providerType, string providerInstanceName, IReadOnlyDictionary<string, IEnumerable<string>> providerObjects, IProviderRepository repository, int pageSize, int batchSize)
        {
            // Only the provider name must be non-blank; the instance name only has to be non-null,
            // and providerObjects may be null.
            if (string.IsNullOrWhiteSpace(providerName))
            {
                throw new ArgumentException(nameof(providerName));
            }
            if (pageSize <= 0)
            {
                throw new ArgumentException(nameof(pageSize));
            }
            if (batchSize <= 0)
            {
                throw new ArgumentException(nameof(batchSize));
            }

            ProviderName = providerName;
            ProviderType = providerType;
            // The page below is built from these checked values, so these assignments must come
            // first.
            ProviderInstanceName = providerInstanceName ?? throw new ArgumentException(nameof(providerInstanceName));
            ProviderObjects = providerObjects;
            ProviderRepository = repository ?? throw new ArgumentException(nameof(repository));
            PageSize = pageSize;
            BatchSize = batchSize;
            FlushPage = new SyncRepositoryPage(ProviderName, ProviderInstanceName, ProviderType);
        }

        /// <summary />
        public async Task FlushAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (HasValue)
            {
                // Copy and clear happen under one lock so no instruction added in between is lost
                // or sent twice.
                var page = new SyncRepositoryPage(ProviderName, ProviderInstanceName, ProviderType);
                lock (_lock)
                {
                    page.SetState(Instructions, SyncState);
                    Instructions.Clear();
                }

                // Runs outside the lock; each flush hands its own page to the repository.
                await ProviderRepository.ProcessAsync(page, token);
            }
        }

        /// <summary />
        public async Task WriteAsync(ISyncInstruction instruction, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            lock (_lock)
            {
                Instructions.Add(instruction);
            }

            if (ShouldFlush)
            {
                await FlushAsync(token);
            }
        }

        /// <summary />
        public async Task FlushSyncStateAsync(CancellationToken token)
        {
            lock (_lock)
            {
                // A null list clears the page's instructions, so only the sync position is sent.
                FlushPage.SetState(null, SyncState);
            }
            await ProviderRepository.ProcessSyncStateAsync(FlushPage, token);
        }

        /// <summary />
        public void SetState(string state)
        {
            // Only stored here; it reaches the repository at the next FlushAsync or
            // FlushSyncStateAsync.
            SyncState = state;
        }

        /// <summary />
        public void AddSyncData(ISyncData syncData)
        {
            lock (_lock)
            {
                SyncData.Add(syncData);
            }
        }
    }
}
