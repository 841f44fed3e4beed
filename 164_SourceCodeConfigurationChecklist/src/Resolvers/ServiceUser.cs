/*
 * Returns the account a Windows service runs as, read from its ObjectName registry value and
 * lowercased, or null when the key is missing or reading fails.
 */
using Microsoft.Win32;
using System;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for ServiceUser.
	/// </summary>
	public class ServiceUser : Resolver
	{
		#region Properties and Accessors
		protected override string GetValue()
		{
			string serviceName = base.GetValue();
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
				if(key == null)
				{
					return null;
				}
				string user = (string) key.GetValue("ObjectName",null);
				if(user.StartsWith(@".\"))
				{
					// Substring(1) keeps the backslash: ".\svc" on MACHINE becomes "MACHINE\svc",
					// then "machine\svc".
					user = Environment.MachineName + user.Substring(1);
				}
				user = user.ToLowerInvariant();
				return user;
			}
			catch
			{
				return null;
			}
		}
		#endregion
	}
}
