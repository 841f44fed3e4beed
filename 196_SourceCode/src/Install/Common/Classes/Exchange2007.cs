/*
 * Queries and changes Exchange configuration by running Exchange management cmdlets in a local
 * runspace that has the Exchange admin snap-in loaded. Each public lookup method wraps a private
 * one that builds a cmdlet or script, runs it through one of two runScript overloads, and parses
 * the text output, returning an empty result on any exception. HasImpersonationPermissions returns
 * the RightHolder entries a user still lacks on a server, and AddImpersonationPermissions grants
 * whatever RightHolder list it is given, one permission per cmdlet call.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using SourceCode.Install.Common.Classes;
using System.DirectoryServices.AccountManagement;
using System.Security;

namespace SourceCode.Install.Common.Classes
{
	public class Exchange2007
	{
		/// <summary>
		/// Wraps the value in single quotes and doubles every single-quote-like character, so
		/// PowerShell reads it as one literal string; for example it's becomes 'it''s', and null
		/// becomes ''.
		/// </summary>
		static string QuoteLiteral(string value)
		{
			return "'" + Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
		}

		/// <summary>
		/// Returns raw PSObjects, which the permission methods need for property access, while the
		/// Command overload below returns flattened strings.
		/// </summary>
		static Collection<PSObject> runScript(string cmd)
		{
			Runspace runspace = RunspaceFactory.CreateRunspace();
			PowerShell powershell = PowerShell.Create();
			PSCommand command = new PSCommand();

			command.AddCommand("Add-PSSnapIn");
			command.AddParameter("Name", "Microsoft.Exchange.Management.PowerShell.Admin");

			powershell.Commands = command;

			runspace.Open();
			powershell.Runspace = runspace;
			powershell.Invoke();

			string snapinErrorMessage = string.Empty;
			// Any error text from loading the snap-in is concatenated and thrown before the
			// caller's script runs.
			foreach (ErrorRecord error in powershell.Streams.Error)
			{
				snapinErrorMessage += error.Exception.Message;
			}
			if (!string.IsNullOrEmpty(snapinErrorMessage))
			{
				throw new Exception(snapinErrorMessage);
			}
			PowerShell ps = PowerShell.Create();
			// The script is appended to the same PSCommand that still holds Add-PSSnapIn, so this
			// second invocation runs the snap-in load again and then the script, in the same
			// runspace.
			command.AddScript(cmd);

			ps.Commands = command;
			ps.Runspace = runspace;

			Collection<PSObject> results = ps.Invoke();

			runspace.Close();
			return results;
		}

		static List<string> runScript(Command cmd)
		{
			// Loads the snap-in through a RunspaceConfiguration and runs a single Command in a
			// pipeline.
			RunspaceConfiguration arrc = RunspaceConfiguration.Create();
			PSSnapInException pe;

			try
			{
				arrc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out pe);

				if (pe != null)
				{
					throw new PSSnapInException(pe.Message);
				}
			}
			catch{;}

			Runspace runspace = RunspaceFactory.CreateRunspace(arrc);
			runspace.Open();

		   Pipeline pipeline = runspace.CreatePipeline();
		   pipeline.Commands.Add(cmd);

		   Collection<PSObject> results = pipeline.Invoke();

		   List<string> toReturn = new List<string>();
		   foreach (var strg in results)
		   {
			   // Each result is reduced to its ToString text with CRLF pairs stripped, so
			   // formatted output spanning lines becomes one string.
			   toReturn.Add(strg.ToString().Replace("\r\n", string.Empty));
		   }
		   runspace.Close();
		   return toReturn;
		}

		public static List<string> GetStorageGroup(string server, string domainController)
		{
			try
			{
				return getStorageGroup(server, domainController);
			}
			catch
			{
				return new List<string>();
			}
		}

		static List<string> getStorageGroup(string server, string domainController)
		{
		   Command cmd = new Command("Get-StorageGroup");
		   cmd.Parameters.Add("Server", server);
		   cmd.Parameters.Add("DomainController", domainController);
		   // Storage groups from the given server are listed, including pre-2007 ones, queried
		   // against the named domain controller.
		   cmd.Parameters.Add("IncludePreExchange2007", true);

		   return runScript(cmd);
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

		static List<string> getMailboxDatabase(string storageGroup, string domainController)
		{
			// The true argument makes the command text a script; the storage group is wrapped in
			// wildcards before quoting, so SG1 becomes '*SG1*' for the -like filter.
			Command cmd = new Command("Get-MailboxDatabase | Where {$_.StorageGroup -like " + QuoteLiteral("*" + storageGroup + "*") + "}", true);
			cmd.Parameters.Add("DomainController", domainController);
			return runScript(cmd);
		}

		public static string GetWebServiceVirtualDirectory()
		{
			try
			{
				List<string> list = getWebServiceVirtualDirectory();
				if (list.Count > 0)
				{
					string value = list[0].ToString();
					// Select output prints as @{InternalUrl=value}, so taking the text after the
					// first '=' and dropping '}' leaves only the URL of the first directory.
					return value.Substring(value.IndexOf('=') + 1).Replace("}", String.Empty);
				}

				return String.Empty;
			}
			catch
			{
				return String.Empty;
			}
		}

		static List<string> getWebServiceVirtualDirectory()
		{
			Command cmd = new Command("Get-WebServicesVirtualDirectory | select InternalUrl", true);

			return runScript(cmd);
		}

		public static Dictionary<string, Exchange.ExchangeVersion> GetMailServers(string domain)
		{
			try
			{
				SC_Trace.WriteIndent("Getting mail servers for " + domain + "...");
				List<string> list = getMailServers(domain);
				Dictionary<string, Exchange.ExchangeVersion> servers = new Dictionary<string, Exchange.ExchangeVersion>();

				if (list.Count > 0)
				{
					foreach (var item in list)
					{
						// From @{Name=MBX01} this keeps MBX01; if the domain corp.local is not
						// already in it, it becomes MBX01.corp.local, and the key is lower-cased.
						string value = item.Substring(item.IndexOf('=') + 1).Replace("}", String.Empty);
						if (!value.ToLower().Contains(domain.ToLower()))
							value += "." + domain;

						// A repeated server name makes Add throw, which the catch below turns into
						// an empty dictionary.
						servers.Add(value.ToLower(), Exchange.ExchangeVersion.EXCH2007);
					}
				}

				SC_Trace.WriteUnindent("Finished getting mail servers.");
				return servers;
			}
			catch
			{
				SC_Trace.WriteUnindent("Finished getting mail servers.");
				return new Dictionary<string, Exchange.ExchangeVersion>();
			}
		}

		static List<string> getMailServers(string domain)
		{
			try
			{
				// Only servers whose ServerRole matches *MailBox* are kept, and only their Name is
				// selected.
				Command cmd = new Command("Get-ExchangeServer | Where {$_.ServerRole -like \"*MailBox*\"} | Select Name", true);
				SC_Trace.Write("Command: " + cmd.CommandText);
				return runScript(cmd);
			}
			catch
			{
				return new List<string>();
			}

		}

		/// <summary>
		/// Starts with five required rights and removes each one found among the user's existing AD
		/// permissions on the server object, so an empty list means nothing is missing.
		/// </summary>
		public static List<RightHolder> HasImpersonationPermissions(string server, string user)
		{
			List<string> needToHaveRights = new List<string>();
			needToHaveRights.Add("AccessRights|GenericAll|Descendents");
			needToHaveRights.Add("ExtendedRight|ms-Exch-EPI-Impersonation");
			needToHaveRights.Add("ExtendedRight|ms-Exch-EPI-May-Impersonate");
			needToHaveRights.Add("ExtendedRights|Send-As");
			needToHaveRights.Add("ExtendedRights|Receive-As");

			List<RightHolder> rights = new List<RightHolder>();
			foreach (string item in needToHaveRights)
			{
				rights.Add(new RightHolder(item));
			}
			
			// Reads the permission entries the user holds on the server's AD object, looking the
			// server up by distinguished name and the user by identity.
			Collection<PSObject> results = runScript(
				"Invoke-Command -ScriptBlock  {" +
							"Get-ADPermission -Identity (Get-ExchangeServer -Identity " + QuoteLiteral(server) + ").DistinguishedName " +
							"-User (Get-User " + QuoteLiteral(user) + ").Identity" + 
				"}"
				);

			foreach (PSObject item in results)
			{
				List<string> itemRights = new List<string>();
				// Extended rights contribute their named rights, such as Send-As, and GenericAll
				// contributes its own name; other access rights are ignored.
				foreach (System.DirectoryServices.ActiveDirectoryRights rightType in item.Properties["AccessRights"].Value as System.DirectoryServices.ActiveDirectoryRights[])
				{
					if (rightType == System.DirectoryServices.ActiveDirectoryRights.ExtendedRight)
					{
						object[] extendedRights = item.Properties["ExtendedRights"].Value as object[];
						foreach (object right in extendedRights)
						{
							itemRights.Add(right.ToString());
						}
					}
					else if (rightType == System.DirectoryServices.ActiveDirectoryRights.GenericAll)
					{
						itemRights.Add(System.DirectoryServices.ActiveDirectoryRights.GenericAll.ToString());

					}
				}
				// A required right with an inheritance type is satisfied only by an entry with
				// that same inheritance type string.
				string InheritanceType = item.Properties["InheritanceType"].Value.ToString();
				// run through the list of rights to determine what we already have
				// remove these from the list until we have nothing left to assign
				for (int i = 0; i < rights.Count; i++)
				{
					foreach (var action in itemRights)
					{
						if (rights[i].HasPermission(action))
						{
							if (!string.IsNullOrEmpty(rights[i].InheritenceType))
							{
								if (rights[i].InheritenceType.Equals(InheritanceType))
								{
									// After RemoveAt the next required right shifts into index i,
									// so i is stepped back to examine it on the next loop pass.
									rights.RemoveAt(i);
									i--;
									break;
								}
							}
							else
							{
								rights.RemoveAt(i);
								i--;
								break;
							}
						}
					}
				}
			}

			return rights;
		}

		/// <summary>
		/// Issues one Add-ADPermission call per permission; on the first failure it returns false,
		/// leaving any earlier grants in place.
		/// </summary>
		public static bool AddImpersonationPermissions(string server, string user, List<RightHolder> rights)
		{
			try
			{
			   string cmd ="Invoke-Command -ScriptBlock  {" +
						  "Add-ADPermission -Identity (Get-ExchangeServer -identity " + QuoteLiteral(server) + ").DistinguishedName " +
						  "-User (Get-User " + QuoteLiteral(user) + ").Identity";

			   foreach (RightHolder right in rights)
			   {
					foreach (string item in right.Permissions)
					{
						// For example the Send-As holder yields the parameter text -ExtendedRights
						// Send-As, and GenericAll also gets -InheritanceType Descendents.
						string sub = cmd + " -" + right.Name + " " + item;
						if (!String.IsNullOrEmpty(right.InheritenceType))
						{
							sub += " -InheritanceType " + right.InheritenceType;
						}
						sub += "}";

						runScript(sub);
					}
			   }
			}
			catch{ return false; }

			return true;
		}
	}

	// class defines:
	//    access rights: IEnumerable<string>
	//    inheritence type: string
	public class RightHolder
	{
		/// <summary>
		/// Parses name|permissions[|inheritance]; AccessRights|GenericAll|Descendents gives Name
		/// AccessRights, Permissions [GenericAll] and InheritenceType Descendents, while a two-part
		/// string leaves InheritenceType null.
		/// </summary>
		public RightHolder(string rightString)
		{
			string[] values = rightString.Split('|');

			Name = values[0];
			// Split with no arguments splits on whitespace, so several space-separated permissions
			// can share one entry.
			Permissions = values[1].Split();
			if (values.Length > 2)
			{
				InheritenceType = values[2];
			}
			else
			{
				InheritenceType = null;
			}
		}

		/// <summary>
		/// The match ignores case, so genericall still satisfies GenericAll.
		/// </summary>
		public bool HasPermission(string requiredPermission)
		{
			foreach (string right in Permissions)
			{
				if (right.Equals(requiredPermission, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public string GetPermissionString()
		{
			string permissionString = string.Empty;
			foreach (string right in Permissions)
			{
				permissionString += right + ";";
			}
			// Joins the permissions with semicolons, so [A, B] gives A;B.
			return permissionString.Trim(';');
		}

		public string Name;
		public string[] Permissions;
		public string InheritenceType;
	}
}
