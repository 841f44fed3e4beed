/*
 * Contract returning the broadcast sender for a given court string.
 */
namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	public interface IBroadcastSenderProvider
	{
		GeneralBroadcastSender GetBroadcastSender(string court);
	}
}
