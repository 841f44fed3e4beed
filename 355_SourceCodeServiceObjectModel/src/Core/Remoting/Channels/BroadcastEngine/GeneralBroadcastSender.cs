namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	/// <summary>
	/// Sends broadcasts to the receivers of one court. IBroadcastSenderProvider names it; nothing
	/// of the program sends broadcasts, so it holds no members.
	/// </summary>
	public class GeneralBroadcastSender
	{
	}
}
