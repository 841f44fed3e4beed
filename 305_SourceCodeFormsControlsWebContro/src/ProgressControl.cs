using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Utilities;

[assembly: TagPrefix("SourceCode.Forms.Controls.Web.ControlPack", "sfcp")]

namespace SourceCode.Forms.Controls.Web.ControlPack
{
  /// <summary>
  /// Progress server control to be used on forms.
  /// </summary>
  [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.Install.Register.xml")]
  [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.Progress")]
  [ClientTemplate("MetroStep", TemplateBehaviour.Shared)]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.ProgressWidget_Metro.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.ProgressWidget.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.ProgressType.js")]
  public class ProgressControl : TemplatedControl
  {
    private const string WidgetName = "SFCProgress";

    /// <summary>
    /// Renders as a div; the data-widget attribute carries WidgetName for the client scripts listed
    /// above.
    /// </summary>
    public ProgressControl()
      : base("div")
    {

      Attributes.Add("data-widget", WidgetName);
    }

    #region Properties

    /// <summary>
    /// Width of the control.
    /// </summary>
    public Unit Width
    {
      get
      {
        // An unset width means 100%, so the control fills its container.
        return GetOption<Unit>("width", new Unit(100, UnitType.Percentage));
      }

      set
      {
        SetOption<Unit>("width", value, new Unit(100, UnitType.Percentage));
      }
    }

    /// <summary>
    /// The name of the service object that is used to fill the source user control.
    /// </summary>
    public string AssociationSO
    {
      get
      {
        return GetOption<string>("associationSO", string.Empty);
      }

      set
      {
        SetOption<string>("associationSO", value, string.Empty);
      }
    }

    /// <summary>
    /// The name of the service object method that is used to fill the source user control.
    /// </summary>
    public string AssociationMethod
    {
      get
      {
        return GetOption<string>("associationMethod", string.Empty);
      }

      set
      {
        SetOption<string>("associationMethod", value, string.Empty);
      }
    }

    /// <summary>
    /// The name xml node within the Association service object used to fill the source user control.
    /// </summary>
    public string AssociatedJoinProperty
    {
      get
      {
        return GetOption<string>("associatedJoinProperty", string.Empty);
      }

      set
      {
        SetOption<string>("associatedJoinProperty", value, string.Empty);
      }
    }

    /// <summary>
    /// The name xml node within the Association service object that defines a default value.
    /// </summary>
    public string DefaultSOProperty
    {
      get
      {
        return GetOption<string>("DefaultSOProperty", "");
      }

      set
      {
        SetOption<string>("DefaultSOProperty", value, "");
      }
    }

    /// <summary>
    /// The name of the service object that is used to fill the user control.
    /// </summary>
    public string DisplaySO
    {
      get
      {
        return GetOption<string>("displaySO", string.Empty);
      }

      set
      {
        SetOption<string>("displaySO", value, string.Empty);
      }
    }

    /// <summary>
    /// The name of the service object method that is used to fill the user control.
    /// </summary>
    public string DisplayMethod
    {
      get
      {
        return GetOption<string>("displayMethod", string.Empty);
      }

      set
      {
        SetOption<string>("displayMethod", value, string.Empty);
      }
    }

    /// <summary>
    /// The xml node within the service object method that is used to fill the user control.
    /// </summary>
    public string DisplayJoinProperty
    {
      get
      {
        return GetOption<string>("displayJoinProperty", string.Empty);
      }

      set
      {
        SetOption<string>("displayJoinProperty", value, string.Empty);
      }
    }

    /// <summary>
    /// The template used to display fields from the service object.
    /// </summary>
    public string DisplayTemplate
    {
      get
      {
        return GetOption<string>("displayTemplate", string.Empty);
      }

      set
      {
        SetOption<string>("displayTemplate", value, string.Empty);
      }
    }

    /// <summary>
    /// The key property of the selected item.
    /// </summary>
    public string ValueProperty
    {
      get
      {
        return GetOption<string>("valueProperty", string.Empty);
      }

      set
      {
        SetOption<string>("valueProperty", value, string.Empty);
      }
    }

    /// <summary>
    /// The type of the data source.
    /// </summary>
    public string DataSourceType
    {
      get
      {
        return GetOption<string>("dataSourceType", string.Empty);
      }

      set
      {
        SetOption<string>("dataSourceType", value, string.Empty);
      }
    }

    /// <summary>
    /// The value of the fixed list items.
    /// </summary>
    public string FixedListItems
    {
      get
      {
        return GetOption<string>("FixedListItems", string.Empty);
      }

      set
      {
        SetOption<string>("FixedListItems", value, string.Empty);
      }
    }

    /// <summary>
    /// Indicates if the UserControl should be enabled.
    /// </summary>
    public bool IsEnabled
    {
      get
      {
        return GetOption<bool>("isEnabled", true);
      }

      set
      {
        SetOption<bool>("isEnabled", value, true);
      }
    }

    /// <summary>
    /// Indicates if the UserControl should be visible.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        return GetOption<bool>("isVisible", true);
      }

      set
      {
        SetOption<bool>("isVisible", value, true);
      }
    }

    /// <summary>
    /// Indicates if the progress UserControl is ReadOnly.
    /// </summary>
    public bool IsReadOnly
    {
      get { return GetOption<bool>("isreadonly", false); }

      set { SetOption<bool>("isreadonly", value, false); }
    }

    /// <summary>
    /// Used to bind an HTML element to the control,
    /// the value to the element will be handled by the control
    /// </summary>
    public string SelectedID
    {
      get { return GetOption<string>("selectedId", string.Empty); }

      set { SetOption<string>("selectedId", value, string.Empty); }
    }

    /// <summary>
    /// Used to bind an HTML element to the control,
    /// the value to the element will be handled by the control
    /// </summary>
    public string InProgressID
    {
      get { return GetOption<string>("inProgressId", string.Empty); }

      set { SetOption<string>("inProgressId", value, string.Empty); }
    }

    /// <summary>
    /// The position of the tab used when navigating by using the keyboard
    /// </summary>
    public int TabIndex
    {
      get { return GetOption<int>("tabIndex", -1); }

      set { SetOption<int>("tabIndex", value, -1); }
    }

    #region Miscellaneous
    /// <summary>
    /// The mode of the progress control - Metro or Breadcrumb.
    /// </summary>
    public UsageMode Mode
    {
      get { return GetOption<UsageMode>("mode", UsageMode.Metro); }
      set { SetOption<UsageMode>("mode", value, UsageMode.Metro); }
    }
    
    /// <summary>
    /// Get or Set the accessibility text for the control
    /// default is the name property
    /// </summary>
    public string AccessibilityText
    {
      // With no stored value this falls back to Name, so the screen reader label is never left
      // blank while the control has a name.
      get { return GetOption<string>("accessibilityText", Name); }

      set { SetOption<string>("accessibilityText", value, null); }
    }
    #endregion

    #endregion


    #region Overrides

    /// <summary>
    /// Create the child controls.
    /// </summary>
    protected override void CreateChildControls()
    {
      // Writes the getter's result back, so a label resolved from Name is passed to SetOption like
      // one set explicitly.
      AccessibilityText = AccessibilityText;
      // The default width gives "width:100%;".
      Attributes.Add("style", string.Format("width:{0};", Width.ToString()));

      // The label div gets this exact id through ClientIDMode.Static, so aria-labelledby points at
      // it. Changing either side breaks the link.
      var label = $"{ClientID}_accessibilityLabel";
      Attributes.Add("aria-labelledby", label);
      Attributes.Add("role", "application");

      PanelInternal container = new PanelInternal { CssClass = "stylewrapper" };

      // Sample steps are drawn only for Metro at design time. Breadcrumb gets an empty container
      // here.
      if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.DesignTime || this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.DesignTimeMockup)
      {
        if (Mode == UsageMode.Metro)
        {
          HtmlGenericControl metro = new HtmlGenericControl("span");
          metro.Attributes.Add("class", "container metro");

          container.Controls.Add(metro);
          {
            var staticItems = new List<StaticItem>();

            // The data source type is compared case-insensitively. FixedListItems must be a JSON
            // array of StaticItem. Malformed JSON throws from Deserialize and is not caught here.
            if (DataSourceType.ToLowerInvariant().Equals("static") && !string.IsNullOrEmpty(FixedListItems))
            {
              JavaScriptSerializer ser = new JavaScriptSerializer();
              staticItems = ser.Deserialize<List<StaticItem>>(FixedListItems);
            }
            else
            {
              // Without a static list, five placeholders appear. With StepText "Step {0}" they
              // read "Step 1" to "Step 5", with values "1" to "5".
              int stepCount = 5;

              for (int step = 1; step <= stepCount; step++)
              {
                var value = string.Format(Properties.Progress.StepText, step);

                staticItems.Add(new StaticItem() { Display = value, Value = step.ToString() });
              }
            }

            foreach (var item in CreateSteps(staticItems))
            {
              metro.Controls.Add(item);
            }
          }
        }
      }

      // Only run time gets the "runtime" class and the form styles. Design time shows the unstyled
      // wrapper.
      if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Runtime)
      {
        container.CssClass += " runtime";

        // Styles are written to the inner container's attributes, not to the outer div, which
        // keeps only its width. Only borders, margins, padding, background and fonts are applied.
        new WebStyleBuilder
        {
          DoBorders = true,
          DoMargins = true,
          DoPadding = true,
          DoBackground = true,
          DoFonts = true
        }.SetStyles(Styles, container.Attributes);
      }

