using System;
namespace SourceCode.Workflow.VisualDesigners
{
    using SourceCode.Workflow.Authoring;
    using System.Windows.Controls;

    /// <summary>
    /// Canvas that draws one Activity for a BaseDesigner. Both references are held until disposal;
    /// after that the Activity and ParentDesigner properties return null.
    /// </summary>
    public abstract class BaseActivityDesigner : System.Windows.Controls.Canvas, IDisposable
    {
        protected Activity _activity;
        protected BaseDesigner _parentDesigner;
        private bool _isDisposed;

        public BaseActivityDesigner(BaseDesigner parentDesigner, Activity activity)
        {
            this._parentDesigner = parentDesigner;
            this._activity = activity;
            this.SnapsToDevicePixels = true;
        }

        #region Internal Properties
        internal BaseDesigner ParentDesigner
        {
            get
            {
                return _parentDesigner;
            }
        }

        internal Activity Activity
        {
            get
            {
                return _activity;
            }
        }
        #endregion

        #region IDsposable
        /// <summary>
        /// Runs on the finalizer thread and clears only the Activity reference; ParentDesigner is
        /// left set on this path.
        /// </summary>
        ~BaseActivityDesigner()
        {
            // In case someone forgets to call Dispose, use the finalizer
            // to Dispose unmanaged resources.

            this.Dispose(false);

            this._isDisposed = true;
        }

        public void Dispose()
        {
            // Repeated calls return here, so Dispose(bool) runs at most once through this method.
            if (this._isDisposed)
                return;

            // Call the protected Dispose(bool) method and indicate that
            // this is being called by the user and that all resources should
            // be freed.
            this.Dispose(true);

            // Take this object off the finalization queue so that finalization
            // doesn't take place when the object goes out of scope.
            GC.SuppressFinalize(this);

            // Set only after Dispose(true) returns. If an override throws, the object stays
            // undisposed and still registered for finalization.
            this._isDisposed = true;
        }
        #endregion
        #region IDisposable members

        /// <summary>
        /// Dispose disposable types and do cleanup.
        /// </summary>
        /// <param name="disposing">True to dispose, false to cleanup only.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._parentDesigner = null;
            }

            // Cleared on both the explicit and the finalizer path.
            this._activity = null;
        }

        #endregion
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }
    }
}
