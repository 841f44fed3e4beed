/*
 * Name and value string pair that is empty after construction and null after Dispose.
 * SmartObjectItem creates one the first time ServiceElement is read and disposes it when the smart
 * object is disposed explicitly.
 */
using System;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class ServiceElementItem : IDisposable 
    {
        #region Private Field Members
        private string _name;
        private string _value;
        private bool _isDisposed;
        #endregion

        #region Construction
        public ServiceElementItem()
        {
            Name = String.Empty;
            Value = String.Empty;
        }
        #endregion

        #region Properties
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion

        #region Desctructor & Dispose

        ~ServiceElementItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        /// <summary>
        /// A second call returns early; the flag is set only after the fields are cleared and
        /// finalization is suppressed.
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
        /// The disposing argument is not read, so the finalizer path clears the same two fields.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _name = null;
            _value = null;
        }
        
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
