namespace SourceCode.Forms.SmartObjects
{
    public partial class ServiceMethodLinksDialog
    {
        protected global::SourceCode.Forms.Web.Controls.PaneContainer ServiceMethodLinksDialogPC;
        protected global::SourceCode.Forms.Web.Controls.Pane ServiceMethodLinksPane;
        protected global::SourceCode.Forms.Web.Controls.Grid ServiceMethodLinksGrid;
        protected global::SourceCode.Forms.Web.Controls.FormField ServiceObjectMethodFrom;
        protected global::SourceCode.Forms.Web.Controls.FormField ServiceObjectLinkType;
        protected global::SourceCode.Forms.Web.Controls.FormField ServiceObjectMethodTo;
        protected global::SourceCode.Forms.Web.Controls.ToolbarButton AssignMethodMappingButton;
        protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider1;
        protected global::SourceCode.Forms.Web.Controls.ToolbarButton ClearMethodMappingButton;
        protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider2;
        protected global::SourceCode.Forms.Web.Controls.ToolbarButton ClearAllMethodMappingsButton;
    }
}
