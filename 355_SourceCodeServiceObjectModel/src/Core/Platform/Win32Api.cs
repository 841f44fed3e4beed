/*
 * Gathers details about the running Windows environment: whether the process is in a remote
 * desktop session, the identity of the current thread, and host names taken from the coordinator
 * setting or from DNS. Most helpers turn failures into fallback values, but GetHostIpAndName
 * throws when no coordinator is set, and GetLocalHostName lets DNS errors through.
 */
using System;
using System.Runtime.InteropServices; 
using System.Security.Principal;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;

namespace SourceCode.ServiceObjectModel.Core.Platform
{
	/// <summary>
	/// Summary description for Win32Api.
	/// </summary>
	public class Win32Api
	{

		#region Remote Session test

		[DllImport("user32.dll")]
		private static extern int GetSystemMetrics(int Index);
		private const int SM_REMOTESESSION = 0x1000; //if this is nonzero, we are running under terminal services 

		/// <summary>
		/// returns true if remote session is active
		/// </summary>
		/// <returns></returns>
		public static bool IsRemoteSession()
		{
			try
			{
				// GetSystemMetrics returns nonzero under a Remote Desktop session and 0 on the
				// console; a failed native call falls to the catch and gives false.
				return GetSystemMetrics(SM_REMOTESESSION)>0;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Gets the current userid of the executing thread.
		/// </summary>
		/// <returns></returns>
		public static string GetCurrentUser()
		{
			string username = "";
			
			try
			{
				username = WindowsIdentity.GetCurrent().Name.ToString();
			}
			catch(Exception e)
			{
				username = "<unknown:" + e.Message + ">";
			}
			return username;
		}

		/// <summary>
		/// You only need to specify the HostName if you want to override what's in the registry
		/// </summary>
		public class ComputerData
		{
			public string HostName;
			public string FQDName;
		}	

		public static ComputerData GetHostIpAndName()
		{
			ComputerData compData = new ComputerData();

			// We're still Storing a local server setting eg: When sitting over a vpn its prefered to host callback 
			// using the fqdn of the server so use registry
			string sCoordinator = SourceCode.ServiceObjectModel.Core.Configuration.Registry.Coordinator();
			if (sCoordinator == null) 
			{
				sCoordinator = "";
			}

			// A whitespace-only setting counts as unset and throws; FQDName is never filled here,
			// so it stays null.
			if (!string.IsNullOrEmpty(sCoordinator.Trim()))
			{
				compData.HostName = sCoordinator;
			}
			else
			{
				throw new Exception("Default K2 connect Server not set");				
			}

			
			return compData;
		}


		public static ComputerData GetLocalHostName()
		{
			return new ComputerData{
                                    HostName = System.Net.Dns.GetHostName(), 
                                    FQDName = System.Net.Dns.GetHostByName("localhost").HostName
                                    };


		}


		public static ComputerData GetHostByName(string name)
		{ 
			ComputerData compData = new ComputerData();
			compData.HostName = "";
			compData.FQDName = "";

			try
			{
				// Both fields get the same resolved host name from two separate lookups; a failure
				// leaves any field not yet set as an empty string, and no exception escapes.
				compData.HostName = System.Net.Dns.GetHostByName(name).HostName;
				compData.FQDName =  System.Net.Dns.GetHostByName(name).HostName;
			}
			catch
			{

			}
			return compData;
		}
	}
}
