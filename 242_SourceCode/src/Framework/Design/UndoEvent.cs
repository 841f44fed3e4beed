using System;

namespace SourceCode.Framework.Design
{
    /// <summary>
    /// Defines an abstract base class for atomic undoable events
    /// </summary>
    public abstract class UndoEvent : IDisposable
    {
        /// <summary>
        /// Keeps Dispose idempotent for derived events.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Called by the framework to undo the state change associated with this event.
        /// </summary>
        public abstract void Undo();

        /// <summary>
        /// Checks if a given instance of <c>UndoEvent</c> is identified as containing the same value as the current instance.
        /// </summary>
        /// <param name="e">UndoEvent</param>
        /// <returns>true, if both objects are identified as being the same value, or false otherwise.</returns>
        protected abstract bool CompareTo(UndoEvent e);

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Computes the size in bytes of the current instance
        /// </summary>
        public abstract int GetByteSize();
        
        /// <summary>
        /// Reports whether the event holds no captured state.
        /// </summary>
        public abstract bool IsEmpty { get; }
        
        /// <summary>
        /// Ends capture for the event, so later changes are not recorded into it.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Later calls do nothing, so derived Dispose(bool) runs at most once.
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Gets whether a given instance has been disposed of, or not.
        /// </summary>
        public bool IsDisposed { get { return _isDisposed; } }
    }
}
