/*
 * Renders a checkbox inside an outer panel and adds a CheckBoxExtender that carries its enabled,
 * read-only, visible and tab settings to the client. CreateChildControls builds these children for
 * the live form. It links the extender to the checkbox through the ID ControlID plus "_CheckBox".
 * RenderControl instead renders a separate preview checkbox, in a panel marked "designtime", in
 * the DesignBrowser and RuntimeBrowser states.
 */
namespace SourceCode.Forms.Controls.Web
{
  using System.Web.UI;
  using SourceCode.Forms.Controls.Web.Shared;
  using SourceCode.Forms.Controls.Web.Shared.Base.Common;
  using SourceCode.Forms.Controls.Web.Utilities;
  using SourceCode.Forms.Web.Controls.Input;

  public class CheckBox : BaseControl
  {
    private WebStyleBuilder _webStyleBuilder;
    private bool _isVisible = true;
    /// <summary>
    /// Starts empty and is used as the checkbox label in both the live control and the preview.
    /// </summary>
    private string _text = "";
    private string _toolTip = "";
    private bool _isChecked = false;
    private string _accessibilityText = "";

    public CheckBox()
    {
      // Registers the client behaviour script under the CheckBoxBehaviour key.
      ControlHelper.HandleExtraPaths(this, null, new[] { @"CheckBoxBehaviour:SourceCode.Forms.Controls.Web.CheckBox.JS.CheckBoxBehavior.js" });
      this.Name = "CheckBox";
      this.FriendlyName = "CheckBox";
      this._webStyleBuilder = new WebStyleBuilder();
      this._webStyleBuilder.DoBorders = false;
      this._webStyleBuilder.DoColumnSpacing = false;
      this._webStyleBuilder.DoFonts = true;
      this._webStyleBuilder.DoMargins = false;
      this._webStyleBuilder.DoPadding = false;
      this._webStyleBuilder.DoTextAlign = false;
      this._webStyleBuilder.DoVerticalAlign = false;
      this._webStyleBuilder.DoBackground = true;
    }

    /// <summary>
    /// Write-only; the value is read back only as the checkbox label.
    /// </summary>
    public string Text
    {
      set
      {
        this._text = value;
      }
    }

    public bool IsVisible
    {
      get
      {
        return this._isVisible;
      }

      set
      {
        this._isVisible = value;
      }
    }

    public bool IsChecked
    {
      get
      {
        return this._isChecked;
      }

      set
      {
        this._isChecked = value;
      }
    }

    public string Tooltip
    {
      get
      {
        return this._toolTip;
      }

      set
      {
        this._toolTip = value;
      }
    }

    public string AccessibilityText
    {
      get
      {
        // Falls back to ControlName when the stored text is null, empty or whitespace; the child
        // checkbox receives the raw field instead.
        return string.IsNullOrWhiteSpace(this._accessibilityText) ? ControlName : this._accessibilityText;
      }

      set
      {
        this._accessibilityText = value;
      }
    }

    /// <summary>
    /// Gets or sets the TabIndex of the CheckBox control
    /// </summary>
    public short TabIndex { get; set; }

    protected override void CreateChildControls()
    {
      PanelInternal outerPanel = new PanelInternal();
      outerPanel.CssClass = "checkbox-outer-panel";
      // A hidden control is still built, but its panel gets display none and the extender is given
      // IsVisible false.
      if (!this.IsVisible)
      {
        outerPanel.Style.Add("display", "none");
      }

      this.Controls.Add(outerPanel);

      Checkbox checkbox = new Checkbox();
      checkbox.ID = this.ControlID + "_CheckBox";
      checkbox.Name = this.ControlName;
      checkbox.Label = this._text;
      checkbox.Description = this._toolTip;
      // The checked state is also written as a lower-case string, "true" or "false".
      checkbox.DefaultValue = this.IsChecked.ToString().ToLower();
      checkbox.Checked = this.IsChecked;
      // Read-only or disabled when either this control or its parent is.
      checkbox.ReadOnly = this.IsReadOnly || this.IsParentReadOnly;
      checkbox.Disabled = !(this.IsParentEnabled && this.IsEnabled);
      checkbox.TabIndex = this.TabIndex;
      checkbox.AccessibilityText = this._accessibilityText;
      checkbox.SvgTemplate = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.CheckBox.Resources.checkbox.svg");
      // ASP.NET removes a control from its previous collection when it is added to another, so
      // after the next line the checkbox's parent is the outer panel.
      this.Controls.Add(checkbox);
      outerPanel.Controls.Add(checkbox);

      CheckBoxExtender extender = new CheckBoxExtender();
      extender.ControlID = this.ControlID;
      // Must match the checkbox ID set above, which is the only link between the extender and the
      // checkbox.
      extender.TargetControlID = this.ControlID + "_CheckBox";
      extender.IsVisible = this.IsVisible;
      extender.IsParentVisible = this.IsParentVisible;
      extender.IsEnabled = this.IsEnabled;
      extender.IsParentEnabled = this.IsParentEnabled;
      extender.IsParentReadOnly = this.IsParentReadOnly;
      extender.IsReadOnly = this.IsReadOnly;
      extender.TabIndex = this.TabIndex;
      this.Controls.Add(extender);

      //// Invoke the base class implementation
      //// By default, this ensures that a control's children and label will be
      //// rendered into an HtmlGenericControl of type div.
      base.CreateChildControls();
    }

    /// <summary>
    /// This method generates markup based on the view type
    /// (design & run time).
    /// </summary>
    /// <param name="writer">object that receives the control content</param>
    public override void RenderControl(HtmlTextWriter writer)
    {
      //// First render base class implementation
      base.RenderControl(writer);

      // Only these two states get a preview; it has no ID and is not tied to any extender.
      if ((this.State == ControlState.DesignBrowser) || (this.State == ControlState.RuntimeBrowser))
      {
        PanelInternal outerPanel = new PanelInternal();
        outerPanel.CssClass = "checkbox-outer-panel designtime";
        this.Controls.Add(outerPanel);

        Checkbox checkbox = new Checkbox();
        checkbox.Name = this.ControlName;
        checkbox.Label = this._text;
        checkbox.IsVisible = true;
        checkbox.Checked = this.IsChecked;
        checkbox.AccessibilityText = this._accessibilityText;
        checkbox.ReadOnly = this.IsReadOnly || this.IsParentReadOnly;
        checkbox.SvgTemplate = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.CheckBox.Resources.checkbox.svg");
        // RuntimeBrowser previews are always disabled; at design time the checkbox follows the
        // enabled state of the control and its parent.
        if (this.State == ControlState.RuntimeBrowser)
        {
          checkbox.Disabled = true;
        }
        else
        {
          checkbox.Disabled = !(this.IsEnabled && this.IsParentEnabled);
        }

        outerPanel.Controls.Add(checkbox);
        outerPanel.RenderControl(writer);
      }
    }
  }
}
