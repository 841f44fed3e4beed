/*
 * Runs Exchange management cmdlets against a server through a remote PowerShell session and turns
 * the results into strings, property dictionaries or yes/no answers. Every call to runScript opens
 * a new session to the named server, runs one script with that session, and closes the local
 * runspace. The lookup methods and the permission methods return empty results or false on any
 * exception. HasImpersonationPermissions decides by matching user Guids from Get-User, and
 * AddImpersonationPermissions creates an ApplicationImpersonation role assignment for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.Install.Common.Classes;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace SourceCode.Install.Common.Classes
{
	public class Exchange2010
	{
		/// <summary>
		/// Produces a single-quoted PowerShell literal with every quote-like character doubled, so
		/// it's becomes 'it''s'.
		/// </summary>
		static string QuoteLiteral(string value)
		{
			return "'" + Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
		}

		static List<string> runScript(string cmd, string server)
		{
			Collection<PSObject> results = new Collection<PSObject>();
			return runScript(cmd, server, out results);
		}

		/// <summary>
		/// Besides the lower-cased ToString text of each result, the raw PSObjects are handed back
		/// through res for property access.
		/// </summary>
		static List<string> runScript(string cmd, string server, out Collection<PSObject> res)
		{
			SC_Trace.WriteIndent("Running Powershell script. Command: " + cmd + " Server: " + server);

			Runspace runspace = RunspaceFactory.CreateRunspace();
			PowerShell powershell = PowerShell.Create();
			PSCommand command = new PSCommand();

			command.AddCommand("New-PSSession");
			command.AddParameter("ConfigurationName", "Microsoft.Exchange");

			// The session targets the server's /Powershell endpoint over http with full
			// serialization and default authentication.
			System.Uri uri = GetPowerShellUri(server);

			command.AddParameter("ConnectionUri", uri);
			command.AddParameter("Authentication", "Default");

			powershell.Commands = command;

			runspace.Open();
			powershell.Runspace = runspace;
			Collection<Object> session = powershell.Invoke<Object>();
			string snapinErrorMessage = string.Empty;
			// Any error from New-PSSession is thrown here, before session[0] is read.
			foreach (ErrorRecord error in powershell.Streams.Error)
			{
				snapinErrorMessage += error.Exception.Message;
			}
			if (!string.IsNullOrEmpty(snapinErrorMessage))
			{
				SC_Trace.WriteUnindent("Finished running Powershell script. Error: " + snapinErrorMessage);
				throw new Exception(snapinErrorMessage);
			}

			powershell = PowerShell.Create();
			command = new PSCommand();

			command.AddCommand("Set-Variable");

			command.AddParameter("Name", "ra");
			// The session object is stored in the runspace variable $ra so the script text below
			// can refer to it.
			command.AddParameter("Value", session[0]);

			powershell.Commands = command;
			powershell.Runspace = runspace;

			powershell.Invoke();


			powershell = PowerShell.Create();
			// The script is appended to the PSCommand that still holds Set-Variable, so this
			// invocation sets $ra again and then runs cmd with -session $ra added, which makes
			// Invoke-Command run its block in the remote session.
			command.AddScript(cmd + " -session $ra");

			powershell.Commands = command;
			powershell.Runspace = runspace;

			res = powershell.Invoke();
			SC_Trace.Write("PS results returned: " + res.Count);
			List<string> results = new List<string>();
			for (int i = 0; i < res.Count; i++)
			{
				results.Add(res[i].ToString().ToLower());
			}

			runspace.Close();
			SC_Trace.WriteUnindent("Finished running Powershell script. Return: " + results);
			return results;
		}

		public static List<string> GetMailboxDatabase(string storageGroup, string domainController)
		{
			try
			{
				return getMailboxDatabase(storageGroup, domainController);
			}
			catch
			{
				return new List<string>();
			}
		}

		static List<string> getMailboxDatabase(string server, string domainController)
		{
			// The storageGroup argument from the public method arrives here as server; it is used
			// both in the -Server filter and as the host for the session.
			return runScript("Invoke-Command -ScriptBlock {Get-MailBoxDatabase -Server " + QuoteLiteral(server) + "}", server);
		}

		public static string GetWebServiceVirtualDirectory(string server)
		{
			try
			{
				// An empty result makes the index throw, and the catch then returns an empty
				// string.
				return getWebServiceVirtualDirectory(server)[0];
			}
			catch
			{
				return string.Empty;
			}
		}

		static List<string> getWebServiceVirtualDirectory(string server)
		{
			string cmd = "Invoke-Command -ScriptBlock {Get-WebServicesVirtualDirectory -Server " + QuoteLiteral(server) + "}";
			List<string> urls = new List<string>();
			Collection<PSObject> res = new Collection<PSObject>();
			
			runScript(cmd, server, out res);
			
			// Only InternalUrl values are kept, one per returned virtual directory.
			foreach (Dictionary<string, object> item in ExtractPropertiesAndValues(res))
			{
				foreach (KeyValuePair<string, object> vals in item)
				{
					if (vals.Key.Equals("InternalUrl"))
					{
						urls.Add(vals.Value.ToString());
					}
				}
			}
			return urls;
		}

		static Uri GetPowerShellUri(string server)
		{
			return new Uri("http://" + server + "/Powershell?SerializationLevel=Full");
		}

		public static Dictionary<string, Exchange.ExchangeVersion> GetMailServers(string server, string domain)
		{
			try
			{
				return getMailServers(server, domain);
			}
			catch
			{
				return new Dictionary<string, Exchange.ExchangeVersion>();
			}
		}

		static Dictionary<string, Exchange.ExchangeVersion> getMailServers(string server, string domain)
		{
			try
			{
				string cmd = "Invoke-Command -ScriptBlock { Get-ExchangeServer }";
				Dictionary<string, Exchange.ExchangeVersion> servers = new Dictionary<string, Exchange.ExchangeVersion>();

				// all servers are added, so they need to be qualified with the domain suffix
				foreach (string serverName in runScript(cmd, server))
				{
					string value = serverName;
					// A server name that lacks the domain gets it appended, so mbx01 with domain
					// corp.local becomes mbx01.corp.local; a repeated name makes Add throw and
					// yields an empty dictionary.
					if (!value.ToLower().Contains(domain.ToLower()))
						value = serverName + "." + domain;

					servers.Add(value, Exchange.ExchangeVersion.EXCH2010);
				}
				return servers;
			}
			catch
			{
				return new Dictionary<string, Exchange.ExchangeVersion>();
			}
		}

		/// <summary>
		/// Turns each PSObject into a name-to-value dictionary, one per object, in result order.
		/// </summary>
		private static List<Dictionary<string, object>> ExtractPropertiesAndValues(ICollection<PSObject> executeCommandResult)
		{
			List<Dictionary<string, object>> resultObjectCollection = new List<Dictionary<string, object>>();

			foreach (PSObject resultPSObject in executeCommandResult)
			{
				Dictionary<string, object> resultObject = new Dictionary<string, object>();

				foreach (PSPropertyInfo resultProperty in resultPSObject.Properties)
				{
					try
					{
						// Non-gettable properties and script members still get a key, but with a
						// null value.
						if (resultProperty.IsGettable && resultProperty.MemberType != PSMemberTypes.ScriptMethod && resultProperty.MemberType != PSMemberTypes.ScriptProperty)
						{
							resultObject.Add(resultProperty.Name, resultProperty.Value);
						}
						else
						{
							resultObject.Add(resultProperty.Name, null);
						}
					}
					catch (Exception e)
					{
						throw e;
					}
				}

				resultObjectCollection.Add(resultObject);
			}

			return resultObjectCollection;
		}

		public static bool AddImpersonationPermissions(string server, string user)
		{
			try
			{
				SC_Trace.Write("Add impersonation permission for user {0}", user);
				// Only the part after the last backslash names the assignment, so DOMAIN\svc gives
				// svc.
				string name = user.Split('\\').Last();

				SC_Trace.Write("Name of impersonator: {0}", name);

				string cmd = "Invoke-Command -ScriptBlock {" +
									"new-ManagementRoleAssignment -Name:" + QuoteLiteral("K2ImpersonationRoleAssignment-" + name) + " -Role: ApplicationImpersonation -User: " + QuoteLiteral(user) +
									"}";

				runScript(cmd, server);
			}
			catch (Exception)
			{
				return false;
			}
			
			return true;
		}


		/// <summary>
		/// Any failure, including a user that Get-User cannot find, produces false.
		/// </summary>
		public static bool HasImpersonationPermissions(string server, string user)
		{
			//check user in management role
			try
			{
				string cmd = "Invoke-Command -ScriptBlock {Get-ManagementRoleAssignment -Role: ApplicationImpersonation}";
				PSObject userobj = GetUserInfo(user, server);
				if (userobj != null)
				{
					Collection<PSObject> results = new Collection<PSObject>();
					runScript(cmd, server, out results);
					foreach (PSObject roleitem in results)
					{
						// Each assignee is resolved with its own Get-User call, and thus its own
						// session, and its Guid is compared with the user's; the first match
						// returns true.
						PSObject roleinfo = GetUserInfo(roleitem.Properties["RoleAssigneeName"].Value.ToString(), server);
						if (roleinfo != null && roleinfo.Properties["Guid"].Value.Equals(userobj.Properties["Guid"].Value))
						{
							return true;
						}

					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Returns the first Get-User result, or null when none comes back.
		/// </summary>
		private static PSObject GetUserInfo(string username, string server)
		{
			string cmd = "Invoke-Command -ScriptBlock {Get-User " + QuoteLiteral(username) + "}";
			Collection<PSObject> res = new Collection<PSObject>();
			runScript(cmd, server, out res);

			if (res.Count > 0)
			{
				return res[0];
			}
			return null;
		}



	}
}
