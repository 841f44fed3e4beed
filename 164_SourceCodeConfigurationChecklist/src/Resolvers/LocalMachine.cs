using System;
using System.Net.NetworkInformation;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for LocalMachine.
	/// </summary>
	public class LocalMachine : Resolver
	{
		#region Properties and Accessors
		protected override string GetValue()
		{
			// "fqn" gives MACHINE.DOMAIN using the machine's DNS domain. Any other argument gives
			// the bare machine name.
			if(base.GetValue() == "fqn")
			{
				string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
				return domain.Length > 0 ? Environment.MachineName + "." + domain : Environment.MachineName;
			}
			return Environment.MachineName;
		}
		#endregion
	}
}
