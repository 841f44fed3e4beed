/*
 * Lists the progress control's display modes, with Metro as the default.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
  public enum UsageMode
  {
    Metro = 0,
    /// <summary>
    /// Implicitly 1; design-time step previews are drawn only for Metro.
    /// </summary>
    Breadcrumb
  }
}
