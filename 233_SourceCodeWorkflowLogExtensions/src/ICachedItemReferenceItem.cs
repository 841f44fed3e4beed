namespace SourceCode.Workflow.LogExtensions
{
	/// <summary>
	/// An item reference part the plugin caches by key, to write it again only when it changed.
	/// </summary>
	public interface ICachedItemReferenceItem
	{
		bool Modified { get; set; }

		string GetCacheKey(int processInstanceID, int itemID);
	}
}
