namespace SourceCode.Forms.AppStudio {

	public partial class StaticListCaptureTemplate {

		protected global::SourceCode.Forms.Web.Controls.ToolbarGroup PropertiesGridToolbarGroup;

		protected global::SourceCode.Forms.Web.Controls.Toolbar propsToolbar;

		protected global::SourceCode.Forms.Web.Controls.ToolbarLabel toolBarLabel;

		protected global::SourceCode.Forms.Web.Controls.ToolbarButton MovePropertyUpButton;

		protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider1;

		protected global::SourceCode.Forms.Web.Controls.ToolbarButton EditButton;

		protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider9;

		protected global::SourceCode.Forms.Web.Controls.ToolbarButton RemoveButton;
	}
}
