/*
 * Renders a toolbars div around its children, counting the visible Toolbar children to choose a
 * single, double or triple class and storing that count for ToolbarsCount. Only Toolbar children
 * are rendered; hidden ones are still written but are not counted.
 */
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  [ToolboxData("<{0}:ToolbarGroup runat=server></{0}:ToolbarGroup>")]
  public class ToolbarGroup : Control
  {

    /// <summary>
    /// Zero until Render runs; after that it holds the visible-toolbar count from the latest
    /// render.
    /// </summary>
    private int _toolbarsCnt;

    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public int ToolbarsCount
    {
      get { return _toolbarsCnt; }
    }


    protected override void Render(HtmlTextWriter writer)
    {
      int toolbarsCount = 0;

      foreach (Control control in Controls)
      {
        if (control is Toolbar)
        {
          if (!((Toolbar)control).Hidden)
            ++toolbarsCount;

        }
      }

      writer.Write(@"<div");

      if (ID != "")
        writer.Write(@" id=""" + ID + @"""");

      _toolbarsCnt = toolbarsCount;

      writer.Write(@" class=""toolbars");
      // A count of zero, or of more than three, adds no size class.
      switch (toolbarsCount)
      {
        case 1:
          writer.Write(@" single");
          break;
        case 2:
          writer.Write(@" double");
          break;
        case 3:
          writer.Write(@" triple");
          break;
      }
      writer.Write(@""">");

      // renderIndex counts only visible toolbars, so the last visible toolbar gets bottom-aligned.
      var renderIndex = 1;
      foreach (Control control in Controls)
      {
        if (control is Toolbar)
        {
          var toolbar = (Toolbar)control;
          // Example: toolbars A, hidden B, C and D give a count of 3; renderIndex reaches 3 only
          // at D, which becomes BottomAligned, and that setting stays on the control afterwards.
          if (toolbarsCount > 2 && toolbarsCount == renderIndex && !toolbar.Hidden)
          {
            toolbar.Alignment = Toolbar.Alignments.BottomAligned;
          }
          toolbar.RenderControl(writer);
          if (!toolbar.Hidden)
            renderIndex++;
        }
      }

      writer.Write(@"</div>");
    }
  }
}
