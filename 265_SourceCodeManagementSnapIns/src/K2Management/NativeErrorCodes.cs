/*
 * Named native error codes, with Unknown set to -1, distinct from every listed code.
 */
using System.Security;
using System.ServiceProcess;
using SourceCode.Deployment.Management;

namespace SourceCode.Management.SnapIns.K2Management
{
	public enum NativeErrorCodes
	{
		Unknown = -1,
		AccessDenied = 5,
		ServiceDoesNotExist = 1060,
		RPCServerUnavailable = 1722
	}
}
