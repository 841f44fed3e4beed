/*
 * Adapts a System.DirectoryServices DirectoryEntry to the IDirectoryEntry interface that
 * K2DirectoryEntry uses. Members pass straight through to Entry with null-conditional access.
 * After Dispose, Properties therefore returns null and RefreshCache does nothing. The wrapper
 * disposes the entry it holds, so the caller that creates it gives up responsibility for that
 * entry.
 */
using System;
using System.DirectoryServices;
using SourceCode.Sync.Providers.AD.Interfaces;

namespace SourceCode.Sync.Providers.AD
{
    internal class DirectoryEntryWrapper : IDirectoryEntry, IDisposable
    {
        internal DirectoryEntry Entry;

        public DirectoryEntryWrapper(DirectoryEntry entry)
        {
            Entry = entry;
        }

        /// <summary>
        /// Lets a DirectoryEntry be cast to the wrapper, as K2SearchResult does; every conversion
        /// builds a new wrapper around the same entry.
        /// </summary>
        public static implicit operator DirectoryEntryWrapper(DirectoryEntry entry) => new DirectoryEntryWrapper(entry);

        #region IDirectoryEntry
        public PropertyCollection Properties
        {
            get
            {
                return Entry?.Properties;
            }
        }

        public void RefreshCache(string[] propertyNames)
        {
            Entry?.RefreshCache(propertyNames);
        }
        #endregion
        #region IDisposable Support
        #region Declarations
        private bool _disposedValue;
        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    Entry?.Dispose();
                }

                Entry = null;

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
