namespace SourceCode.Sync.Interfaces
{
	/// <summary>
	/// What a provider's SyncAsync hands back; identity providers extend it with their counts.
	/// </summary>
	public interface ISyncResult
	{
	}
}
