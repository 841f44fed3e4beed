using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.Hosting.Client
{
	/// <summary>
	/// Client proxy for the server's license management service.
	/// </summary>
	public class LicenseManagementAPI : BaseAPI.BaseAPI
	{
		private const string SERVERQUALIFIEDNAME = "SourceCode.Hosting.Servers.LicenseManagement";

		/// <summary>
		/// Adds a licence key for the host server; the server checks it and answers its machine code.
		/// </summary>
		public string AddLicenseKey(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode)
		{
			return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "AddLicenseKey", licenseText, licenseData, licenseKey, hostName, hostPort, machineCode);
		}

		public void RemoveLicenseKey(string licenseID)
		{
			RemoteSessionCall(SERVERQUALIFIEDNAME, "RemoveLicenseKey", licenseID);
		}

		/// <summary>
		/// The licence keys with what each licenses, as the server validates them.
		/// </summary>
		public DataTable GetLicenseKeysTable()
		{
			return (DataTable)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetLicenseKeysTable");
		}

		public Dictionary<string, string> GetLicenseProductsWithServerKeys()
		{
			return (Dictionary<string, string>)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetLicenseProductsWithServerKeys");
		}

		public string GetServerKey()
		{
			return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServerKey");
		}

		public void ResetValidationCount(string licenseKey)
		{
			RemoteSessionCall(SERVERQUALIFIEDNAME, "ResetValidationCount", licenseKey);
		}

		#region Private/Internal Methods

		/// <summary>
		/// Accepts only names of LicenseKeyColumn members, compared without regard to case; the
		/// server puts the name into its SQL text as a column name.
		/// </summary>
		internal static void ValidateLicenseKeyItem(string itemName)
		{
			try
			{
				Enum.Parse(typeof(LicenseKeyColumn), itemName, true);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(string.Format("'{0}' is not a license key item.", itemName), ex);
			}
		}

		#endregion
	}
}
