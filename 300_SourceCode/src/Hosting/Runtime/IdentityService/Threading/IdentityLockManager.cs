/*
 * Lock manager for cached identities that creates IdentityLockItem and IdentityLockSession objects
 * for identity keys and tries to lock each session as soon as it is created.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Threading;

namespace SourceCode.Hosting.Runtime.IdentityService.Threading
{
	internal class IdentityLockManager : LockManagerBase<IdentityLockItemKey, ICachedIdentity>
	{
		public IdentityLockManager()
			: base( false, null )
		{}

		protected override LockItem<IdentityLockItemKey, ICachedIdentity> CreateLockItem( LockManagerBase<IdentityLockItemKey, ICachedIdentity> manager, ICachedIdentity lockedItem, IdentityLockItemKey key )
		{
			return new IdentityLockItem( this, lockedItem, key );
		}

		protected override LockSession<IdentityLockItemKey, ICachedIdentity> CreateLockSession( LockItem<IdentityLockItemKey, ICachedIdentity> lockItem )
		{
			return new IdentityLockSession( (IdentityLockItem) lockItem );
		}

		protected override bool OnSessionCreated( LockSession<IdentityLockItemKey, ICachedIdentity> session )
		{
			// TryLock runs immediately on creation, and its result is what the base manager
			// receives from this hook.
			return session.TryLock();
		}
	}
}