      var accessibilityLabel = new HtmlGenericControl();
      accessibilityLabel.TagName = "div";
      accessibilityLabel.ClientIDMode = ClientIDMode.Static;
      accessibilityLabel.ID = label;
      accessibilityLabel.Attributes.Add("class", "accessibility-label");
      accessibilityLabel.InnerText = AccessibilityText;

      // The label is added before the step container, then the hidden SVG sprite sheet from the
      // assembly resources follows.
      Controls.Add(accessibilityLabel);
      Controls.Add(container);
      Controls.Add(ControlPackUtil.AddSVGToWrapper(
        ControlPackUtil.ReadResource(
          "SourceCode.Forms.Controls.Web.ControlPack.Resources.Image.ProgressSpriteSheet.svg",
          Assembly.GetExecutingAssembly()),
        "progress-control-svg-wrapper hidden"));

      base.CreateChildControls();
    }

    /// <summary>
    /// Builds one template literal per item, in list order. An empty list gives no steps.
    /// </summary>
    private List<LiteralControl> CreateSteps(List<StaticItem> items)
    {
      var result = new List<LiteralControl>();

      for (var i = 0; i < items.Count; i++)
      {
        var step = GetTemplate("MetroStep", TemplateBehaviour.Shared);

        // Sets the position token. A single item is "only". Otherwise the first is "first", the
        // last is "last" and the rest get "". For three items that gives "first", "", "last".
        if (i == 0)
        {
          var position = "";

          if (items.Count == 1)
          {
            position = "only";
          }
          else
            position = "first";

          step.SetToken("position", position);
        }
        else if (i == items.Count - 1)
        {
          step.SetToken("position", "last");
        }
        else
          step.SetToken("position", "");

        step.SetToken("title", items[i].Display);

        result.Add(step.Literal);
      }

      return result;
    }

    protected override void OnPreRender(EventArgs e)
    {
      // ASP.NET skips rendering controls whose Visible is false. Forcing it true keeps the markup
      // on the page even when the control is configured as hidden.
      Visible = true;
      base.OnPreRender(e);
    }

    protected override void RenderAttributes(HtmlTextWriter writer)
    {
      // The base class sees the configured visibility only while it writes attributes. Visible is
      // set back to true afterwards so the contents still render.
      Visible = GetOption<bool>("isvisible", true);
      base.RenderAttributes(writer);
      Visible = true;
    }

    #endregion
  }
}
