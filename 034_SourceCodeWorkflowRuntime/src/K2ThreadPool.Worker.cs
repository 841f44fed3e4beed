using System;
using System.Threading;

namespace SourceCode.Workflow.Runtime
{
	public partial class K2ThreadPool
	{
		/// <summary>
		/// A worker: each completion with key 0 runs the next queued item, and key 1, which Stop
		/// posts once per worker, ends the worker. A failing item is logged and the worker goes on.
		/// </summary>
		private unsafe void ProcessQueuedItems()
		{
			while (true)
			{
				uint bytes;
				ulong key;
				void* overlapped;
				if (NativeMethods.GetQueuedCompletionStatus(iocp, out bytes, out key, out overlapped, uint.MaxValue) == 0 || key == 1)
					return;

				PoolItem item;
				Monitor.Enter(this.poolItems);
				item = poolItems.Dequeue();
				Monitor.Exit(this.poolItems);
				try
				{
					item.m_Callback(item.m_State);
				}
				catch (Exception ex)
				{
					if (this.logger != null)
						this.logger.LogExceptionMsg("K2ThreadPool::ProcessQueuedItems", 1, new String[] { ex.Message }, ex);
				}
				finally
				{
					// Frees the slot that QueueUserWorkItem waited for when the pool is limited.
					if (q_Lock != null)
						q_Lock.Release();
				}
			}
		}
	}
}
