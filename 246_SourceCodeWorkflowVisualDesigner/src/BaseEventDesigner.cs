using System;
namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Canvas base for event shapes. It holds no state of its own, so Dispose(bool) is an empty
    /// hook for subclasses.
    /// </summary>
    public abstract class BaseEventDesigner : System.Windows.Controls.Canvas, IDisposable
    {
        public BaseEventDesigner()
        {
            this.SnapsToDevicePixels = true;
        }

        #region IDsposable
        /// <summary>
        /// Dispose and  free resources.
        /// </summary>
        /// <param name="disposing">True to Dispose of resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Nothing to dispose.
        }

        /// <summary>
        /// Finalizer/Destructor of the BaseEventDesigner class.
        /// </summary>
        ~BaseEventDesigner()
        {
            // Call Dispose with false.  Since we're in the destructor call, the managed resources will be disposed of anywys.
            Dispose(false);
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
