/*
 * Byte-backed enum of link kinds, with Unknown as the zero default.
 */
namespace SourceCode.Sync.Enums
{
	public enum LinkType : byte
	{
		Unknown = 0,
		Member = 1,
		Manager = 2
	}
}
