/*
 * Holds a constant string key for the last package folder setting.
 */
namespace SourceCode.Management.SnapIns.Common
{
	public class DataStoreConstants
	{
		public const string LastPackageFolder = "lastpackagefolder";
	}
}
