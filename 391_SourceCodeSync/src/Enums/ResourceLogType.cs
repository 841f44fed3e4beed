/*
 * Kind of entry passed to AddResourceOperationLog: request, response or error, stored as a byte.
 */
namespace SourceCode.Sync.Enums
{
	public enum ResourceLogType : byte
	{
		Request = 0,
		Response = 1,
		Error = 2
	}
}
