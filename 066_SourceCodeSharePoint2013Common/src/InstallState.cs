/*
 * Result of comparing a catalog app's version with the deployed version.
 */
namespace SourceCode.SharePoint2013.Common
{
	public enum InstallState
	{
		NotInstalled,
		SameInstalled,
		OlderInstalled,
		NewerInstalled
	}
}
