/*
 * Holds six strings with no defaults or checks; each stays null until set, and nothing here ties
 * them together.
 */
namespace SourceCode.Forms.Controls.Web.ManagementControlPack.AppSwitcher
{
	public class AppsWorkspaceSource
	{
		public string SmartObjectId { get; set; }
		public string SmartObjectMethod { get; set; }
		public string IconProperty { get; set; }
		public string SchemeIDProperty { get; set; }
		public string DisplayProperty { get; set; }
		public string ToolTipProperty { get; set; }
	}
}
