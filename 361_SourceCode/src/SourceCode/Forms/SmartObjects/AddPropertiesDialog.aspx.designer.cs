namespace SourceCode.Forms.SmartObjects
{
  public partial class AddPropertiesDialog
  {
    protected global::SourceCode.Forms.Web.Controls.Grid AddSmartObjectProperties;
    protected global::SourceCode.Forms.Web.Controls.ToolbarGroup SOPropertiesDialogToolbarGroup;
    protected global::SourceCode.Forms.Web.Controls.Toolbar SOPropertiesDialogToolbar;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton SOPropertiesDialogAddPropertyButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider1;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton SOPropertiesDialogEditPropertyButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider2;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton SOPropertiesDialogRemovePropertyButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider3;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton SOPropertiesDialogRemoveAllPropertiesButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider4;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton SOPropertiesDialogMovePropertyUpButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider5;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton SOPropertiesDialogMovePropertyDownButton;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox NewSOPropertyName;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox NewSOPropertyDescription;
    protected global::SourceCode.Forms.Web.Controls.Input.Checkbox NewSOPropertyKey;
    protected global::SourceCode.Forms.Web.Controls.Input.Checkbox NewSOPropertySmartBox;
    protected global::SourceCode.Forms.Web.Controls.Input.Checkbox NewSOPropertyRequired;
    protected global::SourceCode.Forms.Web.Controls.Input.Checkbox NewSOPropertyUnique;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox NewSOPropertyTimePrecision;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox NewSOPropertyDecimalPlaces;
    protected global::SourceCode.Forms.Web.Controls.Input.Checkbox NewSOPropertyConstantSize;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox NewSOPropertyMaxSize;
    protected global::SourceCode.Forms.Web.Controls.Input.Checkbox NewSOPropertyEncrypted;
    protected global::SourceCode.Forms.Web.Controls.Input.Checkbox NewSOPropertyIndexed;
  }
}
