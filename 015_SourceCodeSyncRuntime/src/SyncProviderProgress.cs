/*
 * Tracks one run in the run history through the entry held in _entry. SyncStart must come first:
 * until it runs, and after Dispose, every update finds no entry and does nothing. Each write
 * replaces _entry with what the store returns, so SyncComplete and SyncFailed reuse the last
 * counts written.
 */
using System;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// Records one run of a provider instance in the store's run history: an entry that is
    /// synchronizing from the start, takes the counts the provider reports as it goes, and ends
    /// completed, or failed with the error's message.
    /// </summary>
    internal sealed class SyncProviderProgress : ISyncProviderProgress, IDisposable
    {
        private readonly ISyncRepository _syncRepository;
        /// <summary>
        /// Null before SyncStart and after Dispose. Calling SyncStart again starts a fresh entry,
        /// and later writes go only to that one.
        /// </summary>
        private IRunHistoryEntry _entry;

        public SyncProviderProgress(ISyncRepository syncRepository)
        {
            _syncRepository = syncRepository ?? throw new ArgumentNullException(nameof(syncRepository));
        }

        public void SyncStart(IProviderInstance providerInstance)
        {
            _entry = _syncRepository.AddRunHistoryEntry(providerInstance.Id, RunStatus.Synchronizing, DateTimeOffset.Now, null, 0, 0, 0);
        }

        public void UpdateProgress(int identityCount, int propertyCount, int linkCount)
        {
            UpdateProgress(identityCount, propertyCount, linkCount, _entry?.AdditionalInfo);
        }

        public void UpdateProgress(int identityCount, int propertyCount, int linkCount, string additionalInfo)
        {
            // The argument order differs from Update's. For example, UpdateProgress(10, 4, 2)
            // stores 10 identities, 4 properties and 2 links.
            Update(RunStatus.Synchronizing, null, identityCount, linkCount, propertyCount, additionalInfo);
        }

        public void SyncComplete()
        {
            Update(RunStatus.Completed, DateTimeOffset.Now, _entry?.IdentityCount ?? 0, _entry?.LinkCount ?? 0, _entry?.PropertyCount ?? 0, _entry?.AdditionalInfo);
        }

        public void SyncFailed(Exception exception)
        {
            // The error message replaces any earlier AdditionalInfo, and a null exception stores
            // null.
            Update(RunStatus.Failed, DateTimeOffset.Now, _entry?.IdentityCount ?? 0, _entry?.LinkCount ?? 0, _entry?.PropertyCount ?? 0, exception?.Message);
        }

        private void Update(RunStatus runStatus, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount, string additionalInfo)
        {
            if (_entry != null)
            {
                // Keeps the entry's Id, provider instance and start time. Only the status, end
                // time, counts and info change.
                _entry = _syncRepository.UpdateRunHistoryEntry(_entry.Id, _entry.ProviderInstanceId, runStatus, _entry.SyncStart, syncEnd, identityCount, linkCount, propertyCount, additionalInfo);
            }
        }

        public void Dispose()
        {
            _entry = null;
        }
    }
}
