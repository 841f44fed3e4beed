namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	/// <summary>
	/// Gathers the replies of the receivers of one broadcast call. The broadcast handlers of this
	/// folder name it; nothing of the program sends broadcasts, so it holds no members.
	/// </summary>
	public class ResultCollector
	{
	}
}
