using System;

namespace SourceCode.Hosting.Client
{
	/// <summary>
	/// Client proxy for the server's license management service.
	/// </summary>
	public class LicenseManagementAPI : BaseAPI.BaseAPI
	{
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
