/*
 * Byte-backed enum of provider object kinds, with Unknown as the zero default.
 */
namespace SourceCode.Sync.Enums
{
	public enum ProviderObject : byte
	{
		Unknown = 0,
		User = 1,
		Group = 2
	}
}
