using System;
using SourceCode.Workflow.Authoring;
namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Canvas base for connecting lines. It holds no state of its own, so Dispose(bool) is an empty
    /// hook for subclasses.
    /// </summary>
    public abstract class BaseLineDesigner : System.Windows.Controls.Canvas, IDisposable
    {
        public BaseLineDesigner()
        {
            this.SnapsToDevicePixels = true;
        }

        #region IDsposable
        /// <summary>
        /// Finalizer/Destructor of the BaseLineDesigner class.
        /// </summary>
        ~BaseLineDesigner()
        {
            // Call Dispose with false.  Since we're in the destructor call, the managed resources will be disposed of anywys.
            Dispose(false);
        }
        /// <summary>
        /// Dispose and  free resources.
        /// </summary>
        /// <param name="disposing">True to Dispose of resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Nothing to dispose.
        }

        /// <summary>
        /// Dispose for garbage collection.
        /// </summary>
        public void Dispose()
        {
            // No disposed flag guards this call. Each Dispose() reaches Dispose(true) again, so
            // overrides must tolerate repeats.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
