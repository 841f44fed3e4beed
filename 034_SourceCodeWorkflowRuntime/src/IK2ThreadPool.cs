/*
 * A pool started from an XML setup node, stopped, and given work items.
 */
using System.Threading;
using System.Xml;

namespace SourceCode.Workflow.Runtime
{
	public interface IK2ThreadPool
	{
		void Start(XmlNode setup);
		void Stop();
		void QueueUserWorkItem(WaitCallback callBack, object state);
	}
}
