/// <summary>
/// WorkspaceHelp_WorkspaceHelp class.
/// </summary>
/// <remarks>
/// Auto-generated class.
/// </remarks>
public partial class WorkspaceHelp_WorkspaceHelp
{
    /// <summary>
    /// form1 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
