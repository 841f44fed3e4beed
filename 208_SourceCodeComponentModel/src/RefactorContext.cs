/*
 * Carries a query context together with a dictionary of namespace changes keyed by uint, for use
 * during a refactor. Dispose drops both references, so NamespaceChanges returns null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;

using SourceCode.ComponentModel.Services;

namespace SourceCode.ComponentModel
{
    public class RefactorContext : IDisposable
    {
        #region Private Members

        private IQueryContext _context;
        private Dictionary<uint, FormalNamespace> _refactorNamespaceChanges;
        #endregion

        public RefactorContext(IQueryContext context)
        {
            _context = context;
            _refactorNamespaceChanges = new Dictionary<uint, FormalNamespace>();
        }

        #region IDisposable Members

        public void Dispose()
        {
            _context = null;
            _refactorNamespaceChanges = null;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Returns the live dictionary, so callers edit it in place.
        /// </summary>
        public Dictionary<uint, FormalNamespace> NamespaceChanges
        {
            get { return _refactorNamespaceChanges; }
        }
        #endregion
    }
}
