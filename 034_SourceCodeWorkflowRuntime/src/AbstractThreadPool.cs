using System.Threading;
using System.Xml;

namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// Settings shared by the pools: the worker count from Threads/Count (the processor count when
	/// absent) and the worker priority from Threads/Priority (Normal when absent).
	/// </summary>
	public abstract class AbstractThreadPool : IK2ThreadPool
	{
		protected long workerThreads;
		protected ThreadPriority threadPriority = ThreadPriority.Normal;

		public virtual void Start(XmlNode setup)
		{
			workerThreads = SetupReader.GetInt(setup, "Threads", "Count", System.Environment.ProcessorCount);
			string priority = SetupReader.GetString(setup, "Threads", "Priority", "Normal");
			threadPriority = (ThreadPriority)System.Enum.Parse(typeof(ThreadPriority), priority, true);
		}

		public abstract void Stop();

		public abstract void QueueUserWorkItem(WaitCallback callBack, object state);
	}
}
