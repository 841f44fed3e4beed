namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	/// <summary>
	/// Describes one receiver of a broadcast. The broadcast handlers of this folder name it;
	/// nothing of the program sends broadcasts, so it holds no members.
	/// </summary>
	public class ReceiverInfo
	{
	}
}
