/*
 * Fixed item names accepted when validating security label and credential-cache item names.
 */
namespace SourceCode.Hosting.Client
{
	public enum SecurityLabelColumn
	{
		AuthSecurityProviderID, AuthInit, RoleSecurityProviderID, RoleInit
	}
	public enum SecurityCredentialCacheColumn
	{
		ExtraData, AllowCaching
	}
}
