/*
 * Adds property loading and key lookup on top of an IDirectoryEntry. The constructor fetches the
 * requested attributes into the entry's property cache once, before any lookup runs.
 * HasPropertyKey takes a snapshot of the entry's property names on its first call and checks
 * against that set afterwards, while GetProperty reads the live collection. Disposing the object
 * disposes the wrapped entry.
 */
using SourceCode.Sync.Providers.AD.Interfaces;
using System.Linq;
using System.DirectoryServices;
using System;
using System.Collections.Generic;
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Providers.AD
{
    internal class K2DirectoryEntry : IK2DirectoryEntry, IDisposable
    {
        /// <summary>
        /// A null or empty propertiesToLoad skips RefreshCache, so the entry's property cache is
        /// left as it was when passed in.
        /// </summary>
        public K2DirectoryEntry(IDirectoryEntry directoryEntry, string[] propertiesToLoad)
        {
            _directoryEntry = directoryEntry ?? throw new ArgumentNullException(nameof(directoryEntry));

            if (propertiesToLoad != null && propertiesToLoad.Any())
            {
                _directoryEntry.RefreshCache(propertiesToLoad);
            }
        }

        public PropertyValueCollection GetProperty(string property)
        {
            // Reads the entry's live property collection, not the name snapshot HasPropertyKey
            // keeps.
            return _directoryEntry.Properties[property];
        }

        public bool HasPropertyKey(string propertyName)
        {
            if (_propertyNamesHashSet == null)
            {
                // The set is built once; properties loaded into the entry after the first call are
                // not seen by later HasPropertyKey calls.
                _propertyNamesHashSet = new HashSet<string>(_directoryEntry.Properties.PropertyNames.Cast<string>());
            }

            return QuerySearchResult.HasPropertyKey(_propertyNamesHashSet, propertyName);
        }

        #region IDispose

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _directoryEntry?.Dispose();
                    // The set is cleared before the reference is dropped; outside the disposing
                    // path it is only set to null.
                    _propertyNamesHashSet?.Clear();
                }

                _directoryEntry = null;
                _propertyNamesHashSet = null;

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
        private IDirectoryEntry _directoryEntry;
        private HashSet<string> _propertyNamesHashSet;
        private bool _disposedValue;
        #endregion
    }
}
