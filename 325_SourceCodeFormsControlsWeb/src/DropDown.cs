namespace SourceCode.Forms.Controls.Web
{
  using SourceCode.Forms.Controls.Web.Shared;
  using SourceCode.Forms.Controls.Web.Shared.Base.Common;
  using SourceCode.Forms.Controls.Web.Utilities;
  using System;
  using System.Web.UI;
  using System.Web.UI.WebControls;

  /// <summary>
  /// Server side DropDown control
  /// </summary>
  public class DropDown : BaseControl
  {
    /// <summary>
    /// WebStyleBuilder
    /// </summary>
    private WebStyleBuilder _webStyleBuilder;
    private Unit _width;
    /// <summary>
    /// Both the design-time and runtime defaults are 100%.
    /// </summary>
    private Unit _defaultWidth = new Unit(100, UnitType.Percentage);
    private Unit _defaultRuntimeWidth = new Unit(100, UnitType.Percentage);

    /// <summary>
    /// Server side control to display values as a drop list.
    /// </summary>
    public DropDown() : base()
    {
            ControlHelper.HandleExtraPaths(this, null, new[] { @"DropDownBehaviour:SourceCode.Forms.Controls.Web.DropDown.JS.DropDownBehavior.js" });

      this.Name = "DropDown";
      this.StyleSheetName = "DropDown";
      this.FriendlyName = "DropDown";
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
    /// Gets or sets the value of the form-level tab index of the control. This property is deprecated in favor of TabIndex that does not conflict with ASP.NET definition.
    /// </summary>
    public int FormLevelTabIndex { get; set; }

    /// <summary>
    /// Gets or sets the display template for the control
    /// </summary>
    private string _displayTemplate;
    public string DisplayTemplate
    {
      get
      {
        return this._displayTemplate;
      }

      set
      {
        this._displayTemplate = value;
      }
    }

    /// <summary>
    /// Gets or sets the value property
    /// </summary>
    private string _valueProperty;
    public string ValueProperty
    {
      get
      {
        return this._valueProperty;
      }

      set
      {
        this._valueProperty = value;
      }
    }

    /// <summary>
    /// Gets or sets the associated SO
    /// </summary>
    private string _associationSO;
    public string AssociationSO
    {
      get
      {
        return this._associationSO;
      }

      set
      {
        this._associationSO = value;
      }
    }

    /// <summary>
    /// Gets or sets the association method
    /// </summary>
    private string _associationMethod = null;
    public string AssociationMethod
    {
      get
      {
        return this._associationMethod;
      }

      set
      {
        this._associationMethod = value;
      }
    }

    /// <summary>
    /// Gets or sets the associated Join property
    /// </summary>
    private string _associatedJoinProperty;
    public string AssociatedJoinProperty
    {
      get
      {
        return this._associatedJoinProperty;
      }

      set
      {
        this._associatedJoinProperty = value;
      }
    }

    /// <summary>
    /// Gets or sets Display SO
    /// </summary>
    private string _displaySO;
    public string DisplaySO
    {
      get
      {
        return this._displaySO;
      }

      set
      {
        this._displaySO = value;
      }
    }

    /// <summary>
    /// Gets or sets the Display Method
    /// </summary>
    private string _displayMethod;
    public string DisplayMethod
    {
      get
      {
        return this._displayMethod;
      }

      set
      {
        this._displayMethod = value;
      }
    }

    /// <summary>
    /// Gets or sets the Display Join property
    /// </summary>
    private string _displayJoinProperty;
    public string DisplayJoinProperty
    {
      get
      {
        return this._displayJoinProperty;
      }

      set
      {
        this._displayJoinProperty = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control should be visile or hidden
    /// </summary>
    private bool _isVisible = true;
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

    /// <summary>
    /// Gets or sets a value indicating whether a additional item at the top of the display list should provide an empty selection.
    /// </summary>
    private bool _allowEmptySelection = true;
    public bool AllowEmptySelection
    {
      get
      {
        return this._allowEmptySelection;
      }

      set
      {
        this._allowEmptySelection = value;
      }
    }

    /// <summary>
    /// Gets or sets watermarking text
    /// </summary>
    private string _waterMarkText = "";
    public string WaterMarkText
    {
      get
      {
        return this._waterMarkText;
      }

      set
      {
        this._waterMarkText = value;
      }
    }

    /// <summary>
    ///  Gets or sets the width of a button control.
    /// </summary>
    /// <value>The width.</value>
    public Unit Width
    {
      get
      {
        return this._width;
      }

      set
      {
        this._width = value;
      }
    }

    /// <summary>
    /// Gets or sets tool tip text
    /// </summary>
    private string _toolTip = "";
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

    /// <summary>
    /// Gets or sets the type of the data source
    /// </summary>
    private string _dataSourceType = "";
    public string DataSourceType
    {
      get
      {
        return this._dataSourceType;
      }

      set
      {
        this._dataSourceType = value;
      }
    }

    /// <summary>
    /// Gets or sets fixed list items
    /// </summary>
    private string _fixedListItems = "";
    public string FixedListItems
    {
      get
      {
        return this._fixedListItems;
      }

      set
      {
        this._fixedListItems = value;
      }
    }

    private string _accessibilityText = "";

    public string AccessibilityText
    {
      get
      {
        // Falls back to Name only when the value is null or empty. Whitespace is kept, unlike the
        // other controls.
        return string.IsNullOrEmpty(_accessibilityText) ? Name : _accessibilityText;
      }

      set
      {
        this._accessibilityText = value;
      }
    }

    /// <summary>
    /// Gets or sets the TabIndex of the DropDown control
    /// </summary>
    public short TabIndex { get; set; }

    public string DefaultSOProperty { get; set; }

    /// <summary>
    /// Creates and populates child controls on the web page.
    /// </summary>
    protected override void CreateChildControls()
    {
      DropDownListInternal selectControl = new DropDownListInternal();
      selectControl.ControlID = this.ControlID + "_DropDown";
      selectControl.CssClass = "input-control";

      // Only the Runtime state adds the runtime class.
      if (State == ControlState.Runtime)
      {
        selectControl.CssClass += " runtime";
      }

      selectControl.ToolTip = this._toolTip;
      selectControl.Enabled = IsParentEnabled && IsEnabled;
      selectControl.TabIndex = this.TabIndex;
      // Uses the property, so Name is sent when no text is set.
      selectControl.Attributes.Add("data-accessibilitytext", this.AccessibilityText);
      if (IsReadOnly || IsParentReadOnly)
      {
        selectControl.Attributes.Add("data-readonly", "readonly");
      }

      if (!this.IsVisible)
      {
        selectControl.Attributes.Add("data-isvisible", "false");
      }

      // The select is always emitted hidden. Visibility, read-only and empty-selection state
      // travel to the client behaviour as data- attributes.
      selectControl.Style.Add("display", "none");

      if (this._allowEmptySelection)
      {
        selectControl.Attributes.Add("data-allowemptyselection", "allowemptyselection");
      }

      this._webStyleBuilder.SetStyles(this.Styles, selectControl);

      // Styles must hold at least one entry. An explicit Width applies only when that style has no
      // width; every other case uses 100%. Percentage units keep "%" and all other units are
      // written as px, e.g. 250px gives "250px".
      if (string.IsNullOrEmpty(this.Styles[0].Width) && !Width.IsEmpty)
      {
        selectControl.Style.Add("width", Width.Value + ((Width.Type == UnitType.Percentage) ? "%" : "px"));
      }

      else
      {
        selectControl.Style.Add("width", "100%");
      }

      this.Controls.Add(selectControl);

      DropDownExtender extender = new DropDownExtender();
      extender.ControlID = this.ControlID;
      extender.TargetControlID = this.ControlID + "_Dropdown";
      extender.ValueProperty = this._valueProperty;
      extender.DisplayTemplate = this._displayTemplate;
      extender.AssociationSO = this._associationSO;
      extender.AssociationMethod = this._associationMethod;
      extender.AssociatedJoinProperty = this._associatedJoinProperty;
      extender.DisplaySO = this._displaySO;
      extender.DisplayMethod = this._displayMethod;
      extender.DisplayJoinProperty = this._displayJoinProperty;
      extender.IsVisible = this.IsVisible;
      extender.IsParentVisible = this.IsParentVisible;
      extender.IsEnabled = this.IsEnabled;
      extender.IsParentEnabled = this.IsParentEnabled;
      extender.AllowEmptySelection = this._allowEmptySelection;
      extender.DataSourceType = this._dataSourceType;
      extender.FixedListItems = this._fixedListItems;
      extender.IsParentReadOnly = this.IsParentReadOnly;
      extender.IsReadOnly = this.IsReadOnly;
      extender.WaterMarkText = this._waterMarkText;
      // An unset Width is sent to the client as "100%".
      extender.Width = !(this.Width.IsEmpty) ? this.Width.ToString() : "100%";
      extender.TabIndex = this.TabIndex;
      extender.DefaultSOProperty = this.DefaultSOProperty;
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
    /// <param name="writer">The object that receives control content.</param>
    public override void RenderControl(HtmlTextWriter writer)
    {
      //// First render base class implementation
      base.RenderControl(writer);

      if ((this.State == ControlState.DesignBrowser) || (this.State == ControlState.RuntimeBrowser))
      {
        // The preview list is built with the watermark text.
        DropDownListInternal selectControl = new DropDownListInternal(true, this._waterMarkText);
        selectControl.ControlID = this.ControlID + "_Dropdown";
        // A set Width always wins. Otherwise the design-time or runtime default applies, and both
        // are 100%.
        selectControl.Width = (!(_width.IsEmpty)) ? _width : (this.State == ControlState.DesignBrowser) ? this._defaultWidth : this._defaultRuntimeWidth;
        // This replaces any class. Only the read-only marker is set, and only when this control or
        // its parent is read-only.
        selectControl.CssClass = (IsReadOnly || IsParentReadOnly) ? " read-only" : "";
        if (this.State == ControlState.RuntimeBrowser)
        {
          // The runtime preview is always disabled.
          selectControl.Enabled = false;
        }
        else
        {
          selectControl.Enabled = IsEnabled && IsParentEnabled;
        }

        // Style settings are applied to the preview at design time only.
        if (!(this.State == ControlState.RuntimeBrowser))
        {
          this._webStyleBuilder.SetStyles(this.Styles, selectControl);
        }

        selectControl.RenderControl(writer);
      }
    }
  }
}
