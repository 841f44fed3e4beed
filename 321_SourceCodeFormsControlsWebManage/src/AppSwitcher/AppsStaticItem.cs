/*
 * Four plain strings describe one static entry; none is checked or defaulted.
 */
namespace SourceCode.Forms.Controls.Web.ManagementControlPack.AppSwitcher
{
	public class AppsStaticItem
	{
		public string Display { get; set; }
		public string Url { get; set; }
		public string IconClass { get; set; }
		public string ToolTip { get; set; }
	}
}
