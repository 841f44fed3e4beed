/*
 * Impersonation modes, UserRequested or PassThrough, as ushort values 1 and 2.
 */
namespace SourceCode.Hosting.Client.BaseAPI
{
	enum ImpersonationType : ushort
	{
		UserRequested = 0x0001,
		PassThrough = 0x0002
	}
}
