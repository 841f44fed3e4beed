/*
 * Holds command identifier constants for the package's composer window.
 */
namespace Vsip.ServiceObjectModelStudio 
{
	static class PkgCmdIDList
	{
		public const uint cmdidiNetComposerWnd = 0x6450;
	}
};
