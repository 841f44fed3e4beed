/*
 * Bundles a workspace source, a static source and a current-app string together.
 */
namespace SourceCode.Forms.Controls.Web.ManagementControlPack.AppSwitcher
{
	public class AppSwitcherConfig
	{
		public AppsWorkspaceSource AppsWorkspaceSource { get; set; }
		public AppsStaticSource AppsStaticSource { get; set; }
		public string CurrentApp { get; set; }
	}
}
