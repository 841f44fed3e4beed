/*
 * Binds a lock session to an IdentityLockItem, adding no behavior beyond the base LockSession.
 */
using SourceCode.Collections.Concurrent;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Threading
{
    internal class IdentityLockSession : LockSession<IdentityLockItemKey, ICachedIdentity>
    {
        public IdentityLockSession(IdentityLockItem item) : base(item)
        {
        }
    }
}
