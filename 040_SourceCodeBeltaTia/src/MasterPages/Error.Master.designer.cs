namespace SourceCode.BeltaTia.MasterPages
{
  public partial class Error
  {
    /// <summary>
    /// head control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

    /// <summary>
    /// ErrorContentPlaceHolder control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder ErrorContentPlaceHolder;

    /// <summary>
    /// ErrorFooterPlaceHolder control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder ErrorFooterPlaceHolder;
  }
}
