/*
 * Wraps one directory search result and exposes the identity fields the sync reads from it. Most
 * string values are read from the search result on first access and kept once they are non-blank.
 * The identity type is worked out in stages: from sAMAccountName first, then from objectClass, and
 * last from the full directory entry. The directory entry is fetched through K2SearchResult only
 * when a member needs it, and is then held in _k2DirectoryEntry for the DirectoryEntry* methods
 * and the IdentityType fallback. Dispose disposes that cached entry and clears every reference, so
 * members should not be read afterwards.
 */
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Providers.AD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SourceCode.Sync.Providers.AD
{
    internal class CoreObject : ICoreObject, IDisposable
    {
        #region Dispose
        /// <summary>
        /// Disposes the cached directory entry only when called through Dispose(); references are
        /// cleared either way. K2SearchResult itself is not disposed here, only dropped.
        /// _disposedValue makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _k2DirectoryEntry?.Dispose();
                }

                Logger = null;
                this.K2SearchResult = null;
                _k2DirectoryEntry = null;
                _syncKey = null;

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
        #endregion
        #region Implementation
        public string Name
        {
            get
            {
                // Only non-blank values are cached: if the attribute is missing or whitespace,
                // every read queries the search result again. The other string properties follow
                // the same rule.
                if (string.IsNullOrWhiteSpace(_name))
                {
                    _name = this.K2SearchResult.FirstOrDefault<string>("name");
                }

                return _name;
            }
        }

        public string SamAccountName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_samAccountName))
                {
                    _samAccountName = this.K2SearchResult.FirstOrDefault<string>("sAMAccountName");
                }

                return _samAccountName;
            }
        }

        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_displayName))
                {
                    _displayName = this.K2SearchResult.FirstOrDefault<string>("displayName");
                }

                return _displayName;
            }
        }

        public string Email
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_email))
                {
                    _email = this.K2SearchResult.FirstOrDefault<string>("mail");
                }

                return _email;
            }
        }

        public string Description
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_description))
                {
                    _description = this.K2SearchResult.FirstOrDefault<string>("description");
                }

                return _description;
            }
        }

        public IdentityStatus IdentityStatus
        {
            get
            {
                // Not cached: the status is recomputed from the search result on every read,
                // including each time IdentityType checks it.
                return this.K2SearchResult.GetIdentityStatus();
            }
        }

        public IdentityType IdentityType
        {
            get
            {
                // The field is overwritten on every read, so it is working storage rather than a
                // cache. The cheap checks on the search result run first. The directory entry is
                // bound only when both checks give Unknown, so a deleted object that stays Unknown
                // never triggers a directory lookup.
                _identityType = this.K2SearchResult.GetIdentityFromSamAccount();

                if (_identityType == IdentityType.Unknown)
                {
                    _identityType = this.K2SearchResult.GetIdentityFromObjectClass();

                    if (_identityType == IdentityType.Unknown && IdentityStatus != IdentityStatus.Deleted)
                    {
                        // Must run before the next line, which reads _k2DirectoryEntry directly
                        // and needs it loaded.
                        SetDirectoryEntry();
                        _identityType = QuerySearchResult.GetIdentityFromSamAccount(_k2DirectoryEntry);
                    }
                }

                return _identityType;
            }
        }

        public Sync.SyncKey SyncKey
        {
            get
            {
                // Cached by a null check rather than a blank check, so the first key returned is
                // kept for the life of the object.
                if (_syncKey == null)
                {
                    _syncKey = this.K2SearchResult.CreateSyncKey();
                }

                return _syncKey;
            }
        }

        public string Sid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_sid))
                {
                    _sid = this.K2SearchResult.GetObjectSid();
                }

                return _sid;
            }
        }

        public IK2SearchResult K2SearchResult
        {
            get;
            private set;
        }

        public IProviderLogger Logger
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads from the search result only and never binds the directory entry, unlike
        /// GetDirectoryEntryLDAPProperty.
        /// </summary>
        public IEnumerable<object> GetSearchResultLDAPProperty(string propertyName)
        {
            return this.K2SearchResult.GetPropertyValueCollection<object>(propertyName);
        }

        public bool SearchResultHasKey(string propertyName)
        {
            return this.K2SearchResult.HasPropertyKey(propertyName);
        }

        /// <summary>
        /// Calling this loads and caches the directory entry as a side effect, even if only the key
        /// test is wanted.
        /// </summary>
        public bool DirectoryEntryHasKey(string propertyName)
        {
            SetDirectoryEntry();
            return _k2DirectoryEntry.HasPropertyKey(propertyName);
        }

        public IEnumerable<object> GetDirectoryEntryLDAPProperty(string propertyName)
        {
            SetDirectoryEntry();
            return _k2DirectoryEntry.GetProperty(propertyName).GetPropertyValueCollection<object>();
        }

        /// <summary>
        /// Lazy and one-time: every later call reuses the same entry until Dispose sets the field
        /// back to null.
        /// </summary>
        private void SetDirectoryEntry()
        {
            if (_k2DirectoryEntry == null)
            {
                _k2DirectoryEntry = this.K2SearchResult.GetDirectoryEntry();
            }
        }

        public CoreObject(IK2SearchResult k2SearchResult) : this(k2SearchResult, null)
        {
        }

        /// <summary>
        /// The search result is required; the logger may be null.
        /// </summary>
        public CoreObject(IK2SearchResult k2SearchResult, IProviderLogger logger)
        {
            this.K2SearchResult = k2SearchResult ?? throw new ArgumentNullException(nameof(k2SearchResult));
            this.Logger = logger;
        }
        #endregion
        #region Declarations
        private string _name;
        private string _samAccountName;
        private string _displayName;
        private string _email;
        private string _description;
        private IdentityType _identityType;
        private Sync.SyncKey _syncKey;
        private string _sid;
        private IK2DirectoryEntry _k2DirectoryEntry;
        private bool _disposedValue;
        #endregion
    }
}
