/*
 * Renders a picker input as the Text of a Literal. RenderControl writes markup into a private
 * StringWriter, stores the result in Text, and then lets the base Literal output it. The hidden
 * SVG sprite sheet is written to the real writer first, so it comes before the picker markup.
 * Helpers write the styled three-row frame, the editable area and its watermark, and the image
 * buttons, all reading settings from ParentPicker. When the parent is a runtime search modal
 * picker, extra wrapping and an add button are written, the resolve and search buttons are left
 * out, and ParentPicker.MaxRows is forced to 3.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Xml;
using SourceCode.Forms.Controls.Web.Shared;
using Resources = SourceCode.Forms.Controls.Web.Properties.PickerRuntimeSearch;

using IO = System.IO;
using System.Resources;
using SourceCode.Forms.Controls.Web.Utilities;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.Controls.Web.Picker
{
  public class PickerTextBox : Literal, IControlInternal
  {
    private string _controlID = "";
    /// <summary>
    /// Setting ControlID also sets ID, and the two overrides below return the raw value. The id
    /// attribute written in RenderControl therefore matches what ClientID and UniqueID report, with
    /// no naming-container prefix.
    /// </summary>
    public string ControlID { get { return _controlID; } set { this.ID = value; _controlID = value; } }
    public bool IsEnabled { get; set; }
    public Picker ParentPicker { get; set; }
    public short TabIndex { get; set; }
    public override string UniqueID { get { return _controlID; } }
    public override string ClientID { get { return _controlID; } }
    /// <summary>
    /// IsEnabled starts true, so a new instance renders as enabled unless changed.
    /// </summary>
    public PickerTextBox(Picker parent)
    {
      ParentPicker = parent;
      this.IsEnabled = true;
    }

    public override void RenderControl(HtmlTextWriter writer)
    {
      var p = ParentPicker;
      using (var externalWriter = new IO.StringWriter())
      using (var iWriter = new HtmlTextWriter(externalWriter))
      {
        // In modal mode this div stays open across the picker div. It is closed by the extra
        // RenderEndTag near the end of RenderControl.
        if (p.IsRuntimeSearchModalPicker)
        {
          iWriter.AddAttribute("class", "ps-choice-wrapper");
          iWriter.RenderBeginTag("div");
          {
            iWriter.AddAttribute("class", "ps-choice-button");
            iWriter.RenderBeginTag("div");
            {
              RenderAddButton(iWriter);
            }
            iWriter.RenderEndTag();
          }
        }

        // The sprite sheet goes to the outer writer at once, not to iWriter, so it is output
        // before the Literal text.
        var img = getSvgResource();
        img.RenderControl(writer);

        iWriter.AddAttribute("id", ControlID);
        iWriter.AddAttribute("class", "picker");
        var sb = new StringBuilder();
        // Width and hiding are written inline only in the designer state; in other states these
        // styles are left out.
        if (p.CurrentState == ControlState.Designer)
        {
          sb.AppendFormat("width:{0};", p.Width.ToString());
          if (!p.IsVisible) { sb.Append("display: none;"); }
        }
        // The style attribute is added only when something was appended, so an empty style="" is
        // never written.
        if (sb.Length > 0) { iWriter.AddAttribute("style", sb.ToString()); }

        #region Menu Config Property Switching
        iWriter.AddAttribute("data-MenuResource_SearchText", Resources.MenuResource_SearchText);
        iWriter.AddAttribute("data-MenuResource_SearchDescription", Resources.MenuResource_SearchDescription);
        iWriter.AddAttribute("data-MenuResource_NoMatchText", Resources.MenuResource_NoMatchText);
        iWriter.AddAttribute("data-MenuResource_NoMatchDescription", Resources.MenuResource_NoMatchDescription);
        iWriter.AddAttribute("data-MenuResource_RemoveText", Resources.MenuResource_RemoveText);
        iWriter.AddAttribute("data-MenuResource_RemoveDescription", Resources.MenuResource_RemoveDescription);

        iWriter.AddAttribute("data-noMultiValidationMessage", Resources.noMultiValidationMessage);
        iWriter.AddAttribute("data-unresolvedElementValidationMessage", Resources.unresolvedElementValidationMessage);
        iWriter.AddAttribute("data-ajaxExecutionFailedValidationMessage", Resources.ajaxExecutionFailedValidationMessage);
        #endregion
        // The attributes queued above are attached to this div.
        iWriter.RenderBeginTag("div");
        RenderTextBox(iWriter);
        // This closes the modal-only wrapper. Tags then balance: in modal mode two divs are closed
        // here, in normal mode one.
        if (p.IsRuntimeSearchModalPicker)
        {
          iWriter.RenderEndTag();
        }
        iWriter.RenderEndTag();
        // Text is replaced on every render, so repeated renders do not pile up markup.
        this.Text = externalWriter.ToString();
      }
      base.RenderControl(writer);
    }

    private void RenderTextBox(HtmlTextWriter hr)
    {
      var p = ParentPicker;
      var title = p.Tooltip;
      // Modal mode overwrites ParentPicker.MaxRows with 3. Later reads in this render, and any
      // after it, see 3, which turns on the height styles guarded by MaxRows > 1.
      if (p.IsRuntimeSearchModalPicker)
      {
        hr.AddAttribute("class", "input-control select-box picker-input hide-buttons");
        p.MaxRows = 3;
        hr.AddAttribute("data-maxrows", "3");
      }
      else

      {
        // One false enable flag adds " disabled", and one true read-only flag adds " read-only".
        // For example, IsEnabled true with IsParentEnabled false gives the " disabled" class.
        hr.AddAttribute("class", "input-control select-box lookup-box picker-input double-buttons" + (p.IsEnabled && p.IsParentEnabled ? "" : " disabled") +
          (!p.IsReadOnly && !p.IsParentReadOnly ? "" : " read-only"));
        hr.AddAttribute("data-maxrows", p.MaxRows.ToString());
      }

      // A null or empty tooltip writes no title attribute.
      if (title != null && title != "")
      {
        hr.AddAttribute("title", title);
      }

      hr.RenderBeginTag("div");// separator
      {
        hr.AddAttribute("class", "styling-outer-wrapper");
        // The height is the parent's Height.Value minus 2, with a px suffix. For example, 30 gives
        // "height: 28px".
        hr.AddAttribute("style", string.Format("height: {0}px", p.Height.Value - 2.0));
        hr.RenderBeginTag("div");//center styling
        {
          hr.AddAttribute("class", "input-control-body styling-left styling-inner-wrapper style-aware");
          hr.RenderBeginTag("div");//left center right stirling
          {
            //top
            RenderPlaceholders(hr, "t");
            //middle
            RenderPlaceholders(hr, "m", w =>
            {
              // In modal mode the watermark is written before the editable area; otherwise it is
              // written after it.
              hr.AddAttribute("class", "input-control-wrapper");
              hr.RenderBeginTag("div");
              #region show hint area
              if (ParentPicker.IsRuntimeSearchModalPicker)
              {
                hr.AddAttribute("class", "input-control-watermark");
                hr.AddAttribute("style", "display: block");
                hr.RenderBeginTag("div");//wattermark
                hr.Write(p.WaterMarkText);
                hr.RenderEndTag();
              }
              #endregion
              hr.AddAttribute("role", "textbox");
              hr.AddAttribute("contenteditable", "true");
              hr.AddAttribute("class", "editable-area input-control styling-font");
              // Modal mode takes the editable area out of the tab order; otherwise the picker's
              // TabIndex is used.
              if (ParentPicker.IsRuntimeSearchModalPicker)
              { hr.AddAttribute("tabindex", "-1"); }
              else
              { hr.AddAttribute("tabindex", p.TabIndex.ToString()); }
              // A multi-row picker gets the Height minus 5 in Height's own unit. For example, 60px
              // gives "height: 55px".
              if (p.MaxRows > 1)
              {
                hr.AddAttribute("style", "height: " + new Unit(p.Height.Value - 5, p.Height.Type));
              }
              hr.RenderBeginTag("div");//editable area
              // The non-breaking space keeps the editable div from being empty.
              hr.Write("&nbsp;");
              hr.RenderEndTag();
              if (!ParentPicker.IsRuntimeSearchModalPicker)
              {
                hr.AddAttribute("class", "input-control-watermark");
                hr.AddAttribute("style", "display: block");
                hr.RenderBeginTag("div");//wattermark
                hr.Write(p.WaterMarkText);
                hr.RenderEndTag();
              }
              hr.RenderEndTag();//input control wrapper
            });
            //bottom
            RenderPlaceholders(hr, "b");
          }
          hr.RenderEndTag();//left center right stirling
          // Modal mode still opens a bare buttons div, so the RenderEndTag below balances in both
          // branches.
          if (ParentPicker.IsRuntimeSearchModalPicker)
          {
            hr.RenderBeginTag("div");//buttons
          }
          else
          {
            hr.AddAttribute("class", "input-control-buttons styling-right styling-inner-wrapper style-aware");
            hr.RenderBeginTag("div");//buttons
            // The resolve and search buttons share the picker's TabIndex.
            RenderImageButton(hr, "picker-resolve", Resources.ResolveButtonTooltip, p.TabIndex.ToString(), "<svg><use xlink:href=\"#svg-icon-picker-resolve\"></use></svg>");
            RenderImageButton(hr, "picker-search", Resources.SearchButtonTooltip, p.TabIndex.ToString(), "<svg><use xlink:href=\"#svg-icon-picker-search\"></use></svg>");
          }
          hr.RenderEndTag();//buttons
        }
        hr.RenderEndTag();//center styling
      }
      hr.RenderEndTag();//separator
    }

    /// <summary>
    /// Writes an anchor whose href does nothing on click. The raw SVG markup comes first, then an
    /// empty span.image-button inside a span. The svgPath string is written unencoded.
    /// </summary>
    private void RenderImageButton(HtmlTextWriter hr, string className, string tooltip, string tabindex, string svgPath)
    {
      hr.AddAttribute("class", className);
      hr.AddAttribute("title", tooltip);
      hr.AddAttribute("tabindex", tabindex);
      hr.AddAttribute("href", "javascript:void(0);");
      hr.RenderBeginTag("a");
      hr.Write(svgPath);
      hr.RenderBeginTag("span");
      {
        hr.AddAttribute("class", "image-button");
        hr.RenderBeginTag("span");
        hr.RenderEndTag();
      }
      hr.RenderEndTag();
      hr.RenderEndTag();
    }
    /// <summary>
    /// Writes the text inside a span, followed by an empty nested span, all within an anchor.
    /// </summary>
    private void RenderButton(HtmlTextWriter hr, string className, string text, string tooltip)
    {
      hr.AddAttribute("class", className);
      hr.AddAttribute("title", tooltip);
      hr.AddAttribute("href", "javascript:void(0);");
      hr.RenderBeginTag("a");
      hr.RenderBeginTag("span");
      {
        hr.Write(text);
        hr.RenderBeginTag("span");
        hr.RenderEndTag();
      }
      hr.RenderEndTag();
      hr.RenderEndTag();
    }
    /// <summary>
    /// Writes the add button used in the modal wrapper, with its text and tooltip taken from
    /// resources.
    /// </summary>
    private void RenderAddButton(HtmlTextWriter hr)
    {
      hr.AddAttribute("class", "SFC SourceCode-Forms-Controls-Web-Button picker-add");
      hr.AddAttribute("href", "javascript:void(0);");
      hr.AddAttribute("title", Resources.AddButtonTooltip);
      hr.RenderBeginTag("a");
      hr.Write(Resources.AddButtonText);
      hr.RenderEndTag();
    }
    /// <summary>
    /// Writes one row of the frame as an outer input-control-{current} div with -l, -c and -r
    /// children. Only -c gets content, from the optional callback. For example, "t" produces
    /// input-control-t-l, input-control-t-c and input-control-t-r.
    /// </summary>
    private void RenderPlaceholders(HtmlTextWriter hr, string current, Action<HtmlTextWriter> centerCallback = null)
    {
      hr.AddAttribute("class", string.Format("input-control-{0}", current));
      hr.RenderBeginTag("div");
      hr.AddAttribute("class", string.Format("input-control-{0}-l", current));
      hr.RenderBeginTag("div");
      hr.RenderEndTag();

      var p = ParentPicker;
      // The "m" row is matched case-insensitively. It alone gets the reduced height when MaxRows
      // is greater than 1.
      if (current.Equals("m", StringComparison.OrdinalIgnoreCase))
      {
        hr.AddAttribute("class", string.Format("input-control-{0}-c", current));
        if (p.MaxRows > 1)
        {
          hr.AddAttribute("style", "height: " + new Unit(p.Height.Value - 5, p.Height.Type));
        }
      }
      else
      {
        hr.AddAttribute("class", string.Format("input-control-{0}-c", current));
      }
      hr.RenderBeginTag("div");
      {
        // Top and bottom rows pass no callback, so their centre div stays empty.
        if (centerCallback != null) centerCallback(hr);
      }
      hr.RenderEndTag();
      hr.AddAttribute("class", string.Format("input-control-{0}-r", current));
      hr.RenderBeginTag("div");
      hr.RenderEndTag();

      hr.RenderEndTag();
    }

    /// <summary>
    /// The embedded SVG is read and parsed on every render; LoadXml throws if the resource is not
    /// well-formed XML.
    /// </summary>
    private HtmlGenericControl getSvgResource()
    {
      XmlDocument doc = new XmlDocument();
      var xmlstring = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.Picker.Resources.PickerIconSvgSpriteSheet.svg");
      doc.LoadXml(xmlstring);

      var svgGroupHolder = new HtmlGenericControlInternal();
      svgGroupHolder.TagName = "div";
      svgGroupHolder.Attributes.Add("class", "svg-wrapper-picker hidden");
      // If the document has no root element, the wrapper gets empty content instead of failing.
      svgGroupHolder.InnerHtml = doc.DocumentElement?.OuterXml ?? string.Empty;

      return svgGroupHolder;
    }
  }
}
