using System;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Workflow.Runtime;
using SourceCode.Logging;
using SourceCode.Hosting.Server.Interfaces;
using System.Xml;

namespace SourceCode.Workflow.Runtime
{
	public partial class K2ThreadPool : AbstractThreadPool, IHostableType
	{
		ILogger logger;
		Semaphore q_Lock;
		Queue<PoolItem> poolItems;
		unsafe void* iocp;

		public unsafe K2ThreadPool() : base()
		{
			poolItems = new Queue<PoolItem>();
			// A concurrency value of 0 lets as many threads run at once as there are processors.
			iocp = NativeMethods.CreateIoCompletionPort((void*)-1, (void*)0, 0, 0);
		}

		public override void Start(XmlNode setup)
		{
			// In maintenance mode no workers start and q_Lock stays null, so queued items are
			// never processed.
			if(System.Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") == "1")
			{
				this.logger.LogMessage("K2ThreadPool::Start", 1061, new String[] { "K2ThreadPool" });
				return;
			}

			//Call Base class to setup default settings
			base.Start(setup);

			//Should we limit the number of threads in the pool
			if ( SetupReader.GetBool ( setup, "Threads", "Limit", false ) )
			{
				//If so then create threadpool limit to worker threads
				long maxThreads = workerThreads;
				//Create with max and max
				q_Lock = new Semaphore( ( int ) maxThreads, ( int ) maxThreads );
			}

			//Default name if no setup supplied
			String threadPoolName;
			if(setup != null)
				threadPoolName = setup.LocalName;
			else
				threadPoolName = "K2ThreadPool";

			//Start worker threads
			for(int i=0; i<workerThreads; i++)
			{
				//Start a new thread
				Thread worker = new Thread(ProcessQueuedItems);
				// Background workers do not keep the process alive after shutdown.
				worker.IsBackground = true;
				worker.Priority = this.threadPriority;
				worker.Name = string.Format("{0} {1}", threadPoolName, i + 1);
				worker.Start();
			}
		}

		public override unsafe void Stop()
		{
			//Post completion status to stop processing threads
			//Post the specified amount
			for (int i = 0; i < workerThreads; i ++ )
			{
				// Posts one message with completion key 1 per worker, so each worker can pick one
				// up and stop.
				NativeMethods.PostQueuedCompletionStatus(iocp, 0, 1, null);
			}

			NativeMethods.CloseHandle(iocp);

			//Close thread pool limit semaphore, if limit
			if(q_Lock!=null)
				q_Lock.Close();
		}

		public override unsafe void QueueUserWorkItem(WaitCallback callBack, object state)
		{
			//If Thread Limit is enabled
			if(q_Lock!=null)
				//Wait to avoid over queuing
				q_Lock.WaitOne();

			//Enqueu an item
			Monitor.Enter(this.poolItems);
			poolItems.Enqueue(new PoolItem(callBack, state));
			Monitor.Exit(this.poolItems);

			//Fire a single work item event
			NativeMethods.PostQueuedCompletionStatus(iocp, 0, 0, null);
		}

		#region IHostableType Members

		public virtual void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
		{
			//Get logger
			this.logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
		}

		public virtual void Unload()
		{
			//Dispose of logger
			this.logger = null;
		}

		#endregion
	}

	//Utility class to hold state and delegate items
	internal class PoolItem
	{
		public WaitCallback m_Callback;
		public object m_State;

		public PoolItem(WaitCallback callback, object state)
		{
			m_Callback = callback;
			m_State = state;
		}
	}
}
