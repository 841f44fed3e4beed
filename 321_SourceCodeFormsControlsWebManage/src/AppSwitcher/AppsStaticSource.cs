/*
 * Wraps a static item array, which stays null until set.
 */
namespace SourceCode.Forms.Controls.Web.ManagementControlPack.AppSwitcher
{
	public class AppsStaticSource
	{
		public AppsStaticItem[] AppsStaticItems { get; set; }
	}
}
