namespace SourceCode.Hosting.Client
{
	/// <summary>
	/// Names are case-insensitive keys for GetLicenseKeyItem and SetLicenseKeyItem.
	/// </summary>
	public enum LicenseKeyColumn
	{
		LicenseText, LicenseData, LicenseKey, HostName, HostPort, MachineCode
	}
}
