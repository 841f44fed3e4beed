namespace SourceCode.Forms.SmartObjects
{
  public partial class ParameterDialog
  {
    protected global::SourceCode.Forms.Web.Controls.Panel ParameterDialogPanel;
    protected global::SourceCode.Forms.Web.Controls.FormField ParameterNameFF;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox ParameterName;
    protected global::SourceCode.Forms.Web.Controls.Input.HiddenField ParameterSystemName;
    protected global::SourceCode.Forms.Web.Controls.FormField ParameterDescFF;
    protected global::SourceCode.Forms.Web.Controls.Input.TextArea ParameterDesc;
    protected global::SourceCode.Forms.Web.Controls.FormField ParameterTypeFF;
  }
}
