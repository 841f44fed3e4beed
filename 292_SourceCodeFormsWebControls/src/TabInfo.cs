/*
 * Renders its child controls inside a tab-info div and an inner tab-info-wrapper div, with an id
 * attribute when ID is non-empty; TabContent looks for this type among its siblings.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  /// <summary>
  ///   Simple TAB Information control 
  /// </summary>
  [ToolboxData("<{0}:TabInfo runat=server></{0}:TabInfo>")]
  public class TabInfo : Control
  {

    public TabInfo() { }


    public TabInfo(string id)
    {
      this.ID = id;
    }


    protected override void Render(HtmlTextWriter writer)
    {
      writer.Write(@"<div" + (ID != string.Empty ? @" id=""" + ID + @"""" : string.Empty) +
                   @" class=""tab-info""><div class=""tab-info-wrapper"">");

      RenderChildren(writer);

      writer.Write(@"</div></div>");
    }
  }
}
