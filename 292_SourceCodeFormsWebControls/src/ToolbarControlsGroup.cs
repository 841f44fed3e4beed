/*
 * Renders its children inside a toolbar-controls-group div, with an id when ID is non-empty and,
 * ahead of the children, a label div when Label is non-empty.
 */
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  [ToolboxData("<{0}:ToolbarControlsGroup runat=server></{0}:ToolbarControlsGroup>")]
  public class ToolbarControlsGroup : Control
  {

    private string _label = "";

    [Bindable(true)]
    [Category("Appearance")]
    [DefaultValue("")]
    [Localizable(true)]
    public string Label
    {
      set { _label = value; }
      get { return _label; }
    }


    protected override void Render(HtmlTextWriter writer)
    {
      writer.Write(@"<div class=""toolbar-controls-group""");

      if (ID != "")
        writer.Write(@" id=""" + ID + @"""");

      writer.Write(@">");


      // Label defaults to empty, so no label div is written unless one is set.
      if (Label != "")
        writer.Write(@"<div class=""toolbar-controls-group-label"">" + Label + "</div>");

      RenderChildren(writer);

      writer.Write(@"</div>");
    }
  }
}
