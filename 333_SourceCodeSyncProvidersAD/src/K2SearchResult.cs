/*
 * Pairs one DirectoryServices SearchResult with the IK2ActiveDirectorySearch that produced it. The
 * search root supplies two things: the domain SID used to tell local principals from foreign ones,
 * and the list of properties to load when the full entry is needed. GetDirectoryEntry binds the
 * directory object once, wraps it in DirectoryEntryWrapper and K2DirectoryEntry, and returns that
 * same instance on later calls. Dispose disposes the cached entry and drops the SearchResult and
 * the root reference.
 */
using System;
using System.DirectoryServices;
using SourceCode.Sync.Providers.AD.Interfaces;

namespace SourceCode.Sync.Providers.AD
{
    internal class K2SearchResult : IK2SearchResult, IDisposable
    {
        private IK2ActiveDirectorySearch Root
        {
            get;
            set;
        }

        /// <summary>
        /// Both arguments are required; DomainIdentifier and GetDirectoryEntry depend on Root being
        /// set.
        /// </summary>
        internal K2SearchResult(SearchResult searchResult, IK2ActiveDirectorySearch root)
        {
            _searchResult = searchResult ?? throw new ArgumentNullException(nameof(searchResult));
            this.Root = root ?? throw new ArgumentNullException(nameof(root));
        }

        public ResultPropertyCollection Properties
        {
            get
            {
                return _searchResult.Properties;
            }
        }

        public string DomainIdentifier
        {
            get
            {
                return this.Root.RootDirectoryEntrySid;
            }
        }

        public IK2DirectoryEntry GetDirectoryEntry()
        {
            if (_k2DirectoryEntry == null)
            {
                // The cast uses DirectoryEntryWrapper's implicit conversion. K2DirectoryEntry then
                // refreshes the entry's cache with the root's property list before the object is
                // stored.
                _k2DirectoryEntry = new K2DirectoryEntry((DirectoryEntryWrapper)_searchResult.GetDirectoryEntry(), this.Root.GetPropertiesToLoad());
            }

            return _k2DirectoryEntry;
        }

        #region IDispose

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // The entry is disposed here, so any holder of the instance GetDirectoryEntry
                    // returned must stop using it after this result is disposed.
                    _k2DirectoryEntry?.Dispose();
                }

                this.Root = null;
                _k2DirectoryEntry = null;
                _searchResult = null;

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
        #endregion
        #region Declarations
        private IK2DirectoryEntry _k2DirectoryEntry;
        private bool _disposedValue;
        private SearchResult _searchResult;
        #endregion
    }
}
