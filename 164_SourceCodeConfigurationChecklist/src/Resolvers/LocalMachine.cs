using System;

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
			// "fqn" gives MACHINE.DOMAIN using the current user's domain. Any other argument gives
			// the bare machine name.
			if(base.GetValue() == "fqn")
			{
				return Environment.MachineName + "." + Environment.UserDomainName;
			}
			return Environment.MachineName;
		}
		#endregion
	}
}
