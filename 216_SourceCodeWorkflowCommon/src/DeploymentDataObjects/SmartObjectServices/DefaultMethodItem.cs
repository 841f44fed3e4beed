/*
 * Holds three method names for a smart object (read, list and report), each starting as
 * String.Empty. SmartObjectItem creates one the first time DefaultMethods is read and disposes it
 * along with itself. Disposing nulls the three names and sets IsDisposed.
 */
using System;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class DefaultMethodItem : IDisposable
    {
        #region Private Field Members
        private string _readmethod;
        private string _listmethod;
        private string _reportmethod;
        private bool _isDisposed;
        #endregion

        #region Construction
        public DefaultMethodItem()
        {
            ReadMethod = String.Empty;
            ListMethod = String.Empty;
            ReportMethod = String.Empty;
        }
        #endregion

        #region Properties
        public string ReadMethod
        {
            get { return _readmethod; }
            set { _readmethod = value; }
        }

        public string ListMethod
        {
            get { return _listmethod;}
            set { _listmethod = value;}
        }

        public string ReportMethod
        {
            get { return _reportmethod;}
            set { _reportmethod = value;}
        }
        #endregion
        #region Destructor & Dispose
        /// <summary>
        /// Reached only when Dispose was never called; it clears the same names as the explicit
        /// path.
        /// </summary>
        ~DefaultMethodItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// Does not branch on disposing, since only strings are held.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _readmethod = null;
            _listmethod = null;
            _reportmethod = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
