/*
 * Pairs the in-process lock from LockItem with a server-side lock on the identity section. Once
 * the session holds the local lock, OnLockAcquired polls IdentityService.WaitForIdentityLock once
 * a second until it reports 1, then records the key and identity ID. Dispose releases the server
 * lock for that ID and section only when it was taken and the reference count has reached zero.
 */
using System;
using System.Threading;
using SourceCode.Collections.Concurrent;
using SourceCode.Hosting.Runtime;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Threading
{
    internal class IdentityLockItem : LockItem<IdentityLockItemKey, ICachedIdentity>
    {
        public IdentityLockItem(IdentityLockManager manager, ICachedIdentity item, IdentityLockItemKey key) : base(manager, item, key)
        {
            this.HasServerLock = false;

            IdentityID = item.ID;
        }

        private bool HasServerLock { get; set; }

        private int IdentityID { get; set; }

        public IdentityLockItemKey Key { get; set; }

        protected override bool OnLockAcquired(LockSession<IdentityLockItemKey, ICachedIdentity> session)
        {
            if (session.IsLocked)
            {
                try
                {
                    var item = (ICachedIdentity) base.Item;
                    var expireOn = DateTime.Now;
                    // The deadline is fixed once: with a ServerLockTimeout of 5, the loop throws
                    // after about five minutes of one-second retries, and a value of 0 or less
                    // never times out.
                    expireOn = expireOn.AddMinutes(IdentityService.ServerLockTimeout);
                    while (true)
                    {
                        if (IdentityService.ServerLockTimeout > 0 && DateTime.Now > expireOn)
                            throw new Exception(string.Format(Resources.WaitForIdentityLockException, item.FullyQualifiedName.Name));

                        Key = base.Id;
                        // The item is passed by reference and may be replaced, so its ID is read
                        // again after success.
                        HasServerLock = (IdentityService.WaitForIdentityLock(ref item, Key.Section) == 1);
                        if (HasServerLock)
                        {
                            IdentityID = item.ID;
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
                catch
                {
                    throw;
                }
            }

            // Returns false when the local session is not locked, in which case the server is
            // never contacted.
            return this.HasServerLock && session.IsLocked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (this.HasServerLock)
                    {
                        if (base.RefCount == 0)
                            IdentityService.ReleaseSQLLockForIdentity(IdentityID, Key.Section);
                    }
                }
                finally
                {
                    // Cleared in finally, so a failed release still leaves the flag false and a
                    // second Dispose does not try to release again.
                    this.HasServerLock = false;
                }
            }

            base.Dispose(disposing);
        }
    }
}
