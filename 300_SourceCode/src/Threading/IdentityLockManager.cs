/*
 * Specializes LockManagerBase for identity locks. It creates an IdentityLockItem for each locked
 * identity and key, wraps that item in an IdentityLockSession, and tries to take the lock as soon
 * as a session is created, reporting whether TryLock succeeded.
 */
using SourceCode.Collections.Concurrent;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Threading
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class IdentityLockManager : LockManagerBase<IdentityLockItemKey, ICachedIdentity>
    {
        public IdentityLockManager() : base(false, null)
        {

        }

        protected override LockItem<IdentityLockItemKey, ICachedIdentity> CreateLockItem(LockManagerBase<IdentityLockItemKey, ICachedIdentity> manager, ICachedIdentity lockedItem, IdentityLockItemKey key)
        {
            return new IdentityLockItem(this, lockedItem, key);
        }

        protected override LockSession<IdentityLockItemKey, ICachedIdentity> CreateLockSession(LockItem<IdentityLockItemKey, ICachedIdentity> lockItem)
        {
            return new IdentityLockSession((IdentityLockItem)lockItem);
        }

        protected override bool OnSessionCreated(LockSession<IdentityLockItemKey, ICachedIdentity> session)
        {
            return session.TryLock();
        }
    }
}
