/*
 * Result codes, with Unknown as the zero default.
 */
namespace SourceCode.Management.SnapIns.K2Management
{
	public enum Errors
	{
		Unknown = 0,
		Success,
		AccessDenied,
		ServiceManagerUnavailable
	}
}
