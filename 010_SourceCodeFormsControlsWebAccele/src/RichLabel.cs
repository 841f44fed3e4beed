/*
 * Renders a label whose text, tooltip, format and style are kept as named options with per-option
 * defaults through GetOption and SetOption. CreateChildControls runs before rendering and prepares
 * everything RenderContents needs: it sets the title attribute from Tooltip or from Text, adds CSS
 * classes, applies outer styles, sets a design-time placeholder, and adds an opening content div.
 * RenderContents then writes Text either as raw markup or HTML-encoded, depending on LiteralVal.
 * When Text is empty and the state is not Run, it writes the encoded placeholder instead.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;

namespace SourceCode.Forms.Controls.Web.Accelerator
{
  /// <summary>
  /// The RichLabel is a label with Tooltip functionality and supports wrapText.
  /// </summary>
  [ClientResources("SourceCode.Forms.Controls.Web.Accelerator.Properties.RichLabel")]
  [ClientScript("SourceCode.Forms.Controls.Web.Accelerator.Scripts.RichLabelType.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.Accelerator.Scripts.RichLabelBehavior.js")]
  [ClientCss("SourceCode.Forms.Controls.Web.Accelerator.Resources.CSS.RichLabel.css")]
  [ControlTypeDefinition("SourceCode.Forms.Controls.Web.Accelerator.RichLabelDefinition.xml")]
  public class RichLabel : BaseControl
  {
    /// <summary>
    /// Static, so every RichLabel shares one builder, which the first constructor call configures.
    /// </summary>
    private static WebStyleBuilder _outerStyleBuilder;
    private const String _typeName = "RichLabel";

    /// <summary>
    /// Matches from "&lt;" to the next "&gt;" or to the end of a line, so an unclosed tag at a line
    /// end is also removed; "a&lt;b&gt;c" becomes "ac".
    /// </summary>
    private static Regex _htmlStripper = new Regex(@"<[^>]*(>|$)", RegexOptions.Compiled | RegexOptions.Multiline);
    /// <summary>
    /// Singleline lets "." cross newlines, so a script block spanning several lines is matched
    /// whole, and the lazy ".*?" stops at the first closing match.
    /// </summary>
    private static Regex _scriptStripper = new Regex(@"<*.script[^>]*?>.*?<*.\/*.script*.>", RegexOptions.Compiled | RegexOptions.Singleline);
    private static Regex _styleStripper = new Regex(@"<*.style[^>]*?>.*?<*.\/style*.>", RegexOptions.Compiled | RegexOptions.Singleline);

    public RichLabel()
      : base()
    {
      Text = string.Empty;

      // Only the first instance builds and configures it; later instances reuse it as is.
      if (_outerStyleBuilder == null)
      {
        _outerStyleBuilder = new WebStyleBuilder();
        _outerStyleBuilder.DoBorders = true;
        _outerStyleBuilder.DoFonts = true;
        _outerStyleBuilder.DoMargins = true;
        _outerStyleBuilder.DoPadding = true;
        _outerStyleBuilder.DoTextAlign = true;
        _outerStyleBuilder.DoVerticalAlign = true;
        _outerStyleBuilder.DoBackground = true;
      }
    }

    #region Public Properties

    public new string Text
    {
      get { return GetOption("text", string.Empty); }
      set { SetOption("text", value, string.Empty); }
    }

    public string Tooltip { get; set; }

    public bool WrapText { get; set; }

    public bool LiteralVal
    {
      get { return GetOption("literalval", true); }
      set { SetOption("literalval", value, true); }
    }

    public string Format
    {
      get { return GetOption("format", string.Empty); }
      set { SetOption("format", value, string.Empty); }
    }

    public String ClientStyle
    {
      get { return GetOption("style", string.Empty); }
      set { SetOption("style", value, string.Empty); }
    }

    private string EmptyValue
    {
      get { return GetOption("emptyvalue", string.Empty); }
      set { SetOption("emptyvalue", value, string.Empty); }
    }
    private bool ValueToolTip
    {
      get { return GetOption("valueToolTip", true); }
      set { SetOption("valueToolTip", value, true); }
    }

    public Unit Width { get; set; }

    public string TimeZone
    {
      get { return GetOption("timeZone", string.Empty); }
      set { SetOption("timeZone", value, string.Empty); }
    }

    public string DataType
    {
      get { return GetOption("dataType", string.Empty); }
      // The value is lowercased before it is stored, so a null value throws here.
      set { SetOption("dataType", value.ToLowerInvariant(), string.Empty); }
    }

    public string More
    {
      get { return GetOption("more", string.Empty); }
      set { SetOption("more", value, string.Empty); }
    }

    public string Rows
    {
      get { return GetOption("rows", "1"); }
      set { SetOption("rows", value, "1"); }
    }

    internal virtual String TypeName
    {
      get { return RichLabel._typeName; }
    }

    #endregion

    protected override void CreateChildControls()
    {
      Format = Format; // Force creation of client configuration
      ClientStyle = Styles.ToXml();
      LiteralVal = LiteralVal;
      // An explicit Tooltip wins over the text, and ValueToolTip records that the title did not
      // come from the value.
      if (!string.IsNullOrEmpty(Tooltip))
      {
        // No property cost if overridden
        Attributes["title"] = Tooltip;
        ValueToolTip = false;
      }
      else if (!string.IsNullOrEmpty(Text))
      {
        // Property cost if Tooltip property unspecified:
        // Check to see if the value is a string
        // than give default values for tooltip
        // if it is, and let the property default
        // to true.
        // If the Tooltip is blank, the Value is used.
        if (LiteralVal) // If we have to strip tags for tooltip
        {
          // Script and style blocks are removed before the general tag pass, because that pass
          // would only drop the tags and leave their inner code in the tooltip;
          // "<b>Hi</b><script>x()</script>" ends as "Hi".
          string strippedHtml = _scriptStripper.Replace(Text, string.Empty);
          strippedHtml = _styleStripper.Replace(strippedHtml, string.Empty);
          Attributes["title"] = _htmlStripper.Replace(strippedHtml, string.Empty);
        }
        else
        {
          Attributes["title"] = Text;
        }
        ValueToolTip = true;
      }
      // An empty Width adds no inline width, so the CSS decides the width.
      if (!Width.IsEmpty)
        Attributes.CssStyle.Add("width", Width.ToString());

      // NOTE: Par Condition with LabelControl
      if (Styles != null && Styles.DefaultStyle != null && Styles.DefaultStyle.Format != null)
        Format = Styles.DefaultStyle.Format.ToXml();

      // The "empty" class depends only on Text, not on whether a placeholder is shown.
      if (String.IsNullOrEmpty(Text))
        CssClass.Add("empty");

      if (WrapText)
        CssClass.Add("richLabelWrap");

      // Styles
      if (State != ControlState.Constrained)
        _outerStyleBuilder.SetStyles(Styles, Attributes);

      // Set default value when in design or preview mode
      if (State != ControlState.Run)
      {
        // A control named "lblTotal" shows "[lblTotal]", and an unnamed one shows TypeName, which
        // a subclass can override.
        if (String.IsNullOrEmpty(Name))
          EmptyValue = TypeName;
        else
          EmptyValue = "[" + Name + "]";
      }

      string extraClass = string.Empty;
      if (WrapText)
        extraClass = "richLabelWrap";

      // With WrapText the class is "content richLabelWrap", and without it the class is "content "
      // with a trailing space.
      Controls.Add(new LiteralControl(String.Format("<div class=\"content {0}\">", extraClass)));
    }

    protected override void RenderContents(HtmlTextWriter writer)
    {
      if (!string.IsNullOrEmpty(Text))
      {
        // When LiteralVal is true, Text is written unencoded as markup, and when it is false, the
        // text is HTML-encoded.
        if (LiteralVal)
        {
          writer.Write(Text);
        }
        else
        {
          writer.WriteEncodedText(Text);
        }
      }
      else
      {
        // Write empty value in design mode
        if (State != ControlState.Run)
          writer.WriteEncodedText(EmptyValue);
      }
    }
  }
}
