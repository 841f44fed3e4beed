namespace SourceCode.Threading
{
    using System.Collections.Generic;
    using System.Threading;

    using SourceCode.Collections.Concurrent;

    /// <summary>
    /// Used to create a consistent locking manager that fully supports Destroy semantics
    /// </summary>
    /// <typeparam name="TKey">The key type</typeparam>
    /// <typeparam name="TValue">The item type</typeparam>
    public abstract class LockManagerBase<TKey, TValue>
        where TValue : class
    {
        #region Private Fields

        /// <summary>
        /// Maps each key to its lock item. All reads and writes go through _lock.
        /// </summary>
        protected Dictionary<TKey, LockItem<TKey, TValue>> _lockItems;
        private ReaderWriterLockSlim _lock;
        private CreateCacheItem<TKey, TValue> _onCreate;
        /// <summary>
        /// When true, items stay cached after the last release. When false, an item is removed and
        /// disposed once its reference, lock and waiting counts are all zero.
        /// </summary>
        private readonly bool _preserveItemsInMemory;

        #endregion Private Fields

        #region Protected Constructors

        /// <summary>
        /// onCreate may be null; items are then never filled on demand.
        /// </summary>
        protected LockManagerBase(bool preserveItemsOnUnlock, CreateCacheItem<TKey, TValue> onCreate)
        {
            _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            _onCreate = onCreate;
            _preserveItemsInMemory = preserveItemsOnUnlock;
            _lockItems = new Dictionary<TKey, LockItem<TKey, TValue>>();
        }

        #endregion Protected Constructors

        #region Protected Methods

        protected Dictionary<TKey, LockItem<TKey, TValue>>.ValueCollection.Enumerator GetEnumerator()
        {
            try
            {
                _lock.EnterReadLock();
                return new Dictionary<TKey, LockItem<TKey, TValue>>(_lockItems).Values.GetEnumerator();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Releases a lock from the specified by it's id
        /// </summary>
        /// <param name="id">The id of the lock to acquire.</param>
        public void ReleaseLock(TKey id, bool recreateItem)
        {
            // Acquire the locks first
            LockItem<TKey, TValue> lockItem;

            // Only one thread can hold the upgradeable read at a time, so the check-then-write
            // below is not interleaved with another ReleaseLock, AcquireLockSession or
            // UnloadLockItem.
            _lock.EnterUpgradeableReadLock();
            try
            {
                bool hadLock = _lockItems.TryGetValue(id, out lockItem);

                // Reset the item with a new one
                if (recreateItem && lockItem != null && (_preserveItemsInMemory || lockItem.RefCount > 0 || lockItem.WaitingLockCount > 0 || lockItem.LockCount > 0))
                {
                    if (lockItem != null)
                    {
                        _lock.EnterWriteLock();
                        try
                        {
                            // The current value is disposed, then a fresh one is built through
                            // onCreate. That only happens if the value is null by then.
                            lockItem.DisposeItem();
                            LoadLockItem(lockItem, recreateItem, id);
                        }
                        finally
                        {
                            _lock.ExitWriteLock();
                        }
                    }
                }

                // If we are in a destroy state, remove the lock from the collection
                if (hadLock && lockItem != null && !_preserveItemsInMemory && lockItem.RefCount == 0 && lockItem.LockCount == 0 && lockItem.WaitingLockCount == 0)
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        // The counters change through Interlocked without this lock. For example,
                        // a Lock call can raise the waiting count between the two checks.
                        if (lockItem.RefCount == 0 && lockItem.LockCount == 0 && lockItem.WaitingLockCount == 0 && _lockItems.Remove(id))
                        {
                            lockItem.Dispose();
                        }
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Acquires a lock with the specified key and value, if one doesn't already exist one is created.
        /// </summary>
        /// <returns>The LockSession containing the access information.</returns>
        public LockSession<TKey, TValue> AcquireLock(TKey id)
        {
            return AcquireLock(id, null, true);
        }

        /// <summary>
        /// Acquires a lock with the specified key and value, if one doesn't already exist one is created using the items.
        /// </summary>
        /// <returns>The LockSession containing the access information.</returns>
        public LockSession<TKey, TValue> AcquireLock(TKey id, TValue lockItem)
        {
            return AcquireLock(id, lockItem, true);
        }

        /// <summary>
        /// Used to allow different lock sessions to be created (useful for managers that exchange the LockSession with a SessionCache)
        /// </summary>
        protected virtual LockSession<TKey, TValue> CreateLockSession(LockItem<TKey, TValue> lockItem)
        {
            return new LockSession<TKey, TValue>(lockItem);
        }

        /// <summary>
        /// Used to allow different lock items to be created (useful for SessionCache lockitem, for example)
        /// </summary>
        protected virtual LockItem<TKey, TValue> CreateLockItem(LockManagerBase<TKey, TValue> manager, TValue lockedItem, TKey id)
        {
            return new LockItem<TKey, TValue>(manager, lockedItem, id);
        }

        public LockSession<TKey, TValue> AcquireLock(TKey id, TValue item, bool createItem)
        {
            return AcquireLockSession(id, item, createItem, true);
        }

        /// <summary>
        /// Acquires a lock session
        /// </summary>
        /// <param name="id">Id of the cache item to acquire</param>
        /// <param name="item">[Optional] Item to use when creating the lock</param>
        /// <param name="createItem">True to create the item if it isn't already cached</param>
        /// <param name="lockSession">True to lock the session right away (waits for a lock), false to return a session that isn't locked</param>
        /// <returns>Returns the LockSession.  If lockSession is true, the session will be locked at that time.</returns>
        public LockSession<TKey, TValue> AcquireLockSession(TKey id, TValue item, bool createItem, bool lockSession)
        {
            // Both the lookup and the session creation stay under this lock. That way the
            // session's AddRef lands before ReleaseLock, which needs the same lock, can remove an
            // item with zero references.
            _lock.EnterUpgradeableReadLock();

            LockItem<TKey, TValue> lockItem = null;
            LockSession<TKey, TValue> session = null;

            try
            {
                // Get or create the lock item
                // NOTE:  Do not load the item on the session here, that way the locking logic isn't in the main synchronization block
                if (!_lockItems.TryGetValue(id, out lockItem))
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        // Rechecked under the write lock so Add never meets a duplicate key.
                        if (!_lockItems.TryGetValue(id, out lockItem))
                        {
                            // Create the cache item, add it to the collection of lock items
                            // NOTE:  Do not lock it here, it will be locked as part of the session
                            lockItem = CreateLockItem(this, item, id);
                            _lockItems.Add(id, lockItem);
                            // Created here, before the write lock is released, so the new item
                            // never sits in the map with zero references.
                            session = CreateLockSession(lockItem);
                        }
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }

                // Create the session to access the lock item
                session = session ?? CreateLockSession(lockItem);
            }
            finally
            {
                // Locking waits below, outside the manager lock. A waiting caller must not hold
                // the manager lock, because the owner's Unlock needs it to call ReleaseLock.
                _lock.ExitUpgradeableReadLock();
            }

            // Lock the session (which locks the item) only outside the locked part of the session
            // NOTE: The preferred method to get around this limitation is to call lockSession.Lock yourself
            if (lockSession && OnSessionCreated(session))
            {
                // The item is loaded only when the session was locked; with lockSession false it
                // stays unloaded.
                try
                {
                    // Load the item on the session if required
                    LoadLockItem(lockItem, createItem, id);
                }
                catch
                {
                    // Releases the lock if onCreate fails, so the item is not left owned by a
                    // session the caller never receives.
                    session.Unlock();
                    throw;
                }
            }

            return session;
        }

        /// <summary>
        /// Locks the supplied session
        /// </summary>
        /// <param name="session">Session to lock</param>
        /// <returns>Returns true if the lock is successful, false otherwise.</returns>
        public bool LockSession(LockSession<TKey, TValue> session)
        {
            try
            {
                // Same locking step as AcquireLockSession, but the item is not loaded.
                return OnSessionCreated(session);
            }
            catch
            {
                session.Unlock();
                throw;
            }
        }

        /// <summary>
        /// Called when a session is created (either in an AcquireLock() call or in a manual process) allowing the session to be secured by the LockManager
        /// </summary>
        /// <param name="session">The LockSession</param>
        /// <returns>True if the lock was successful, false otherwise</returns>
        protected virtual bool OnSessionCreated(LockSession<TKey, TValue> session)
        {
            // lock the session, waiting for exclusive access
            return session.Lock();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs only when createItem is set, the value is still null and a delegate exists.
        /// Monitor-locking the item makes racing creators take turns.
        /// </summary>
        private void LoadLockItem(LockItem<TKey, TValue> lockItem, bool createItem, TKey id)
        {
            // Call the create delegate if a lock item isn't already initialized
            if (createItem && lockItem.Item == null && _onCreate != null)
            {
                // Specifically locking the lock item object here so that the Lock method can run concurrently, for instance
                lock (lockItem)
                {
                    // The item was created
                    // NOTE: Items that are disposable are created to be locked and are locked elsewhere,
                    // so it's ok to be outside of the session
                    if (lockItem.Item == null)
                        lockItem.SetItem(_onCreate(id));
                }
            }
        }

        internal bool UnloadLockItem(TKey id)
        {
            // Removes and disposes the item whatever its counts are. Sessions still holding it
            // then see IsDisposed.
            _lock.EnterUpgradeableReadLock();
            try
            {
                LockItem<TKey, TValue> lockItem;

                if (_lockItems.TryGetValue(id, out lockItem) && lockItem != null)
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        if (_lockItems.Remove(id))
                        {
                            lockItem.Dispose();
                            return true;
                        }
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }

                return false;
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }
        }

        #endregion Private Methods
    }
}
