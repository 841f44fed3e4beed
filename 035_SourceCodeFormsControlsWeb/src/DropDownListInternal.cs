/*
 * Renders a drop-down list either as the standard select element or, when the styled flag is set,
 * as fixed div-based markup that shows only the watermark text. UniqueID and ClientID both return
 * the ControlID value, which is empty until it is set, and the styled markup reuses it through a
 * literal control.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// align with rendering implementation in forms calculator control
  /// </summary>
  public class DropDownListInternal : DropDownList, IControlInternal
  {
    /// <summary>
    /// Returned as both UniqueID and ClientID, so the rendered name and id come from here rather
    /// than from the page's naming hierarchy.
    /// </summary>
    private string _controlID = "";
    private bool _showStyledDropDown;

    private string _watermarkText = "";

    public DropDownListInternal()
    {
    }

    /// <summary>
    /// The parameterless constructor leaves the styled flag false, so only this overload can switch
    /// rendering to the styled markup.
    /// </summary>
    public DropDownListInternal(bool showStyledDropDown, string watermarkText)
    {
      _showStyledDropDown = showStyledDropDown;
      _watermarkText = watermarkText;
    }

    public string ControlID
    {
      get { return _controlID; }
      set
      {
        ID = value;
        _controlID = value;
      }
    }

    public override string UniqueID => _controlID;

    public override string ClientID => _controlID;

    public override void RenderControl(HtmlTextWriter writer)
    {
      // In styled mode the base select is not rendered, so list items do not appear in this
      // markup.
      if (_showStyledDropDown)
        using (var literal = new LiteralInternal())
        {
          literal.ControlID = _controlID;
          // Class list example: watermark "Choose", disabled, CssClass "wide" gives "input-control
          // select-box dropdown-box watermark disabled wide". A null watermark also differs from
          // "" and so adds the watermark class.
          literal.Text = @"<div class=""input-control select-box dropdown-box" +
                         (_watermarkText != "" ? " watermark" : "") +
                         (!Enabled ? " disabled" : "") +
                         (!string.IsNullOrEmpty(CssClass) ? " " + HttpUtility.HtmlEncode(CssClass) : "") +
                         @""" style=""width:" + Width + @"""><div class=""styling-outer-wrapper""><div class=""input-control-body styling-left""><div class=""input-control-t""><div class=""input-control-t-l""></div><div class=""input-control-t-c""></div><div class=""input-control-t-r""></div></div><div class=""input-control-m""><div class=""input-control-m-l""></div><div class=""input-control-m-c styling-inner-wrapper""><div class=""input-control-wrapper""><a href=""javascript:;"" class=""input-control styling-font"" tabindex=""" + TabIndex +
                         @""" style=""overflow:hidden""><span class=""styling-font"">" + HttpUtility.HtmlEncode(_watermarkText) +
                         @"</span></a></div></div><div class=""input-control-m-r""></div></div><div class=""input-control-b""><div class=""input-control-b-l""></div><div class=""input-control-b-c""></div><div class=""input-control-b-r""></div></div></div><div class=""input-control-buttons styling-right styling-inner-wrapper""><a href=""javascript:;"" class=""dropdown border-left-only""><span><span>...</span></span></a></div></div></div>";
          literal.RenderControl(writer);
        }
      else
        base.RenderControl(writer);
    }
  }
}
