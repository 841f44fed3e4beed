/*
 * Session type for identity locks that adds nothing to the base LockSession beyond taking an
 * IdentityLockItem.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Threading;

namespace SourceCode.Hosting.Runtime.IdentityService.Threading
{
	internal class IdentityLockSession : LockSession<IdentityLockItemKey, ICachedIdentity>
	{

		public IdentityLockSession( IdentityLockItem item )
			: base( item )
		{
		}
	}
}
