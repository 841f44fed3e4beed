/*
 * Lock item for a cached identity that also takes a server-side lock through IdentityService once
 * the in-process session lock is held. It polls once a second until that lock is granted or the
 * configured timeout passes. It keeps the resulting identity ID and key so that Dispose can
 * release the server lock when no references remain.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Threading;
using System;

namespace SourceCode.Hosting.Runtime.IdentityService.Threading
{
	internal class IdentityLockItem : LockItem<IdentityLockItemKey, ICachedIdentity>
	{

		public IdentityLockItem( IdentityLockManager manager, ICachedIdentity item, IdentityLockItemKey key )
			: base( manager, item, key )
		{
			this.HasServerLock = false;
			this.IdentityID = item.ID;
		}

		bool HasServerLock { get; set; }

		int IdentityID { get; set; }

		public IdentityLockItemKey Key { get; set; }

		protected override bool OnLockAcquired( LockSession<IdentityLockItemKey, ICachedIdentity> session )
		{
			if( session.IsLocked )
			{
				try
				{
					ICachedIdentity identity = this.Item;

					// ServerLockTimeout counts minutes, and a value of zero or less skips the
					// deadline check, so the loop then polls until the lock is granted.
					DateTime timeOutTime = DateTime.Now.AddMinutes( IdentityService.ServerLockTimeout ); //Throw exception if thread waited too long for server lock

					while( true )
					{
						//Throw exception to make sure that the thread doesn't wait forever
						if( IdentityService.ServerLockTimeout > 0 && DateTime.Now > timeOutTime )
						{
							throw new Exception( string.Format( Resources.WaitForIdentityLockException, identity.FullyQualifiedName.Name ) );
						}

						this.Key = this.Id;
						// Only a return of 1 counts as holding the lock, and identity may be
						// replaced through ref, so the stored ID comes from the updated identity.
						this.HasServerLock = IdentityService.WaitForIdentityLock( ref identity, this.Key.Section ) == 1;

						if( this.HasServerLock )
						{
							this.IdentityID = identity.ID;
							break;
						}
						else
						{
							System.Threading.Thread.Sleep( 1000 );
						}
					}
				}
				catch
				{
					throw;
				}
			}
			return this.HasServerLock && session.IsLocked;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				try
				{
					if( this.HasServerLock && this.RefCount == 0 )
					{
						// The release uses the ID and key stored when the lock was acquired, and
						// it happens only once RefCount has reached zero.
						IdentityService.ReleaseSQLLockForIdentity( this.IdentityID, this.Key.Section, this.Key.SearchOptions );
					}
				}
				finally
				{
					this.HasServerLock = false;
				}
			}
			base.Dispose( disposing );
		}
	}
}
