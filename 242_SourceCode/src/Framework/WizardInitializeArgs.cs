/*
 * Event data for starting a wizard: the parent object, whether execution is delayed, and an insert
 * index. The shorter constructors default to no delay and index 0. Dispose drops the parent
 * reference once, and IsDisposed reports that it has run.
 */
namespace SourceCode.Framework
{
	using System;

    public class WizardInitializeArgs : EventArgs, IDisposable
    {
        private object _parent;
        private bool _delayedExecution;
        private int _insertIndex;

        private bool _isDisposed;

        public WizardInitializeArgs(object parent)
            : this(parent, false, 0)
        {
        }

        public WizardInitializeArgs(object parent, bool delayedExecution)
            : this(parent, delayedExecution, 0)
        {
        }

        /// <summary>
        /// The insert index is stored as given, with no range check against any list.
        /// </summary>
        public WizardInitializeArgs(object parent, bool delayedExecution, int insertIndex)
        {
            _insertIndex = insertIndex;
            _parent = parent;
            _delayedExecution = delayedExecution;
        }

        public object Parent => _parent;

        public bool DelayedExecution => _delayedExecution;

        public int InsertIndex => _insertIndex;

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// The parent is the only reference held, so it is the only field cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _parent = null;
        }

        public bool IsDisposed => _isDisposed;
    }
}
