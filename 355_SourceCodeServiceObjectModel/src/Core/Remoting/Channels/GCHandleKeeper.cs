/*
 * Allocates a GCHandle of the given type at construction and frees it once on Dispose, however
 * often Dispose is called, so a using block bounds the handle's lifetime.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels
{
	/// <summary>
	/// Summary description for GCHandleKeeper.
	/// </summary>
	public class GCHandleKeeper:IDisposable
	{
		public readonly GCHandle GCHandle;
		bool wasFreed = false;

		public GCHandleKeeper(object val,GCHandleType type)
		{
			GCHandle = GCHandle.Alloc(val,type);
		}

		public void Dispose()
		{
			if(!wasFreed)
				GCHandle.Free();
			wasFreed = true;
		}
	}
}
