namespace SourceCode.Forms.SmartObjects
{
  public partial class EditMethodDialog
  {
    protected global::SourceCode.Forms.Web.Controls.PaneContainer ServiceMethodMappingDialogPC;
    protected global::SourceCode.Forms.Web.Controls.Pane ServiceMethodInputsPane;
    protected global::SourceCode.Forms.Web.Controls.Grid ServiceMethodMappingInputGrid;
    protected global::SourceCode.Forms.Web.Controls.FormField ServiceObjectMethodFF;
    protected global::SourceCode.Forms.Web.Controls.LookupBox ServiceObjectMethodLB;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton AssignMethodMappingButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider1;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton ClearMethodMappingButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider2;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton ClearAllMethodMappingsButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider3;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton MappingsAutoMapButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider4;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton CreateAllPropsButton;
    protected global::SourceCode.Forms.Web.Controls.Pane ServiceMethodReturnsPane;
    protected global::SourceCode.Forms.Web.Controls.Grid ServiceMethodMappingReturnGrid;
  }
}
