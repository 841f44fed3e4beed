namespace SourceCode.Threading
{
    using System;
    using System.Threading;

    /// <summary>
    /// Represents a lock on an item in a lock manager
    /// </summary>
    public class LockItem<TKey, TValue>
        : IDisposable
        where TValue : class
    {
        #region Private Fields

        /// <summary>
        /// Set to null by Dispose; Unlock, Unload and DropRef skip the manager call once it is
        /// gone.
        /// </summary>
        private LockManagerBase<TKey, TValue> _manager;
        private volatile TValue _lockedItem;
        private readonly TKey _id;
        private volatile int _refCount;
        private volatile int _lockCount;
        private volatile int _waitingLockCount;
        private bool _disposed;
        private bool _disposing;

        #endregion Private Fields

        #region Internal Fields

        /// <summary>
        /// Null means unlocked. It is only swapped in with CompareExchange against null, so at most
        /// one session owns the item at a time.
        /// </summary>
        internal volatile LockSession<TKey, TValue> _ownerSession;

        #endregion Internal Fields

        #region Protected Constructors

        /// <summary>
        /// lockedItem may be null. It can be filled later by SetItem when the manager runs its
        /// create delegate. All counters start at zero.
        /// </summary>
        protected internal LockItem(LockManagerBase<TKey, TValue> manager, TValue lockedItem, TKey id)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            _manager = manager;
            _lockedItem = lockedItem;
            _refCount = 0;
            _lockCount = 0;
            _waitingLockCount = 0;
            _id = id;
            _disposed = false;
            _disposing = false;
        }

        #endregion Protected Constructors

        #region Internal Methods

        /// <summary>
        /// Sets the locked item (only if it wasn't set already)
        /// </summary>
        internal void SetItem(TValue item)
        {
            // Stores the item only if the slot is still empty, so of two racing creators only the
            // first value is kept and the second call throws.
            TValue old = Interlocked.CompareExchange<TValue>(ref _lockedItem, item, null);

            if (old != null)
                throw new ArgumentNullException("item");
        }

        /// <summary>
        /// Disposes a locked item, unless there are still references to it
        /// </summary>
        internal void DisposeItem()
        {
            // If there are references to this item, don't dispose of it
            if (_refCount > 0)
                return;

            // Taking the value out atomically means two racing callers cannot both dispose it; the
            // second sees null.
            var disposableObject = Interlocked.Exchange(ref _lockedItem, null) as IDisposable;

            if (disposableObject != null)
                disposableObject.Dispose();
        }

        #endregion Internal Methods

        #region Public Methods

        /// <summary>
        /// Attempts to create a session for the lock without waiting
        /// </summary>
        public bool TryLock(LockSession<TKey, TValue> session)
        {
            // Returns without touching any counter, so nothing has to be undone.
            if (_disposing || _disposed)
                return false;

            // Can only take the lock if it's available
            if (Interlocked.CompareExchange(ref _ownerSession, session, null) == null)
            {
                try
                {
                    // The lock count is raised only after ownership is won; Unlock lowers it
                    // again.
                    Interlocked.Increment(ref _lockCount);

                    // If the hook refuses or throws, ownership goes back to null. An exception is
                    // swallowed here, so the caller simply gets false.
                    if (!OnLockAcquired(session))
                        Unlock(false, session);
                }
                catch
                {
                    Unlock(false, session);
                }
            }

            // True only if this session still owns the item after the hook ran.
            return session.IsLocked;
        }

        /// <summary>
        /// Used to perform logic when a lock has been successfully acquired on the specified session
        /// </summary>
        protected virtual bool OnLockAcquired(LockSession<TKey, TValue> session)
        {
            // Override point for subclasses; returning false releases the lock that was just
            // taken.
            return true;
        }

        /// <summary>
        /// Waits for and creates a session for the lock if it isn't already locked
        /// </summary>
        public bool Lock(LockSession<TKey, TValue> session)
        {
            if (_disposing || _disposed)
                return false;

            bool waitedOnOtherLocks = false;
            // Raised before waiting so the manager's ReleaseLock sees a nonzero waiting count and
            // does not remove this item while a caller polls.
            Interlocked.Increment(ref _waitingLockCount);
            // Leaves when this session wins the slot, already owns it, or disposal starts;
            // otherwise it polls every 100 ms.
            while (Interlocked.CompareExchange(ref _ownerSession, session, null) != null && !ReferenceEquals(_ownerSession, session) && !_disposing)
            {
                waitedOnOtherLocks = true;

                Thread.Sleep(100);
            }

            Interlocked.Increment(ref _lockCount);

            if (_disposing || _disposed)
            {
                Interlocked.Decrement(ref _waitingLockCount);
                Interlocked.Decrement(ref _lockCount);
                Interlocked.CompareExchange(ref _ownerSession, null, session);
                return false;
            }

            try
            {
                session.WaitedOnOtherLocks = waitedOnOtherLocks;

                // The loop can end because of disposal without this session ever owning the item.
                if (!session.IsLocked)
                {
                    Interlocked.Decrement(ref _lockCount);
                    throw new InvalidOperationException(Resources.SessionNotTheOwnerOfTheLock);
                }

                // The waiting count is lowered only on the path where ownership was confirmed.
                Interlocked.Decrement(ref _waitingLockCount);

                if (!OnLockAcquired(session))
                    Unlock(false, session);
            }
            catch
            {
                Unlock(false, session);
                throw;
            }

            return session.IsLocked;
        }

        #endregion Public Methods

        #region Public Methods

        /// <summary>
        /// Unlocks access to this lock item
        /// </summary>
        public int Unlock(bool recreateItem, LockSession<TKey, TValue> session)
        {
            // Order matters: the lock count drops first, so the manager's ReleaseLock can see zero
            // counts and remove the item; ownership is cleared last. Returns the remaining lock
            // count.
            if (_disposed || _disposing)
                throw new ObjectDisposedException("LockItem.Unlock(bool,session)");

            if (!session.IsLocked)
                throw new InvalidOperationException(Resources.SessionNotTheOwnerOfTheLock);

            // Decrement the number of locks this object has references to
            if (Interlocked.Decrement(ref _lockCount) > 0)
                return _lockCount;

            // Ensure the manager is still around
            if (_manager != null)
                _manager.ReleaseLock(_id, recreateItem);

            // Release the ownership of the session
            if (Interlocked.CompareExchange(ref _ownerSession, null, session) != session)
                throw new InvalidOperationException(Resources.SessionNotTheOwnerOfTheLock);

            return _lockCount;
        }

        #endregion Public Methods

        #region Public Methods

        public bool Unload()
        {
            if (_disposed || _disposing)
                throw new ObjectDisposedException("LockItem.Unload");

            // False if the manager is already detached or no longer holds this id.
            return _manager != null && _manager.UnloadLockItem(_id);
        }

        /// <summary>
        /// Adds a reference to this lock.
        /// </summary>
        /// <returns>Number of references to this lock item.</returns>
        public int AddRef()
        {
            if (_disposed || _disposing)
                throw new ObjectDisposedException("LockItem.AddRef()");

            // Each session adds one reference in its constructor. A nonzero count keeps the
            // manager from removing the item.
            return Interlocked.Increment(ref _refCount);
        }

        /// <summary>
        /// Drops a reference to this lock.
        /// </summary>
        /// <returns>Number of references to this item.</returns>
        public int DropRef()
        {
            if (_disposed || _disposing)
                throw new ObjectDisposedException("LockItem.AddRef()");

            // Ensure the manager still exists
            if (_manager != null)
            {
                // Decrement the number of times the lock is referenced
                if (Interlocked.Decrement(ref _refCount) == 0)
                {
                    // Drop the partial lock, it isn't referenced by anything anymore
                    _manager.ReleaseLock(_id, false);
                }
            }

            return _refCount;
        }

        #endregion Public Methods

        #region Public Properties

        public TKey Id
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("LockItem");

                return _id;
            }
        }

        public bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// The number of times this item has been referenced by other code
        /// </summary>
        public int RefCount
        {
            get
            {
                if (_disposed || _disposing)
                    throw new ObjectDisposedException("LockItem.RefCount");

                return _refCount;
            }
        }

        /// <summary>
        /// The number of times this item has been locked
        /// </summary>
        public int LockCount
        {
            get
            {
                if (_disposed || _disposing)
                    throw new ObjectDisposedException("LockItem.LockCount");

                return _lockCount;
            }
        }

        /// <summary>
        /// The number of times code is waiting on locks on this item
        /// </summary>
        public int WaitingLockCount
        {
            get
            {
                if (_disposed || _disposing)
                    throw new ObjectDisposedException("LockItem.WaitingLockCount");

                return _waitingLockCount;
            }
        }

        /// <summary>
        /// Returns the locked item associated with this lock
        /// </summary>
        public TValue Item
        {
            get
            {
                if (_disposed || _disposing)
                    throw new ObjectDisposedException("LockItem.Item.get");

                return _lockedItem;
            }

            internal set
            {
                if (_disposed)
                    throw new ObjectDisposedException("LockItem");

                _lockedItem = value;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        protected internal bool HasLock(LockSession<TKey, TValue> session)
        {
            // Replaces the owner with itself, so nothing changes; the call serves as an atomic
            // read compared with session.
            return Interlocked.CompareExchange(ref _ownerSession, _ownerSession, session) == session;
        }

        #endregion Protected Methods

        #region IDisposable Members

        public void Dispose()
        {
            if (_disposed || _disposing)
                return;

            // NOTE:  This object is cached in the lock manager,
            //        so a finalizer is needed in case an item
            //        is disposed manually
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed || _disposing)
                return;

            // Set first, so public members refuse to run while teardown is in progress.
            _disposing = true;

            // The held value is disposed only on an explicit Dispose, never from the finalizer.
            if (disposing)
            {
                // Dispose of any objects that own resources
                DisposeItem();
            }

            // Clear out references
            // NOTE:  These _may_ hold onto their own references to resources,
            //        so they need to be pulled as well
            _disposed = true;
            _manager = null;
            _lockedItem = null;
        }

        ~LockItem()
        {
            // Passes false so the finalizer never disposes the held value.
            Dispose(false);
        }

        #endregion IDisposable Members
    }
}
