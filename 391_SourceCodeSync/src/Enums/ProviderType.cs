namespace SourceCode.Sync.Enums
{
	/// <summary>
	/// Byte-backed and numbered explicitly; values may be stored, so append new types rather than
	/// renumbering.
	/// </summary>
	public enum ProviderType : byte
	{
		Unknown = 0,
		AzureAD = 1,
		SharePoint = 2,
		AD = 3,
		Legacy = 4,
		MSGraph = 5,
		SCIM = 6,
		/// <summary>
		/// Provider kinds the runtime and the identity ETL name, with no provider type row of
		/// their own in the store.
		/// </summary>
		PowerShell = 7,
		AzureDirectoryGraphAPI = 8,
		Dynamic = 9,
		Ldap = 10,
		Salesforce = 11,
		RestApi = 12
	}
}
