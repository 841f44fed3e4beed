/*
 * Server control that renders as an iframe at runtime, and in any other State as a span showing
 * the HTML-encoded Name; client behavior comes from the embedded script.
 */
using System;
using System.Web.UI;
using System.Drawing.Design;

using SourceCode.Forms.Controls.Web.SDK;

using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web
{
  [ClientScript("SourceCode.Forms.Controls.Web.MobileSimulator.MobileSimulator.js")]
  public class MobileSimulator : BaseControl
  {

    public MobileSimulator()
      : base("iframe")
    {
    }

    protected override void OnPreRender(EventArgs e)
    {
      // Return a span tag if in DeignMode.
      if (State != Shared.ControlState.Runtime)
        TagName = "SPAN";
    }

    protected override void RenderContents(HtmlTextWriter writer)
    {
      if (State != Shared.ControlState.Runtime)
      {
        // Outside runtime, a null or empty Name writes nothing, which leaves an empty span.
        if (!string.IsNullOrEmpty(Name))
          writer.WriteEncodedText(Name);
      }
    }
  }
}
