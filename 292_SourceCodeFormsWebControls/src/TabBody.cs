/*
 * Wraps its child controls in a nested div frame of top, middle and bottom rows, each split into
 * left, centre and right pieces, and places the children inside the centre's scroll-wrapper div.
 * The outer div carries the tab-box-body class plus CssClass and, when the two-argument
 * constructor sets the shadow flag, with-shadow.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  /// <summary>
  ///   Simple TAB Body control 
  /// </summary>
  [ToolboxData("<{0}:TabBody runat=server></{0}:TabBody>")]
  public class TabBody : Control
  {
    private bool _shadow;

    public string CssClass { get; set; }


    public TabBody() { }


    public TabBody(string id)
    {
      this.ID = id;
    }


    public TabBody(string id, bool shadow)
    {
      this.ID = id;
      _shadow = shadow;
    }


    protected override void Render(HtmlTextWriter writer)
    {
      // A null CssClass formats as empty, so with neither value set the class attribute reads
      // "tab-box-body  " with trailing spaces.
      string shadowClass = (_shadow) ? "with-shadow" : string.Empty;

      writer.Write(@"<div" + (ID != string.Empty ? @" id=""" + ID + @"""" : string.Empty) +
                   string.Format(@" class=""tab-box-body {0} {1}"">", CssClass, shadowClass) +
                   @"<div class=""tab-box-body-t""><div class=""tab-box-body-t-l""></div><div class=""tab-box-body-t-c""></div><div class=""tab-box-body-t-r""></div></div><div class=""tab-box-body-m""><div class=""tab-box-body-m-l""></div><div class=""tab-box-body-m-c""><div class=""tab-box-body-wrapper""><div class=""scroll-wrapper"">");

      RenderChildren(writer);

      writer.Write(@"</div></div></div><div class=""tab-box-body-m-r""></div></div><div class=""tab-box-body-b""><div class=""tab-box-body-b-l""></div><div class=""tab-box-body-b-c""></div><div class=""tab-box-body-b-r""></div></div></div>");
    }
  }
}
