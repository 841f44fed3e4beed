/*
 * Renders its children inside a tab-content div and inner wrapper, adding the full class when no
 * TabInfo control sits beside it in its parent's control collection.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  /// <summary>
  ///   Simple TAB Content control 
  /// </summary>
  [ToolboxData("<{0}:TabContent runat=server></{0}:TabContent>")]
  public class TabContent : Control
  {

    public TabContent() { }


    public TabContent(string id)
    {
      this.ID = id;
    }


    protected override void Render(HtmlTextWriter writer)
    {
      // Parent must be set at render time; only direct siblings are scanned, and the first TabInfo
      // found ends the loop.
      var controlCollection = Parent.Controls;
      var tabInfoFound = false;

      for (int count = 0; count < controlCollection.Count; count++)
      {
        if (controlCollection[count] is TabInfo)
        {
          tabInfoFound = true;
          break;
        }
      }

      writer.Write(@"<div" + (ID != string.Empty ? @" id=""" + ID + @"""" : string.Empty) +
                   @" class=""tab-content");

      if (!tabInfoFound)
      {
        writer.Write(@" full");
      }

      writer.Write(@""">" +
                   @"<div class=""tab-content-wrapper"">");

      RenderChildren(writer);

      writer.Write(@"</div></div>");
    }
  }
}
