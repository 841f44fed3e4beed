/*
 * Finds the account that owns the current process through the WMI Win32_Process GetOwner method
 * and caches its user and domain in static fields. If the query returns nothing or GetOwner
 * reports failure, it falls back to the Environment user and domain. Username and Domain stay null
 * until Initialize has run.
 */
using System;
using SourceCode.Management.SnapIns.Common;
using System.Diagnostics;
using System.Management;

namespace SourceCode.Management.SnapIns.K2Management
{
	public class UserManager
	{
		private static string _username;
		private static string _domain;

		public static void Initialize()
		{
			WMIHelper wmiHelper = new WMIHelper(@"root\cimv2");
			using (ManagementObject managementObject = wmiHelper.ExecuteQuerySingle(string.Format("SELECT * FROM Win32_Process WHERE ProcessID = '{0}'", Process.GetCurrentProcess().Id)))
			{
				if (managementObject != null)
				{
					// GetOwner fills its two out parameters in order: user name into slot 0 and
					// domain into slot 1.
					var objectArray = new object[2];
					var result = 1;

					result = Convert.ToInt32(managementObject.InvokeMethod("GetOwner", objectArray));
					// A return code of 0 means success. Any other code falls through to the
					// Environment values below.
					if (0 == result)
					{
						_username = objectArray[0].ToString();
						_domain = objectArray[1].ToString();
						return;
					}
				}
			}

			_username = System.Environment.UserName;
			_domain = System.Environment.UserDomainName;
		}

		public static string Username
		{
			get { return _username; }
		}

		public static string Domain
		{
			get { return _domain; }
		}
	}
}
