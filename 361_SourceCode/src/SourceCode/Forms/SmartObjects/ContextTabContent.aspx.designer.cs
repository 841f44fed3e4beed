namespace SourceCode.Forms.SmartObjects
{
  public partial class ContextTabContent
  {
    protected global::System.Web.UI.HtmlControls.HtmlAnchor SmartObjectTreeRoot;
  }
}
