using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
  /// <summary>
  /// Internal use only! Custom drop down list.
  /// </summary>
  public class DropDownListInternal : DropDownList
  {

    private string _controlID = "";
    private string _watermarkText = "";
    private bool _showStyledDropDown = false;

    /// <summary>
    /// Gets or sets the control ID.
    /// </summary>
    /// <value>The control ID.</value>
    public string ControlID
    {
      get { return _controlID; }
      // Setting ControlID also sets ID, which keeps the two in step.
      set
      {
        ID = value;
        _controlID = value;
      }
    }


    /// <summary>
    /// Internal use only! Creates the drop down list.
    /// </summary>
    public DropDownListInternal() { }


    /// <summary>
    /// Internal use only! Creates the drop down list.
    /// </summary>
    /// <param name="showStyledDropDown">Controls whether it is rendered with styling.</param>
    /// <param name="watermarkText">Watermark text.</param>
    public DropDownListInternal(bool showStyledDropDown, string watermarkText)
    {
      _showStyledDropDown = showStyledDropDown;
      _watermarkText = watermarkText;
    }


    /// <summary>
    /// Gets the unique ID.
    /// </summary>
    /// <value>The unique ID.</value>
    public override string UniqueID
    {
      // UniqueID and ClientID both return ControlID, so the posted name and client id are exactly
      // what ControlID was set to, with no naming-container prefix.
      get { return _controlID; }
    }

    /// <summary>
    /// Gets the client ID.
    /// </summary>
    /// <value>The client ID.</value>
    public override string ClientID
    {
      get { return _controlID; }
    }



    /// <summary>
    /// Renders the control.
    /// </summary>
    /// <param name="writer"></param>
    public override void RenderControl(HtmlTextWriter writer)
    {
      // Unstyled, the list renders itself with its options.
      if (!_showStyledDropDown)
      {
        base.RenderControl(writer);
        return;
      }

      using (Literal lControl = new Literal())
      {
        // The literal takes the same id as this list.
        lControl.ID = _controlID;

        lControl.Text = @"<div class=""input-control select-box dropdown-box" +
                                 ((_watermarkText != "") ? @" watermark" : "") +
                                 ((Enabled == false) ? @" disabled" : "") +
                                 @""" style=""width:" + Width + @"""><div class=""input-control-body""><div class=""input-control-t""><div class=""input-control-t-l""></div><div class=""input-control-t-c""></div><div class=""input-control-t-r""></div></div><div class=""input-control-m""><div class=""input-control-m-l""></div><div class=""input-control-m-c""><div class=""input-control-wrapper""><a href=""javascript:;"" class=""input-control""  style=""overflow:hidden""><span>" +
                                 @"" + HttpUtility.HtmlEncode(_watermarkText) + @"</span></a></div></div><div class=""input-control-m-r""></div></div><div class=""input-control-b""><div class=""input-control-b-l""></div><div class=""input-control-b-c""></div><div class=""input-control-b-r""></div></div></div><div class=""input-control-buttons""><a href=""javascript:;"" class=""dropdown""><span><span>...</span></span></a></div></div>";


        lControl.RenderControl(writer);
      }
    }
  }

}
