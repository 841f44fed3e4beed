/*
 * Enumeration of search operators with fixed numeric values from zero to four.
 */
namespace SourceCode.SmartObjects
{
	public enum SearchOperator
	{
		StartsWith = 0,
		EndsWith = 1,
		Contains = 2,
		NotEqual = 3,
		Equal = 4
	}
}
