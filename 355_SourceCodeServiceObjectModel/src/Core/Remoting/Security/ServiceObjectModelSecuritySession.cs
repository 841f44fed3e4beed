using System;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Security
{
	/// <summary>
	/// The security session object the server publishes beside its services
	/// ("ServiceObjectModelSecuritySession"); like the server's other published objects it lives
	/// as long as the server.
	/// </summary>
	public class ServiceObjectModelSecuritySession : MarshalByRefObject
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
