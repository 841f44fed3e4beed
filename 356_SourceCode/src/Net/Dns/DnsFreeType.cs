/*
 * Distinguishes freeing DNS memory as one flat block or as a record list.
 */
#region Using Directives


#endregion

namespace SourceCode.Net.Dns
{
	internal enum DnsFreeType : uint
	{
		FreeFlat = 0,
		FreeRecordList = 1,
	}
}
