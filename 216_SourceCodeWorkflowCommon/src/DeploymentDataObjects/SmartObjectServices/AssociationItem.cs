/*
 * Describes one association of a smart object with a Guid, five strings (alias name, alias display
 * name, type, property and referenced property) and a Deleted flag. The constructor gives the Guid
 * its default value and every string String.Empty. Dispose, direct or from the finalizer, nulls
 * the five strings but leaves the Guid and Deleted unchanged, and IsDisposed reports whether
 * Dispose has run.
 */
using System;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class AssociationItem : IDisposable 
    {
        #region Private Field Members
        private Guid _soguid;
        private string _soaliasname;
        private string _soaliasdisplayname;
        private string _sotype;
        private string _soproperty;
        private string _sopropertyreferenced;
        private bool _deleted;
        private bool _isDisposed;
        #endregion

        #region Construction
        public AssociationItem()
        {
            // new Guid() produces the same value as Guid.Empty.
            soGuid = new Guid();
            soAliasName = String.Empty;
            soAliasDisplayName = String.Empty;
            soType = String.Empty;
            soProperty = String.Empty;
            soPropertyReferenced = String.Empty;
        }
        #endregion

        #region Properties
        public Guid soGuid
        {
            get { return _soguid; }
            set { _soguid = value; }
        }

        public string soAliasName
        {
            get { return _soaliasname; }
            set { _soaliasname = value; }
        }

        public string soAliasDisplayName
        {
            get { return _soaliasdisplayname; }
            set { _soaliasdisplayname = value; }
        }

        public string soType
        {
            get { return _sotype; }
            set { _sotype = value; }
        }

        public string soProperty
        {
            get { return _soproperty; }
            set { _soproperty = value; }
        }

        public string soPropertyReferenced
        {
            get { return _sopropertyreferenced; }
            set { _sopropertyreferenced = value; }
        }
        #endregion

        /// <summary>
        /// The constructor never assigns this flag, so it starts false, and Dispose leaves it as it
        /// is.
        /// </summary>
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }

        #region Desctructor & Dispose
        ~AssociationItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        /// <summary>
        /// Returns at once if already disposed; otherwise it clears the strings, stops the
        /// finalizer from running, and only then sets the flag.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// Clears the strings whether or not disposing is true, because this item owns no child
        /// objects that need releasing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _soaliasname = null;
            _soaliasdisplayname = null;
            _sotype = null;
            _soproperty = null;
            _sopropertyreferenced = null;
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
