/*
 * Runs subtree searches under one directory root entry, filter and property list, all set by
 * Initialize, which must come first. FindAll() attaches the stored DirectorySynchronization, so
 * each run returns the changes since its cookie. FindAll(filter) runs a paged one-off search
 * instead. Both paths go through Find, which yields each hit lazily as a K2SearchResult that holds
 * a reference back to this search. The cookie can be read or replaced between runs. Dispose
 * releases the root entry, and any later search throws.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using SourceCode.Sync.Providers.AD.Interfaces;
using SourceCode.Sync.Providers.AD.Properties;

namespace SourceCode.Sync.Providers.AD
{
    /// <summary>
    /// Searches the directory under the configured path with System.DirectoryServices. Member and
    /// manager values come back as extended DNs, and a search over the whole filter runs as a
    /// directory synchronization, whose cookie carries the state to the next run.
    /// </summary>
    internal class K2ActiveDirectorySearch : IK2ActiveDirectorySearch
    {
        private DirectoryEntry _root;
        private string _filter;
        private List<string> _propertiesToLoad;
        private DirectorySynchronization _directorySynchronization;
        private string _rootDirectoryEntrySid;

        public void Initialize(string path, string username, string password, string filter, byte[] cookie, List<string> propertiesToLoad)
        {
            // With no username, the entry binds with the credentials of the running process.
            // Otherwise the given username and password are used.
            _root = string.IsNullOrEmpty(username) ? new DirectoryEntry(path) : new DirectoryEntry(path, username, password);
            _filter = filter;
            // A null list becomes an empty one, so GetPropertiesToLoad and the searcher never see
            // null. DirectorySearcher treats an empty list as a request for all properties.
            _propertiesToLoad = propertiesToLoad ?? new List<string>();
            // A null cookie starts a full synchronization that returns every matching object. A
            // saved cookie resumes from the state it recorded.
            _directorySynchronization = cookie == null ? new DirectorySynchronization() : new DirectorySynchronization(cookie);
        }

        public IEnumerable<IK2SearchResult> FindAll()
        {
            return Find(_filter, _directorySynchronization);
        }

        public IEnumerable<IK2SearchResult> FindAll(string filter)
        {
            return Find(filter, null);
        }

        /// <summary>
        /// This is an iterator, so nothing runs, not even the Initialize check, until the caller
        /// starts enumerating. The searcher and the result collection stay open until enumeration
        /// finishes or the enumerator is disposed.
        /// </summary>
        private IEnumerable<IK2SearchResult> Find(string filter, DirectorySynchronization directorySynchronization)
        {
            if (_root == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperationCallInit);
            }

            using (var searcher = new DirectorySearcher(_root, filter, _propertiesToLoad.ToArray(), SearchScope.Subtree))
            {
                searcher.ExtendedDN = ExtendedDN.Standard;
                if (directorySynchronization != null)
                {
                    searcher.DirectorySynchronization = directorySynchronization;
                }
                else
                {
                    // Only plain searches get a page size. At 1000 entries a page, results beyond
                    // the server's size limit still arrive in pages. Synchronization searches keep
                    // their own paging through the cookie.
                    searcher.PageSize = 1000;
                }

                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        // Passing this lets each result reach back to the search, for example for
                        // the root SID or the loaded property names.
                        yield return new K2SearchResult(result, this);
                    }
                }
            }
        }

        public byte[] GetDirectorySynchronizationCookie()
        {
            // The cookie reflects a run only after that run's results have been enumerated. It is
            // null before Initialize.
            return _directorySynchronization?.GetDirectorySynchronizationCookie();
        }

        public void ResetDirectorySynchronizationCookie(byte[] cookie)
        {
            _directorySynchronization?.ResetDirectorySynchronizationCookie(cookie);
        }

        public string RootDirectoryEntrySid
        {
            get
            {
                // The SID is read once and cached. If the root has no binary objectSid, null is
                // returned and the read is tried again on the next get.
                if (_rootDirectoryEntrySid == null && _root?.Properties["objectSid"].Value is byte[] sid)
                {
                    // The binary SID at offset 0 becomes its string form.
                    _rootDirectoryEntrySid = new SecurityIdentifier(sid, 0).Value;
                }

                return _rootDirectoryEntrySid;
            }
        }

        public string[] GetPropertiesToLoad()
        {
            return _propertiesToLoad?.ToArray();
        }

        public void Dispose()
        {
            _root?.Dispose();
            // Clearing the field makes every later search fail the Initialize check instead of
            // using a disposed entry.
            _root = null;
        }
    }
}
