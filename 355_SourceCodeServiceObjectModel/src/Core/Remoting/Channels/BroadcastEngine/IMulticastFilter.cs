/*
 * Contract choosing receivers for a message from the cached receiver list.
 */
using System.Runtime.Remoting.Messaging;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	public interface IMulticastFilter
	{
		object[] GetReceivers(object[] cachedReceiverList, IMessage iMessage);
	}
}
