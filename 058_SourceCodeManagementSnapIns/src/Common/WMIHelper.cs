/*
 * Runs WMI queries against one namespace on the local machine or on a named remote host. The
 * constructor builds a ManagementScope once, and the query and class methods reuse it. All three
 * catch every exception and return null on failure, so callers must check for null instead of
 * catching exceptions.
 */
using System;
using System.Management;

namespace SourceCode.Management.SnapIns.Common
{
	public class WMIHelper
	{
		string _namespace;
		ManagementScope _scope;

		public WMIHelper(string @namespace)
			: this(@namespace, "localhost", null)
		{ }

		public WMIHelper(string @namespace, string remoteHost, string username)
		{
			_namespace = @namespace;

			Initialize(@namespace, remoteHost, username);
		}

		void Initialize(string @namespace, string remoteHost, string username)
		{
			// Any of the local names ".", "localhost" or the machine name maps to the local
			// "\\.\namespace" path. Every other host gets a "\\host\namespace" path.
			if (remoteHost == "." || remoteHost == "localhost" || remoteHost == System.Environment.MachineName)
			{
				_scope = new ManagementScope(string.Format(@"\\.\{0}", @namespace));
			}
			else
			{
				string[] details = GetUsernameDetails(username);
				ConnectionOptions co = new ConnectionOptions();
				co.Username = details[0];
				// The NTLM domain authority is set only when the username held a domain part.
				if (details.Length == 2)
					co.Authority = string.Format("ntlmdomain:{0}", details[1]);

				co.Impersonation = ImpersonationLevel.Impersonate;

				_scope = new ManagementScope(string.Format(@"\\{0}\{1}", remoteHost, @namespace));
			}
		}

		private string[] GetUsernameDetails(string username)
		{
			if (username.Contains("\\"))
			{
				string[] userDomainParts = username.Split('\\');

				if (userDomainParts.Length == 2)
					return new string[] { userDomainParts[1], userDomainParts[0] };
			}
			else if (username.Contains("@"))
			{
				string[] userDomainParts = username.Split('@');
				if (userDomainParts.Length == 2)
					return userDomainParts;
			}

			return new string[] { username };
		}

		public ManagementObjectCollection ExecuteQuery(string queryStr)
		{
			ManagementObjectCollection result = null;

			try
			{
				ObjectQuery objectQuery = new ObjectQuery(queryStr);
				using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(_scope, objectQuery))
				{
					result = objectSearcher.Get();
				}
			}
			catch
			{ }

			return result;
		}

		public ManagementObject ExecuteQuerySingle(string queryStr)
		{
			ManagementObject result = null;

			try
			{
				ObjectQuery objectQuery = new ObjectQuery(queryStr);
				using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(_scope, objectQuery))
				{
					// Takes only the first match and stops. When no object matches, result stays
					// null.
					foreach (ManagementObject managementObject in objectSearcher.Get())
					{
						result = managementObject;
						break;
					}
				}
			}
			catch
			{ }

			return result;
		}

		public ManagementClass GetClassInstance(string path)
		{
			try
			{
				// Returns null instead of throwing when construction of the class object fails.
				return new ManagementClass(_scope, new ManagementPath(path), new ObjectGetOptions());
			}
			catch
			{ }

			return null;
		}
	}
}
