/*
 * Reports running identity, property and link counts, optionally with extra text.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface ISyncProviderProgress
	{
		/// <summary>
		/// The argument order is identity, property, link, while ISyncRepository.AddRunHistoryEntry
		/// takes identity, link, property.
		/// </summary>
		void UpdateProgress(int identityCount, int propertyCount, int linkCount);

		void UpdateProgress(int identityCount, int propertyCount, int linkCount, string additionalInfo);
	}
}
