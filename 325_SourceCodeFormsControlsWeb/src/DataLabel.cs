/*
 * Extends Label with a timeZone option, a dataType option and a sanitizehtml option that defaults
 * to true; each property is read and written through GetOption and SetOption under its key with a
 * default value.
 */
namespace SourceCode.Forms.Controls.Web
{
  using SourceCode.Forms.Controls.Web.SDK.Attributes;

  /// <summary>
  /// Server side DataLabel Control
  /// </summary>
  [ClientResources("SourceCode.Forms.Controls.Web.Properties.TextStyleHelper")]
  public class DataLabel : Label
  {
    /// <summary>
    /// Returned by TypeName to identify this label variant.
    /// </summary>
    private const string _typeName = "DataLabel";

    public DataLabel()
      : base()
    {
    }

    internal override string TypeName
    {
      get
      {
        return _typeName;
      }
    }

    public string TimeZone
    {
      get
      {
        return this.GetOption<string>("timeZone", "");
      }

      set
      {
        this.SetOption<string>("timeZone", value, "");
      }
    }

    public string DataType
    {
      get
      {
        return this.GetOption<string>("dataType", string.Empty);
      }

      set
      {
        // Stored lower-cased, so reads return lower case whatever casing was set.
        this.SetOption<string>("dataType", value.ToLowerInvariant(), string.Empty);
      }
    }

    public override bool SanitizeHtml
    {
      get
      {
        return this.GetOption<bool>("sanitizehtml", true);
      }

      set
      {
        this.SetOption<bool>("sanitizehtml", value, true);
      }
    }
  }
}
