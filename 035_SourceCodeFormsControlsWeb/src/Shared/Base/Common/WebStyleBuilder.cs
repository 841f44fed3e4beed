/*
 * Converts a form styling model into CSS. It writes style properties onto ASP.NET control style
 * collections, adds a CSS class for styles that have a background color, builds a comma-separated
 * property text from a stored style, and formats dates from a style's format settings. The eight
 * Do* flags plus DoWidth and DoHeight choose which property groups are written, and all of them
 * start false, so a caller must set them before SetStyles, SetStyleCollection or ToString produce
 * those groups. SetStyleCollection and the SetStyleAndDimensions overloads both store a style in
 * _style, which ToString later reads, so ToString describes whichever style was passed last.
 * Border, margin and padding follow one rule in both writers: a default value alone becomes the
 * shorthand property, and otherwise each side takes its own value or falls back to the default.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Client.Styling;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Style = SourceCode.Forms.Client.Styling.Style;

namespace SourceCode.Forms.Controls.Web.Shared.Base.Common
{
  public class WebStyleBuilder
  {
    /// <summary>
    /// Each flag gates one property group in both SetStyleCollection and ToString; a bool field
    /// starts false, so a fresh builder writes none of these groups.
    /// </summary>
    private bool _doBorders;
    private bool _doMargins;
    private bool _doPadding;
    private bool _doFonts;
    private bool _doTextAlign;
    private bool _doVerticalAlign;
    private bool _doColumnSpacing;
    private bool _doBackground;

    /// <summary>
    /// The last style passed to SetStyleCollection or SetStyleAndDimensions, and the only style
    /// ToString reads, so a later call on either path replaces an earlier one. SetStyleCollection
    /// stores it even when it is null, and ToString then skips every style group.
    /// </summary>
    private Style _style;

    /// <summary>
    /// Matches any pattern containing at least one '#' or '0' anywhere, such as "0.00" or "#,##0";
    /// IsValidDateFormat treats a custom pattern that matches as numeric. Being static and
    /// compiled, it is shared by all instances.
    /// </summary>
    private static Regex _customNumberRegex = new Regex(@"^.*(#|[0])+.*$", RegexOptions.Compiled);
    /// <summary>
    /// Matches a whole pattern made of one of the letters n, e, c, g, p, r or x in either case
    /// followed by optional digits, such as "N2" or "x8", the shape of a .NET standard numeric
    /// format string.
    /// </summary>
    private static Regex _numberRegex = new Regex(@"^[necgprx]{1}[0-9]*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public bool DoBorders
    {
      get { return _doBorders; }
      set { _doBorders = value; }
    }

    public bool DoMargins
    {
      get { return _doMargins; }
      set { _doMargins = value; }
    }

    public bool DoPadding
    {
      get { return _doPadding; }
      set { _doPadding = value; }
    }

    public bool DoFonts
    {
      get { return _doFonts; }
      set { _doFonts = value; }
    }

    public bool DoTextAlign
    {
      get { return _doTextAlign; }
      set { _doTextAlign = value; }
    }

    public bool DoVerticalAlign
    {
      get { return _doVerticalAlign; }
      set { _doVerticalAlign = value; }
    }

    public bool DoColumnSpacing
    {
      get { return _doColumnSpacing; }
      set { _doColumnSpacing = value; }
    }

    public bool DoBackground
    {
      get { return _doBackground; }
      set { _doBackground = value; }
    }

    /// <summary>
    /// These gate the style's own Width and Height in SetStyleCollection only; ToString writes
    /// _width and _height regardless of these flags.
    /// </summary>
    public bool DoWidth { get; set; }
    public bool DoHeight { get; set; }

    /// <summary>
    /// These are set only through SetStyleAndDimensions and read only by ToString; a null or empty
    /// value leaves that entry out.
    /// </summary>
    private string _width = "";
    private string _height = "";

    /// <summary>
    /// Leaves every flag false, so callers turn on the groups they need through the properties
    /// before writing anything.
    /// </summary>
    public WebStyleBuilder()
    {
    }

    /// <summary>
    /// Reads the Format of the collection's DefaultStyle, so styles and its DefaultStyle must be
    /// non-null. It turns the Culture name into a CultureInfo and validates the format before
    /// delegating to the pattern-based overload. With no Format, culture stays null and pattern
    /// stays empty, so the overload falls back to the current culture and to a pattern chosen from
    /// dataType.
    /// </summary>
    public string ApplyDateFormat(StyleCollection styles, string dataType, DateTime dateTime)
    {
      Format format = styles.DefaultStyle.Format;
      CultureInfo culture = null;
      string pattern = string.Empty;

      if(format != null)
      {
        // An empty culture name keeps culture null, which later means the current culture;
        // CultureInfo.GetCultureInfo throws CultureNotFoundException for a name it does not know.
        if(!string.IsNullOrEmpty(format.Culture))
        {
          culture = CultureInfo.GetCultureInfo(format.Culture);
        }

        pattern = format.Pattern;

        // Validation runs after the pattern is read but before anything is formatted, so a
        // numeric-looking format raises FormatException instead of producing text; for example, a
        // Custom format with pattern "0.00" fails here.
        if(!IsValidDateFormat(format))
            throw new FormatException("Invalid date pattern");
      }

      return ApplyDateFormat(culture, pattern, dataType, dateTime);
    }

    /// <summary>
    /// Formats dateTime with the given culture and pattern, filling in defaults first: a null
    /// culture becomes the thread's current culture, and an empty pattern is chosen from dataType.
    /// DateTime.ToString throws FormatException if the final pattern is not valid for dates.
    /// </summary>
    public string ApplyDateFormat(CultureInfo culture, string pattern, string dataType, DateTime dateTime)
    {
      if(culture == null)
      {
        culture = CultureInfo.CurrentCulture;
      }

      // The dataType match is exact and case-sensitive. Only "Date" and "Time" are special, and
      // any other value, including null or "date", gets the DateTimeLocal pattern.
      if(string.IsNullOrEmpty(pattern))
      {
        switch(dataType)
        {
          case "Date":
            pattern = DateFormatStrings.Date;
            break;

          case "Time":
            pattern = DateFormatStrings.TimeShort;
            break;

          default:
            pattern = DateFormatStrings.DateTimeLocal;
            break;
        }
      }

      //.NET has the following conversion rules,
      //look at http://forums.asp.net/t/1209183.aspx/5?format+Datetime+correctly
      //Standard              Custom
      //G             -->     g        -> Uppercase not necessary
      //d             -->     dddd     -> Needs to be switched to lowercase
      //u             -->     u        -> Uppercase not necessary, might not be needed
      //y             -->     yyyy     -> Needs to be switched to lowercase
      pattern = pattern.Replace("DDDD", "dddd");
      // Replace is ordinal and case-sensitive and only touches four-letter runs, so "DDDD dd MMMM
      // YYYY" becomes "dddd dd MMMM yyyy", while "YY" or mixed case such as "Yyyy" pass through
      // unchanged.
      pattern = pattern.Replace("YYYY", "yyyy");

      return dateTime.ToString(pattern, culture);
    }

    /// <summary>
    /// Returns true when the format may be used for a date. Type "DATE" in any case is accepted,
    /// Type "CUSTOM" is accepted unless either regex finds its pattern numeric, and any other Type
    /// is rejected. Example: Custom "dd/MM/yyyy" has no '#' or '0' and is not a single-letter
    /// specifier, so it passes; Custom "N2" fails, and so does a Type of "Number".
    /// </summary>
    public bool IsValidDateFormat(Format format)
    {
      if(!format.Type.ToUpper().Equals("DATE"))
      {
        if(format.Type.ToUpper().Equals("CUSTOM"))
        {
          if(_customNumberRegex.IsMatch(format.Pattern) || _numberRegex.IsMatch(format.Pattern))
            return false; //date has to be true if we want to format as a date
        }
        else
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Applies each unnamed style (Name null or empty), in collection order, onto an attribute
    /// collection's CssStyle without HTML encoding. Named styles are skipped and a null collection
    /// does nothing. Each call goes through SetStyleCollection, so _style ends up as the last
    /// unnamed style.
    /// </summary>
    public void SetStyles(StyleCollection styles, AttributeCollection item)
    {
      if(styles != null)
      {
        foreach(Style style in styles)
        {
          if(string.IsNullOrEmpty(style.Name))
          {
            SetStyleCollection(style, item.CssStyle, false);
          }
        }
      }
    }

    /// <summary>
    /// Makes the same walk as the other overloads, but writes to a WebControl's Style with HTML
    /// attribute encoding of text values turned on.
    /// </summary>
    public void SetStyles(StyleCollection styles, WebControl item)
    {
      if(styles != null)
      {
        foreach(Style style in styles)
        {
          if(string.IsNullOrEmpty(style.Name))
          {
            SetStyleCollection(style, item.Style, true);
          }
        }
      }
    }

    /// <summary>
    /// Makes the same walk as the attribute overload, writing to an HtmlControl's Style without
    /// encoding.
    /// </summary>
    public void SetStyles(StyleCollection styles, HtmlControl item)
    {
      if(styles != null)
      {
        foreach(Style style in styles)
        {
          if(string.IsNullOrEmpty(style.Name))
          {
            SetStyleCollection(style, item.Style, false);
          }
        }
      }
    }

    /// <summary>
    /// Writes no CSS. Instead it adds cssClass to cssClasses once for every unnamed style that has
    /// a usable background color, so two such styles add it twice. The Do* flags are not consulted,
    /// and cssClasses must be non-null when any style qualifies.
    /// </summary>
    public void SetStyles(StyleCollection styles, string cssClass, IList<string> cssClasses)
    {
      if(styles != null)
      {
        foreach(Style style in styles)
        {
          if(string.IsNullOrEmpty(style.Name) && IsValidColor(style.BackgroundColor))
            cssClasses.Add(cssClass);
        }
      }
    }

    /// <summary>
    /// Writes the enabled property groups of one style into cssStyleCollection. Text values taken
    /// from the style go through HttpUtility.HtmlAttributeEncode when htmlEncode is true. Numeric
    /// border widths, margins and padding are written as the number plus "px" without encoding, and
    /// enum values are written as their lower-cased names. The style is also stored in _style for
    /// ToString, even when it is null.
    /// </summary>
    public void SetStyleCollection(Style style, CssStyleCollection cssStyleCollection, bool htmlEncode = false)
    {
      _style = style;
      if(style != null)
      {
        if(DoWidth && !string.IsNullOrEmpty(style.Width))
        {
          // Width and Height are strings written as given, encoded only when requested; no unit is
          // appended, so "100" is written as "100".
          cssStyleCollection.Add("width", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Width) : style.Width);
        }
        if(DoHeight && !string.IsNullOrEmpty(style.Height))
        {
          cssStyleCollection.Add("height", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Height) : style.Height);
        }
        if(DoBorders && style.Border != null)
        {
          // A Default with no side set collapses to the border-style, border-width and
          // border-color shorthands, and any side set switches to per-side properties. Example:
          // Default width 1 and Left width 3 give border-left-width 3px and 1px for right, top and
          // bottom.
          if(style.Border.Default != null && style.Border.Left == null && style.Border.Top == null && style.Border.Right == null && style.Border.Bottom == null)
          {
            if(style.Border.Default.Style.HasValue)
            {
              cssStyleCollection.Add("border-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Style.Value.ToString().ToLower()) : style.Border.Default.Style.Value.ToString().ToLower());
            }
            if(style.Border.Default.Width != null)
            {
              cssStyleCollection.Add("border-width", style.Border.Default.Width.Value.ToString() + "px");
            }
            if(IsValidColor(style.Border.Default.Color))
            {
              cssStyleCollection.Add("border-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Color) : style.Border.Default.Color);
            }
          }
          else
          {
            // Each side uses its own settings when present and otherwise the Default's, and a side
            // with neither writes nothing. A side's settings replace Default's entirely, so a Left
            // with only a width gets no style or color from Default.
            if(style.Border.Left != null)
            {
              if(style.Border.Left.Style.HasValue)
              {
                cssStyleCollection.Add("border-left-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Left.Style.Value.ToString().ToLower()) : style.Border.Left.Style.Value.ToString().ToLower());
              }
              if(style.Border.Left.Width != null)
              {
                cssStyleCollection.Add("border-left-width", style.Border.Left.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Left.Color))
              {
                cssStyleCollection.Add("border-left-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Left.Color) : style.Border.Left.Color);
              }
            }
            else if(style.Border.Default != null)
            {
              if(style.Border.Default.Style.HasValue)
              {
                cssStyleCollection.Add("border-left-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Style.Value.ToString().ToLower()) : style.Border.Default.Style.Value.ToString().ToLower());
              }
              if(style.Border.Default.Width != null)
              {
                cssStyleCollection.Add("border-left-width", style.Border.Default.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Default.Color))
              {
                cssStyleCollection.Add("border-left-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Color) : style.Border.Default.Color);
              }
            }
            if(style.Border.Right != null)
            {
              if(style.Border.Right.Style.HasValue)
              {
                cssStyleCollection.Add("border-right-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Right.Style.Value.ToString().ToLower()) : style.Border.Right.Style.Value.ToString().ToLower());
              }
              if(style.Border.Right.Width != null)
              {
                cssStyleCollection.Add("border-right-width", style.Border.Right.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Right.Color))
              {
                cssStyleCollection.Add("border-right-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Right.Color) : style.Border.Right.Color);
              }
            }
            else if(style.Border.Default != null)
            {
              if(style.Border.Default.Style.HasValue)
              {
                cssStyleCollection.Add("border-right-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Style.Value.ToString().ToLower()) : style.Border.Default.Style.Value.ToString().ToLower());
              }
              if(style.Border.Default.Width != null)
              {
                cssStyleCollection.Add("border-right-width", style.Border.Default.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Default.Color))
              {
                cssStyleCollection.Add("border-right-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Color) : style.Border.Default.Color);
              }
            }
            if(style.Border.Top != null)
            {
              if(style.Border.Top.Style.HasValue)
              {
                cssStyleCollection.Add("border-top-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Top.Style.Value.ToString().ToLower()) : style.Border.Top.Style.Value.ToString().ToLower());
              }
              if(style.Border.Top.Width != null)
              {
                cssStyleCollection.Add("border-top-width", style.Border.Top.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Top.Color))
              {
                cssStyleCollection.Add("border-top-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Top.Color) : style.Border.Top.Color);
              }
            }
            else if(style.Border.Default != null)
            {
              if(style.Border.Default.Style.HasValue)
              {
                cssStyleCollection.Add("border-top-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Style.Value.ToString().ToLower()) : style.Border.Default.Style.Value.ToString().ToLower());
              }
              if(style.Border.Default.Width != null)
              {
                cssStyleCollection.Add("border-top-width", style.Border.Default.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Default.Color))
              {
                cssStyleCollection.Add("border-top-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Color) : style.Border.Default.Color);
              }
            }
            if(style.Border.Bottom != null)
            {
              if(style.Border.Bottom.Style.HasValue)
              {
                cssStyleCollection.Add("border-bottom-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Bottom.Style.Value.ToString().ToLower()) : style.Border.Bottom.Style.Value.ToString().ToLower());
              }
              if(style.Border.Bottom.Width != null)
              {
                cssStyleCollection.Add("border-bottom-width", style.Border.Bottom.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Bottom.Color))
              {
                cssStyleCollection.Add("border-bottom-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Bottom.Color) : style.Border.Bottom.Color);
              }
            }
            else if(style.Border.Default != null)
            {
              if(style.Border.Default.Style.HasValue)
              {
                cssStyleCollection.Add("border-bottom-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Style.Value.ToString().ToLower()) : style.Border.Default.Style.Value.ToString().ToLower());
              }
              if(style.Border.Default.Width != null)
              {
                cssStyleCollection.Add("border-bottom-width", style.Border.Default.Width.Value.ToString() + "px");
              }
              if(IsValidColor(style.Border.Default.Color))
              {
                cssStyleCollection.Add("border-bottom-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Border.Default.Color) : style.Border.Default.Color);
              }
            }
          }
        }
        if(DoFonts)
        {
          if(style.FontFamily != null)
          {
            cssStyleCollection.Add("font-family", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.FontFamily) : style.FontFamily);
          }
          if(style.FontWeight != null)
          {
            // FontWeight is written in its ToString form without lower-casing, unlike FontStyle
            // and TextDecoration.
            cssStyleCollection.Add("font-weight", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.FontWeight.Value.ToString()) : style.FontWeight.Value.ToString());
          }
          if(style.FontStyle != null)
          {
            cssStyleCollection.Add("font-style", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.FontStyle.Value.ToString().ToLower()) : style.FontStyle.Value.ToString().ToLower());
          }
          // FontSize is skipped when empty, whereas FontFamily is only checked for null, so an
          // empty family is still written.
          if(!string.IsNullOrEmpty(style.FontSize))
          {
            cssStyleCollection.Add("font-size", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.FontSize) : style.FontSize);
          }
          // LineThrough is written literally because its lower-cased enum name would be
          // "linethrough" without the hyphen; every other value becomes its lower-cased name.
          if(style.TextDecoration != null)
          {
            if(style.TextDecoration == TextDecoration.LineThrough)
              cssStyleCollection.Add("text-decoration", "line-through");
            else
              cssStyleCollection.Add("text-decoration", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.TextDecoration.Value.ToString().ToLower()) : style.TextDecoration.Value.ToString().ToLower());
          }
          if(IsValidColor(style.Color))
          {
            cssStyleCollection.Add("color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.Color) : style.Color);
          }
        }
        if(DoBackground)
        {
          if(IsValidColor(style.BackgroundColor))
          {
            cssStyleCollection.Add("background-color", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.BackgroundColor) : style.BackgroundColor);
            // A usable background color also writes filter:none alongside background-color,
            // clearing any CSS filter on the element; with no usable color, neither property is
            // written.
            cssStyleCollection.Add("filter", "none");
          }
        }
        // TextAlign and VerticalAlign are nullable and written as lower-cased names; an unset
        // value writes nothing.
        if(DoTextAlign)
        {
          if(style.TextAlign.HasValue)
          {
            cssStyleCollection.Add("text-align", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.TextAlign.Value.ToString().ToLower()) : style.TextAlign.Value.ToString().ToLower());
          }
        }
        if(DoVerticalAlign)
        {
          if(style.VerticalAlign.HasValue)
          {
            cssStyleCollection.Add("vertical-align", htmlEncode ? HttpUtility.HtmlAttributeEncode(style.VerticalAlign.Value.ToString().ToLower()) : style.VerticalAlign.Value.ToString().ToLower());
          }
        }
        if(DoMargins)
        {
          if(style.Margin != null)
          {
            // Margins follow the same collapse rule as borders: Default alone becomes one margin
            // shorthand, and otherwise each side takes its own value or Default, written in the
            // order bottom, top, left, right. Example: Default 5 and Top 10 give margin-bottom
            // 5px, margin-top 10px, margin-left 5px and margin-right 5px.
            if(style.Margin.Default != null && style.Margin.Bottom == null && style.Margin.Left == null && style.Margin.Right == null && style.Margin.Top == null)
            {
              cssStyleCollection.Add("margin", style.Margin.Default.Value.ToString() + "px");
            }
            else
            {
              if(style.Margin.Bottom != null)
              {
                cssStyleCollection.Add("margin-bottom", style.Margin.Bottom.Value.ToString() + "px");
              }
              else if(style.Margin.Default != null)
              {
                cssStyleCollection.Add("margin-bottom", style.Margin.Default.Value.ToString() + "px");
              }
              if(style.Margin.Top != null)
              {
                cssStyleCollection.Add("margin-top", style.Margin.Top.Value.ToString() + "px");
              }
              else if(style.Margin.Default != null)
              {
                cssStyleCollection.Add("margin-top", style.Margin.Default.Value.ToString() + "px");
              }
              if(style.Margin.Left != null)
              {
                cssStyleCollection.Add("margin-left", style.Margin.Left.Value.ToString() + "px");
              }
              else if(style.Margin.Default != null)
              {
                cssStyleCollection.Add("margin-left", style.Margin.Default.Value.ToString() + "px");
              }
              if(style.Margin.Right != null)
              {
                cssStyleCollection.Add("margin-right", style.Margin.Right.Value.ToString() + "px");
              }
              else if(style.Margin.Default != null)
              {
                cssStyleCollection.Add("margin-right", style.Margin.Default.Value.ToString() + "px");
              }
            }
          }
        }
        if(DoPadding)
        {
          if(style.Padding != null)
          {
            // Padding follows the margin rule exactly. Default 4 with nothing else gives "padding:
            // 4px", while Right 0 with no Default writes only padding-right 0px, because the null
            // check lets zero through.
            if(style.Padding.Default != null && style.Padding.Bottom == null && style.Padding.Left == null && style.Padding.Right == null && style.Padding.Top == null)
            {
              cssStyleCollection.Add("padding", style.Padding.Default.Value.ToString() + "px");
            }
            else
            {
              if(style.Padding.Bottom != null)
              {
                cssStyleCollection.Add("padding-bottom", style.Padding.Bottom.Value.ToString() + "px");
              }
              else if(style.Padding.Default != null)
              {
                cssStyleCollection.Add("padding-bottom", style.Padding.Default.Value.ToString() + "px");
              }
              if(style.Padding.Top != null)
              {
                cssStyleCollection.Add("padding-top", style.Padding.Top.Value.ToString() + "px");
              }
              else if(style.Padding.Default != null)
              {
                cssStyleCollection.Add("padding-top", style.Padding.Default.Value.ToString() + "px");
              }
              if(style.Padding.Left != null)
              {
                cssStyleCollection.Add("padding-left", style.Padding.Left.Value.ToString() + "px");
              }
              else if(style.Padding.Default != null)
              {
                cssStyleCollection.Add("padding-left", style.Padding.Default.Value.ToString() + "px");
              }
              if(style.Padding.Right != null)
              {
                cssStyleCollection.Add("padding-right", style.Padding.Right.Value.ToString() + "px");
              }
              else if(style.Padding.Default != null)
              {
                cssStyleCollection.Add("padding-right", style.Padding.Default.Value.ToString() + "px");
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Stores only the style; _width and _height keep whatever an earlier call set, so ToString may
    /// still print the earlier dimensions.
    /// </summary>
    public void SetStyleAndDimensions(Style style)
    {
      _style = style;
    }

    /// <summary>
    /// Sets the style and width read by ToString; _height is left as it was.
    /// </summary>
    public void SetStyleAndDimensions(Style style, string width)
    {
      _style = style;
      _width = width;
    }

    /// <summary>
    /// Sets all three values ToString reads; passing null or empty for width or height omits that
    /// entry.
    /// </summary>
    public void SetStyleAndDimensions(Style style, string width, string height)
    {
      _style = style;
      _width = width;
      _height = height;
    }

    /// <summary>
    /// Builds a single "name:value, name:value" text from _width, _height and the enabled groups of
    /// _style. It uses the same Default-versus-side rules as SetStyleCollection, but applies no
    /// HTML encoding and reads nothing from any CSS collection. Width and height come from
    /// SetStyleAndDimensions, not from the style's own Width and Height, and they ignore DoWidth
    /// and DoHeight.
    /// </summary>
    public override string ToString()
    {
      var sb = new StringBuilder();

      if(!string.IsNullOrEmpty(_width))
      {
        sb.AppendFormat("{0}:{1}, ", "width", _width);
      }

      if(!string.IsNullOrEmpty(_height))
      {
        sb.AppendFormat("{0}:{1}, ", "height", _height);
      }

      if(_style != null)
      {
        if(DoBorders)
        {
          if(_style.Border != null)
          {
            // The border rule matches SetStyleCollection: only Default set gives the border-style,
            // border-width and border-color entries, and otherwise each side takes its own entry
            // or falls back to Default.
            if(_style.Border.Default != null && _style.Border.Left == null && _style.Border.Top == null && _style.Border.Right == null && _style.Border.Bottom == null)
            {
              if(_style.Border.Default.Style.HasValue)
              {
                sb.AppendFormat("{0}:{1}, ", "border-style", _style.Border.Default.Style.Value.ToString().ToLower());
              }
              if(_style.Border.Default.Width != null)
              {
                sb.AppendFormat("{0}:{1}, ", "border-width", _style.Border.Default.Width.Value.ToString() + "px");
              }
              if(IsValidColor(_style.Border.Default.Color))
              {
                sb.AppendFormat("{0}:{1}, ", "border-color", _style.Border.Default.Color);
              }
            }
            else
            {
              if(_style.Border.Left != null)
              {
                if(_style.Border.Left.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-left-style", _style.Border.Left.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Left.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-left-width", _style.Border.Left.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Left.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-left-color", _style.Border.Left.Color);
                }
              }
              else if(_style.Border.Default != null)
              {
                if(_style.Border.Default.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-left-style", _style.Border.Default.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Default.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-left-width", _style.Border.Default.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Default.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-left-color", _style.Border.Default.Color);
                }
              }
              if(_style.Border.Right != null)
              {
                if(_style.Border.Right.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-right-style", _style.Border.Right.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Right.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-right-width", _style.Border.Right.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Right.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-right-color", _style.Border.Right.Color);
                }
              }
              else if(_style.Border.Default != null)
              {
                if(_style.Border.Default.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-right-style", _style.Border.Default.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Default.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-right-width", _style.Border.Default.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Default.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-right-color", _style.Border.Default.Color);
                }
              }
              if(_style.Border.Top != null)
              {
                if(_style.Border.Top.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-top-style", _style.Border.Top.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Top.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-top-width", _style.Border.Top.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Top.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-top-color", _style.Border.Top.Color);
                }
              }
              else if(_style.Border.Default != null)
              {
                if(_style.Border.Default.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-top-style", _style.Border.Default.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Default.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-top-width", _style.Border.Default.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Default.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-top-color", _style.Border.Default.Color);
                }
              }
              if(_style.Border.Bottom != null)
              {
                if(_style.Border.Bottom.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-bottom-style", _style.Border.Bottom.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Bottom.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-bottom-width", _style.Border.Bottom.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Bottom.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-bottom-color", _style.Border.Bottom.Color);
                }
              }
              else if(_style.Border.Default != null)
              {
                if(_style.Border.Default.Style.HasValue)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-bottom-style", _style.Border.Default.Style.Value.ToString().ToLower());
                }
                if(_style.Border.Default.Width != null)
                {
                  sb.AppendFormat("{0}:{1}, ", "border-bottom-width", _style.Border.Default.Width.Value.ToString() + "px");
                }
                if(IsValidColor(_style.Border.Default.Color))
                {
                  sb.AppendFormat("{0}:{1}, ", "border-bottom-color", _style.Border.Default.Color);
                }
              }
            }
          }
        }
        if(DoFonts)
        {
          if(_style.FontFamily != null)
          {
            sb.AppendFormat("{0}:{1}, ", "font-family", _style.FontFamily);
          }
          if(_style.FontWeight != null)
          {
            sb.AppendFormat("{0}:{1}, ", "font-weight", _style.FontWeight.Value.ToString());
          }
          if(_style.FontStyle != null)
          {
            sb.AppendFormat("{0}:{1}, ", "font-style", _style.FontStyle.Value.ToString().ToLower());
          }
          if(!string.IsNullOrEmpty(_style.FontSize))
          {
            sb.AppendFormat("{0}:{1}, ", "font-size", _style.FontSize);
          }
          if(_style.TextDecoration != null)
          {
            // The LineThrough special case matches SetStyleCollection, so the text reads
            // line-through rather than the lower-cased enum name.
            if(_style.TextDecoration == TextDecoration.LineThrough)
              sb.AppendFormat("{0}:{1}, ", "text-decoration", "line-through");
            else
              sb.AppendFormat("{0}:{1}, ", "text-decoration", _style.TextDecoration.Value.ToString().ToLower());
          }
          if(IsValidColor(_style.Color))
          {
            sb.AppendFormat("{0}:{1}, ", "font-color", _style.Color);
          }
        }
        if(DoBackground)
        {
          if(IsValidColor(_style.BackgroundColor))
          {
            sb.AppendFormat("{0}:{1}, ", "backgroundcolor", _style.BackgroundColor);
          }
        }
        if(DoTextAlign)
        {
          if(_style.TextAlign.HasValue)
          {
            sb.AppendFormat("{0}:{1}, ", "text-align", _style.TextAlign.Value.ToString().ToLower());
          }
        }
        if(DoVerticalAlign)
        {
          if(_style.VerticalAlign.HasValue)
          {
            sb.AppendFormat("{0}:{1}, ", "vertical-align", _style.VerticalAlign.Value.ToString().ToLower());
          }
        }
        if(DoMargins)
        {
          if(_style.Margin != null)
          {
            // A Margin Default alone gives one margin entry; otherwise the sides are listed
            // bottom, top, left, right, each from its own value or from Default.
            if(_style.Margin.Default != null && _style.Margin.Bottom == null && _style.Margin.Left == null && _style.Margin.Right == null && _style.Margin.Top == null)
            {
              sb.AppendFormat("{0}:{1}, ", "margin", _style.Margin.Default.Value.ToString() + "px");
            }
            else
            {
              if(_style.Margin.Bottom != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-bottom", _style.Margin.Bottom.Value.ToString() + "px");
              }
              else if(_style.Margin.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-bottom", _style.Margin.Default.Value.ToString() + "px");
              }
              if(_style.Margin.Top != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-top", _style.Margin.Top.Value.ToString() + "px");
              }
              else if(_style.Margin.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-top", _style.Margin.Default.Value.ToString() + "px");
              }
              if(_style.Margin.Left != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-left", _style.Margin.Left.Value.ToString() + "px");
              }
              else if(_style.Margin.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-left", _style.Margin.Default.Value.ToString() + "px");
              }
              if(_style.Margin.Right != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-right", _style.Margin.Right.Value.ToString() + "px");
              }
              else if(_style.Margin.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "margin-right", _style.Margin.Default.Value.ToString() + "px");
              }
            }
          }
        }
        if(DoPadding)
        {
          if(_style.Padding != null)
          {
            // Padding uses the same ordering and fallback as the margin block above.
            if(_style.Padding.Default != null && _style.Padding.Bottom == null && _style.Padding.Left == null && _style.Padding.Right == null && _style.Padding.Top == null)
            {
              sb.AppendFormat("{0}:{1}, ", "padding", _style.Padding.Default.Value.ToString() + "px");
            }
            else
            {
              if(_style.Padding.Bottom != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-bottom", _style.Padding.Bottom.Value.ToString() + "px");
              }
              else if(_style.Padding.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-bottom", _style.Padding.Default.Value.ToString() + "px");
              }
              if(_style.Padding.Top != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-top", _style.Padding.Top.Value.ToString() + "px");
              }
              else if(_style.Padding.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-top", _style.Padding.Default.Value.ToString() + "px");
              }
              if(_style.Padding.Left != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-left", _style.Padding.Left.Value.ToString() + "px");
              }
              else if(_style.Padding.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-left", _style.Padding.Default.Value.ToString() + "px");
              }
              if(_style.Padding.Right != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-right", _style.Padding.Right.Value.ToString() + "px");
              }
              else if(_style.Padding.Default != null)
              {
                sb.AppendFormat("{0}:{1}, ", "padding-right", _style.Padding.Default.Value.ToString() + "px");
              }
            }
          }
        }
      }

      // Every entry ends in ", ", so any content has a length of at least 2, and removing the last
      // two characters drops the trailing separator. Example: width "100px" plus FontSize "12px"
      // with DoFonts set yields "width:100px, font-size:12px". With nothing appended, the result
      // is an empty string.
      if(sb.Length > 1)
      {
        sb.Remove(sb.Length - 2, 2);
      }

      return sb.ToString();
    }

    /// <summary>
    /// A color is usable when it is non-empty and not the bare "#". No further syntax is checked,
    /// so "#fff", "red" and "abc" all pass, while null, "" and "#" fail.
    /// </summary>
    private bool IsValidColor(string color)
    {
      if(!string.IsNullOrEmpty(color) && !color.Equals("#"))
      {
        return true;
      }
      return false;
    }
  }
}
