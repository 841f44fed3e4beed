namespace SourceCode.Sync.Interfaces
{
	/// <summary>
	/// Raised when a run becomes active; it carries nothing.
	/// </summary>
	public interface ISyncAuditStartEventArgs
	{
	}
}
