namespace SourceCode.Forms.Controls.Web
{
  using System;
  using System.ComponentModel;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using SourceCode.Forms.Controls.Web.SDK;
  using SourceCode.Forms.Controls.Web.SDK.Attributes;
  using SourceCode.Forms.Controls.Web.Shared;
  using SourceCode.Forms.Controls.Web.Shared.Base.Common;
  using SourceCode.Forms.Controls.Web.SDK.Utilities;
  using SourceCode.Forms.Controls.Web.Properties;
  using System.ComponentModel.Design;
  using BaseControl = SourceCode.Forms.Controls.Web.SDK.BaseControl;

  /// <summary>
  /// Control class that renders the Save As PDF control.
  /// </summary>
  [ClientResources("SourceCode.Forms.Controls.Web.Properties.SaveAsPDFResources")]
  [ClientCss("SourceCode.Forms.Controls.Web.SaveAsPDF.Resources.SaveAsPDFStyle.css")]
  [ClientScript("SourceCode.Forms.Controls.Web.SaveAsPDF.JS.SaveAsPDFBehavior.js")]
  public class SaveAsPDF : BaseControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SaveAsPDF"/> class.
    /// </summary>
    public SaveAsPDF()
        : base("div")
    {
    }

    /// <summary>
    /// Gets or sets the Association SO.
    /// </summary>
    [
        DefaultValue(null),
    ]
    public string AssociationSO
    {
      // Falls back to "PDFFile" when the option is unset, while the DefaultValue attribute
      // declares null.
      get { return GetOption("associationso", "PDFFile"); }
      set { SetOption("associationso", value, "PDFFile"); }
    }

    /// <summary>
    /// Gets or sets the Smart Object Method to execute after click the button.
    /// </summary>
    [
        DefaultValue(null),
    ]
    public string AssociationMethod
    {
      get
      {
        string methodName = GetOption("associationmethod", "Create");
        return methodName;
      }

      set
      {
        SetOption("associationmethod", value, "Create");
      }
    }

    /// <summary>
    /// Gets or sets the name Smart Object Property of the file Properties.
    /// </summary>
    [
        DefaultValue(null),
    ]
    public string FileProperty
    {
      get { return GetOption("fileproperty", string.Empty); }
      set { SetOption("fileproperty", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the value Smart Object Property of the file Properties.
    /// </summary>
    [
        DefaultValue(null),
    ]
    public string ValueProperty
    {
      get { return GetOption("valueproperty", string.Empty); }
      set { SetOption("valueproperty", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the File Name of the generated PDF.
    /// </summary>
    [
        DefaultValue(null),
    ]
    public string FileName
    {
      // Empty when unset. The handler always appends a timestamp when the posted FileName is
      // empty.
      get { return GetOption("filename", string.Empty); }
      set { SetOption("filename", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the Page Size of the generated PDF.
    /// </summary>
    [
        DefaultValue("Letter"),
    ]
    public string PageSize
    {
      // The fallback is lowercase "letter"; the handler substitutes "Letter" only when the posted
      // PageSize is empty.
      get { return GetOption("pagesize", "letter"); }
      set { SetOption("pagesize", value, "letter"); }
    }

    /// <summary>
    /// Gets or sets the Data Type Page link or HTML.
    /// </summary>
    [
        DefaultValue("Letter"),
    ]
    public string DataType
    {
      // Stored under the key "DataType" with capital letters, unlike the lowercase keys of the
      // other properties.
      get { return GetOption("DataType", string.Empty); }
      set { SetOption("DataType", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the Page Orientation of the generated PDF.
    /// </summary>
    [
        DefaultValue("Portrait"),
    ]
    public string PageOrientation
    {
      // The fallback is lowercase "portrait"; the handler substitutes "Portrait" only when the
      // posted orientation is empty.
      get { return GetOption("pageorientation", "portrait"); }
      set { SetOption("pageorientation", value, "portrait"); }
    }

    [
        DefaultValue("Default"),
    ]
    public string Theme
    {
      // The handler rewrites the theme stylesheet in the posted HTML only when the posted
      // ServerTheme is neither empty nor "default" in any letter case.
      get { return GetOption("theme", "Default"); }
      set { SetOption("theme", value, "Default"); }
    }

    /// <summary>
    /// Gets or sets the Left Margin of the PDF Page.
    /// </summary>
    [
        DefaultValue(""),
    ]
    public string LeftMargin
    {
      // Margins are kept as raw strings with an empty fallback; nothing here parses them or checks
      // their units.
      get { return GetOption("leftmargin", string.Empty); }
      set { SetOption("leftmargin", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the Right Margin of the PDF Page.
    /// </summary>
    [
        DefaultValue(""),
    ]
    public string RightMargin
    {
      get { return GetOption("rightmargin", string.Empty); }
      set { SetOption("rightmargin", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the Top Margin of the PDF Page.
    /// </summary>
    [
        DefaultValue(""),
    ]
    public string TopMargin
    {
      get { return GetOption("topmargin", string.Empty); }
      set { SetOption("topmargin", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the Bottom Margin of the PDF Page.
    /// </summary>
    [
        DefaultValue(""),
    ]
    public string BottomMargin
    {
      get { return GetOption("bottommargin", string.Empty); }
      set { SetOption("bottommargin", value, string.Empty); }
    }

    /// <summary>
    /// Gets or sets the Append Date on to of the file name.
    /// </summary>
    [
        DefaultValue(true),
    ]
    public bool AppendDate
    {
      // True when unset. On the server, only a posted value that parses as true turns date
      // appending on.
      get { return GetOption("appenddate", true); }
      set { SetOption("appenddate", value, true); }
    }

    /// <summary>
    /// Gets or sets the Clean IFrames.
    /// </summary>
    [
        DefaultValue(true),
    ]
    public bool CleanIFrames
    {
      // The handler passes the posted CleanIFrames value through as a string without parsing it.
      get { return GetOption("cleaniframes", true); }
      set { SetOption("cleaniframes", value, true); }
    }

    /// <summary>
    /// Creates the child controls.
    /// </summary>
    protected override void CreateChildControls()
    {
      // In the designer, only an icon panel is added so the control can be seen on the design
      // surface.
      if (State == ControlState.Designer)
      {
        Panel designerControl = new Panel();
        designerControl.CssClass = "saveaspdf-control icon icon-size32";

        Controls.Add(designerControl);
      }
      else
      {
        // Outside the designer no child markup is added; this attribute hides the outer div.
        Attributes.Add("style", "display:none");
      }

      var ctrl = new HtmlGenericControlInternal();

      // This runs before base.CreateChildControls. The setter writes the encrypted name back into
      // the "associationmethod" option, so every later read of AssociationMethod returns the
      // encrypted form.
      if (ControlHelper.ObfuscateMethodNames)
      {
        AssociationMethod = ControlHelper.EncryptSmartObjectMethodName(AssociationMethod, AssociationSO);
      }

      base.CreateChildControls();
    }
  }
}
