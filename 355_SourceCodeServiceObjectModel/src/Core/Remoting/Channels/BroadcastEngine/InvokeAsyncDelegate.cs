/*
 * Delegate signature taking a remoting message and returning a reply message.
 */
using System.Runtime.Remoting.Messaging;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	public delegate IMessage InvokeAsyncDelegate(IMessage msg);
}
