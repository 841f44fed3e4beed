/*
 * Enumeration with SystemName as zero and DisplayName as one.
 */
namespace SourceCode.SmartObjects
{
	public enum SearchProperty
	{
		SystemName = 0,
		DisplayName = 1,
	}
}
