namespace SourceCode.Sync.Interfaces
{
	/// <summary>
	/// Data handed to one run beside the stored state, such as a SCIM resource to process.
	/// </summary>
	public interface ISyncData
	{
	}
}
