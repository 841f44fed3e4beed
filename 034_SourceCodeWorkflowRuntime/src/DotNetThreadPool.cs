/*
 * Hands each queued work item straight to the shared .NET thread pool; Stop does nothing, so items
 * already queued still run.
 */
using System.Threading;
using System.Xml;

namespace SourceCode.Workflow.Runtime
{
	public class DotNetThreadPool : AbstractThreadPool
	{
		public override void Start(XmlNode setup)
		{
			base.Start (setup);
		}

		public override void Stop()
		{

		}

		public override void QueueUserWorkItem(WaitCallback callBack, object state)
		{
			ThreadPool.QueueUserWorkItem(callBack, state);
		}
	}
}
