/*
 * Writes its text inside a span whose class joins toolbar-label, firstItem when the label sits at
 * index 1 of its parent's collection, and CssClass; nothing beyond the base output is written when
 * the text is null or empty.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using System.Collections.Generic;
namespace SourceCode.Forms.Web.Controls
{
  [ToolboxData("<{0}:ToolbarLabel/>")]
  public class ToolbarLabel : Control
  {
    private string m_sText;
    public string Text { set { m_sText = value; } }
    public string CssClass { get; set; }

    protected override void Render(HtmlTextWriter writer)
    {
      base.Render(writer);
      if (string.IsNullOrEmpty(m_sText))
        return;

      using (Style lStyle = new Style())
      {
        List<string> css = new List<string> { "toolbar-label" };
        if (Parent.Controls.IndexOf(this) == 1)
          css.Add("firstItem");
        if (!string.IsNullOrEmpty(CssClass))
          css.Add(CssClass);

        lStyle.CssClass = string.Join(" ", css.ToArray());
        // EnterStyle opens a span carrying the joined class, and ExitStyle closes it after the
        // text.
        writer.EnterStyle(lStyle);
        writer.Write(m_sText);
        writer.ExitStyle(lStyle);
      }
      writer.Flush();
    }
  }
}
