namespace SourceCode.Threading
{
    using System;
    using System.Threading;

    /// <summary>
    /// Base object used to access an object that is managed by a lock manager
    /// </summary>
    public class LockSession<TKey, TValue>
        : IDisposable
        where TValue : class
    {
        #region Internal Fields

        internal volatile LockItem<TKey, TValue> _item;

        #endregion Internal Fields

        #region Private Fields

        private bool _disposed;
        private bool _disposing;
        private bool _waitedOnOtherLocks;
        private string _allocationStack;

        #endregion Private Fields

        #region Protected Constructors

        /// <summary>
        /// Constructor, specifies the lock item object to use
        /// </summary>
        protected internal LockSession(LockItem<TKey, TValue> item)
        {
            // The reference added here is released once, in Dispose, through DropRef.
            if (item == null)
                throw new ArgumentNullException("item");

            // Ensure the item doesn't get disposed of prematurely, specify a reference on it
            item.AddRef();

            _allocationStack = new System.Diagnostics.StackTrace().ToString();
            _item = item;
        }

        #endregion Protected Constructors

        #region Destructors

        ~LockSession()
        {
            // Make sure the session is disposed of when garbage collected
            Dispose(false);
        }

        #endregion Destructors

        #region IDisposable Members

        public void Dispose()
        {
            // Only _disposing is checked here; the inner Dispose also checks _disposed.
            if (_disposing)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #region Protected Properties

        protected LockItem<TKey, TValue> Item
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("LockSession.Item");

                return _item;
            }
        }

        /// <summary>
        /// Returns the item associated with this session.
        /// </summary>
        public TValue LockedItem
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("LockSession.LockedItem");

                return _item.Item;
            }
        }

        /// <summary>
        /// Returns true if this session has locked the item.
        /// </summary>
        /// <returns>True if this session has locked the item, false otherwise.</returns>
        public bool IsLocked
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("LockSession.IsLocked.get");

                return this._item.HasLock(this);
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed || _disposing)
                return;

            // Order matters: the lock is released while _item is still set, and the reference is
            // dropped last. The manager can then remove the item only after it has been unlocked.
            _disposing = true;
            if (disposing)
            {
                // Release the item if it isn't already
                if (_item != null && !_item.IsDisposed && IsLocked)
                    _item.Unlock(false, this);

                // Ensure the lock gets a dropped reference
                var item = Interlocked.Exchange(ref _item, null);
                // A disposed item would throw from DropRef, so it is skipped.
                if (item != null && disposing && !item.IsDisposed)
                    item.DropRef();
            }

            // Null out references
            _item = null;

            _disposed = true;
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Releases control of an item to allow it to be used by other code.
        /// </summary>
        public int Unlock()
        {
            return Unlock(false);
        }

        /// <summary>
        /// Releases control of an item to allow it to be used by other code
        /// </summary>
        /// <param name="recreateItem">Specifies where to recreate the item immediately.  If set to false, the item will be recreated on next access.</param>
        public virtual int Unlock(bool recreateItem)
        {
            if (_disposed || _disposing)
                throw new ObjectDisposedException("LockSession.Unlock()");

            // the item can only be unlocked if you have the lock - this should keep balance..
            if (!IsLocked && !_item.IsDisposed)
                return _item.LockCount;

            // Unlocking a session that does not own the item returns the current lock count
            // instead of throwing. Once the item is disposed, Unlock returns 0.
            if (IsLocked && !_item.IsDisposed)
                return _item.Unlock(recreateItem, this);

            return 0;
        }

        /// <summary>
        /// Causes a lock to be acquired - blocks until the lock has been examined (i.e not necessarily blocking until the lock has been acquired in the case of TryLock)
        /// </summary>
        /// <returns>True if a lock was successfully acquired.</returns>
        public virtual bool Lock()
        {
            if (_disposed || _disposing)
                throw new ObjectDisposedException("LockSession.Lock()");

            // The item can only be locked by the owning session 1 time -
            // it's not acceptable to call this multiple times (readonly
            // operation should use an iterator)
            // NOTE:  Use IsLocked to check before calling Lock _if_ you
            //        are writing code in a thread that isn't managed, or
            //        in the context of an agent.
            if (!_item.IsDisposed && !this.IsLocked)
            {
                // Tries the no-wait path first and falls back to the polling Lock only when
                // another session holds the item.
                if (_item.TryLock(this))
                    _waitedOnOtherLocks = false;
                else if (_item.Lock(this))
                    _waitedOnOtherLocks = true;
            }

            // False when the item is disposed. A repeated call on a session that already owns the
            // item returns true without counting again.
            return this.IsLocked;
        }

        /// <summary>
        /// Attempts to get a lock - blocks until the lock has been examined (i.e not necessarily blocking until the lock has been acquired in the case of TryLock)
        /// </summary>
        /// <returns>True if a lock was successfully acquired.</returns>
        public virtual bool TryLock()
        {
            if (_disposed || _disposing)
                throw new ObjectDisposedException("LockSession.TryLock()");

            // The item can only be locked by the owning session 1 time -
            // it's not acceptable to call this multiple times (readonly
            // operation should use an iterator)
            // NOTE:  Use IsLocked to check before calling Lock _if_ you
            //        are writing code in a thread that isn't managed, or
            //        in the context of an agent.
            if (!_item.IsDisposed && !this.IsLocked)
                return _item.TryLock(this);

            return this.IsLocked;
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Returns true if Lock() was called and had to wait on other locks
        /// </summary>
        public bool WaitedOnOtherLocks
        {
            get { return _waitedOnOtherLocks;  }
            // Set by LockItem.Lock.
            internal set { _waitedOnOtherLocks = value; }
        }

        #endregion Public Properties
    }
}
