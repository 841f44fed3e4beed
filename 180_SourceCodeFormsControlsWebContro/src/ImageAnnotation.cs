/*
 * Renders a server-side web control as a div whose opening tag gets a lowercase data-state
 * attribute, plus a newly generated GUID id when the state is Runtime. At Runtime its content
 * starts with an empty container div. In other states nothing is added before the base class
 * renders its children.
 */
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Text;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
  [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.ImageAnnotationType.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.ImageAnnotationWidget.js")]
  public class ImageAnnotation : ControlPackBase
  {
    public ImageAnnotation()
      : base("SFCImageAnnotation",
             "div")
    {

    }

    public string ControlName
    {
        get { return GetOption<string>("controlName", String.Empty); }
        set { SetOption("controlName", value, String.Empty); }
    }

    protected override void RenderAttributes(HtmlTextWriter writer)
    {
      ControlState state = State;

      // Starts with a space so the attribute text does not run into whatever the writer has
      // already emitted inside the tag.
      StringBuilder attributesStringBuilder = new StringBuilder(" ");

      attributesStringBuilder.AppendFormat("data-state='{0}'", state.ToString().ToLower());
      if (state == ControlState.Runtime)
      {
        // A new GUID is made on each render, so the id changes every time the control is rendered.
        attributesStringBuilder.AppendFormat(" id='{0}'", Guid.NewGuid().ToString());
      }

      writer.Write(attributesStringBuilder.ToString());

      // The custom attributes are written before the ones the base class adds.
      base.RenderAttributes(writer);
    }

    protected override void RenderChildren(HtmlTextWriter writer)
    {
      ControlState state = State;

      string htmlTemplate = GetHtmlTemplate(state);

      writer.Write(htmlTemplate);

      base.RenderChildren(writer);
    }

    private string GetHtmlTemplate(ControlState renderState)
    {
        // Stays empty for any state other than Runtime, so nothing extra is written.
        string htmlTemplate = "";

        if (renderState == ControlState.Runtime)
        {
            htmlTemplate = String.Format(@"<div class='imageAnnotation-container'></div>");
        }

        return htmlTemplate;
    }
  }
}
