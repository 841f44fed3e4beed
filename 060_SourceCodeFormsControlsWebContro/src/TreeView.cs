namespace SourceCode.Forms.Controls.Web.ControlPack
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using SourceCode.Forms.Controls.Web.ControlPack.Common;
  using SourceCode.Forms.Controls.Web.SDK;
  using SourceCode.Forms.Controls.Web.SDK.Attributes;
  using SourceCode.Forms.Controls.Web.SDK.Utilities;

  /// <summary>
  /// This is the tree browser user control
  /// </summary>
  [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Styles.kendo.common.min.css")]
  [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.kendo.common.min.css")]
  [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.kendo.default.min.css")]
  [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.kendo.rtl.min.css")]

  [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Styles.Tree_Images.css")]

  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.TreeUtil.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Dependency.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.TreeRuleHelper.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.TreeNodes.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.TreeViewMethods.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.TreeViewPopulation.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.TreeViewType.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.TreeView.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.TabHelper.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.SFTreeIconTab.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.TreeIconConfig.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.DisplayTemplatePopup.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.TreeConfigSmartObject.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.RuleConfigurePopup.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.TreeViewConfig.js")]
  [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Config.TreePreviewConfig.js")]
  [ClientTemplate("TreeNodeContainer", TemplateBehaviour.UseRawHtml)]
  [ClientTemplate("TreeNode", TemplateBehaviour.UseRawHtml)]
  [ClientTemplate("SearchItem", TemplateBehaviour.UseRawHtml)]
  [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.Tree")]
  [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.ReferenceTypes")]
  [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.ReferenceAs")]
  [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
  public class TreeView : TemplatedControl
  {
    #region Fields

    /// <summary>
    /// value of none
    /// </summary>
    public const string NONE = "(NONE)";
    #endregion Fields

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="TreeView" /> class
    /// </summary>
    public TreeView()
      : base("div")
    {
      base.Attributes.Add("data-widget", "SCFTreeView");

      // The same script resource is registered under both the style and the script bundle types
      // with the same key and order value.
      base.AddBundleFile("SourceCode.Forms.Controls.Web.ControlPack.Tree", BundleType.StyleInternal, typeof(ControlPackUtil), "SourceCode.Forms.Controls.Web.ControlPack.Common.ControlPackUtils.js", 1);
      base.AddBundleFile("SourceCode.Forms.Controls.Web.ControlPack.Tree", BundleType.ScriptInternal, typeof(ControlPackUtil), "SourceCode.Forms.Controls.Web.ControlPack.Common.ControlPackUtils.js", 1);

      // Schedule Kendo js
      ClientIncludeItem clientInclude = new ClientIncludeItem();
      // The Kendo UI script is scheduled for design time only. At runtime it has to come from
      // elsewhere.
      clientInclude.Type = IncludeType.KendoUIScript;
      clientInclude.IncludeDesignTime = true;
      clientInclude.IncludeRuntime = false;
      ClientIncludeManager.Instance.AddFramework(clientInclude,
      this);

      //// Schedule embedded control client scripts
      clientInclude = new ClientIncludeItem();
      // Control region scripts and the Kendo CSS are included at both design time and runtime.
      clientInclude.Type = IncludeType.ControlRegionScripts;
      clientInclude.IncludeDesignTime = true;
      clientInclude.IncludeRuntime = true;
      ClientIncludeManager.Instance.AddFramework(clientInclude,
      this);

      // Schedule kendo css
      clientInclude = new ClientIncludeItem();

      clientInclude.Type = IncludeType.ControlPackKendoCss;
      clientInclude.IncludeDesignTime = true;
      clientInclude.IncludeRuntime = true;
      ClientIncludeManager.Instance.AddFramework(clientInclude, this);

      // These defaults restate the option defaults. LoadLevel, SelectionType and Delimiter match
      // what their getters already return. ExpandOnLoad false also matches.
      ExpandOnLoad = false;
      LoadLevel = 0;
      SelectionType = "single";
      Delimiter = ";";
      // The int converts implicitly to a pixel Unit, so the default height is 200px. The width
      // fills its container at 100%.
      Height = 200;
      Width = new Unit(100, UnitType.Percentage);
    }
    #endregion Ctor

    #region Public Properties

    /// <summary>
    /// Gets or sets the load level of the tree.
    /// </summary>
    public int LoadLevel
    {
      get
      {
        // Each getter and setter pair passes the same default. Keep them equal so the getter
        // returns the same value whether or not the option was ever set.
        return base.GetOption<int>("loadLevel", 0);
      }

      set
      {
        base.SetOption<int>("loadLevel", value, 0);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tree is visible.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        return base.GetOption<bool>("isvisible", true);
      }

      set
      {
        base.SetOption<bool>("isvisible", value, true);
      }
    }

    /// <summary>
    /// Gets or sets the string the separates multiple values
    /// </summary>
    public string Delimiter
    {
      get { return base.GetOption<string>("delimiter", ";"); }
      set
      {
        base.SetOption<string>("delimiter", value, ";");
      }
    }

    /// <summary>
    /// Gets or sets the string the separates levels of values.
    /// </summary>
    public string PathSeparator
    {
      get { return base.GetOption<string>("pathSeparator", "|"); }
      set
      {
        base.SetOption<string>("pathSeparator", value, "|");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tree expands on load.
    /// </summary>
    public bool ExpandOnLoad
    {
      get
      {
        return base.GetOption<bool>("expandOnLoad", false);
      }

      set
      {
        base.SetOption<bool>("expandOnLoad", value, false);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether search rendering.
    /// </summary>
    public bool ShowSearch
    {
      get
      {
        return base.GetOption<bool>("showSearch", false);
      }

      set
      {
        base.SetOption<bool>("showSearch", value, false);
      }
    }

    /// <summary>
    /// Gets or sets the level to preload in the tree.
    /// </summary>
    public int PreloadLevel
    {
      get
      {
        return base.GetOption<int>("preloadLevel", 1);
      }

      set
      {
        base.SetOption<int>("preloadLevel", value, 1);
      }
    }

    /// <summary>
    /// Gets or sets the definition json for the tree.
    /// </summary>
    public string Definition
    {
      get { return base.GetOption<string>("definition", "[]"); }

      set
      {
        base.SetOption<string>("definition", value, "[]");
      }
    }

    /// <summary>
    /// Gets or sets the selection type of the tree root
    /// </summary>
    public string SelectionType
    {
      get { return base.GetOption<string>("selectionType", "single"); }
      set
      {
        base.SetOption<string>("selectionType", value, "single");
      }
    }
    /// <summary>
    /// Gets or sets the clientID
    /// </summary>
    public string ID
    {
      get { return base.GetOption<string>("id", ""); }
      set
      {
        base.SetOption<string>("id", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the value of the tree.
    /// </summary>
    public string Value
    {
      get
      {
        return base.GetOption<string>("value", "");
      }

      set
      {
        base.SetOption<string>("value", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the json path to show in the tree
    /// </summary>
    public string Path
    {
      get { return base.GetOption<string>("path", ""); }
      set
      {
        base.SetOption<string>("path", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the json path to get the value of the tree
    /// </summary>
    public string ValuePath
    {
      get { return base.GetOption<string>("valuePath", ""); }
      set
      {
        base.SetOption<string>("valuePath", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the name of the next SO level
    /// </summary>
    public string AssociationSO
    {
      get { return base.GetOption<string>("associationSO", ""); }
      set
      {
        base.SetOption<string>("associationSO", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the method of the next SO level
    /// </summary>
    public string AssociationMethod
    {
      get { return base.GetOption<string>("associationMethod", ""); }
      set
      {
        base.SetOption<string>("associationMethod", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the value property of the current SO level
    /// </summary>
    public string ValueProperty
    {
      get { return base.GetOption<string>("valueProperty", ""); }
      set
      {
        base.SetOption<string>("valueProperty", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the parent value of the child SO level
    /// </summary>
    public string ParentValue
    {
      get { return base.GetOption<string>("parentValue", "0"); }
      set
      {
        base.SetOption<string>("parentValue", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tree saves the value as XML; multi-select treeview saves the value as comma delimited string
    /// </summary>
    public bool SaveAsXml
    {
      get
      {
        return base.GetOption<bool>("saveAsXml", false);
      }

      set
      {
        base.SetOption<bool>("saveAsXml", value, false);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the checkbox.
    /// </summary>
    public bool ShowCheckBox
    {
      get
      {
        return base.GetOption<bool>("showCheckBox", false);
      }

      set
      {
        base.SetOption<bool>("showCheckBox", value, false);
      }
    }
    /// <summary>
    /// Gets or sets the water mark text.
    /// </summary>
    /// <value>
    /// The water mark text.
    /// </value>
    public string WaterMarkText
    {
      get
      {
        return base.GetOption<string>("waterMarkText", "");
      }

      set
      {
        base.SetOption<string>("waterMarkText", value, "");
      }
    }
    /// <summary>
    /// Gets or sets the icon source id.
    /// </summary>
    /// <value>
    /// The icon source id.
    /// </value>
    public string IconSourceId
    {
      get { return base.GetOption<string>("iconSourceId", ""); }
      set
      {
        base.SetOption<string>("iconSourceId", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the name of the icon.
    /// </summary>
    /// <value>
    /// The name of the icon.
    /// </value>
    public string IconName
    {
      get { return base.GetOption<string>("iconName", ""); }
      set
      {
        base.SetOption<string>("iconName", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the icon id.
    /// </summary>
    /// <value>
    /// The icon id.
    /// </value>
    public string IconId
    {
      get { return base.GetOption<string>("iconId", ""); }
      set
      {
        base.SetOption<string>("iconId", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the icon image.
    /// </summary>
    /// <value>
    /// The icon image.
    /// </value>
    public string IconImage
    {
      get { return base.GetOption<string>("iconImage", ""); }
      set
      {
        base.SetOption<string>("iconImage", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the icon method.
    /// </summary>
    /// <value>
    /// The icon method.
    /// </value>
    public string IconMethod
    {
      get { return base.GetOption<string>("iconMethod", ""); }
      set
      {
        base.SetOption<string>("iconMethod", value, "");
      }
    }

    /// <summary>
    /// Gets or sets the index of the tab.
    /// </summary>
    /// <value>
    /// The index of the tab.
    /// </value>
    public int TabIndex
    {
      get
      {
        return base.GetOption<int>("tabIndex", 0);
      }

      set
      {
        base.SetOption<int>("tabIndex", value, 0);
      }
    }

    public string ItemValue
    {
      get
      {
        return base.GetOption<string>("itemValue", "");
      }

      set
      {
        base.SetOption<string>("itemValue", value, "");
      }
    }

    public string ItemSource
    {
      get
      {
        return base.GetOption<string>("itemSource", "");
      }

      set
      {
        base.SetOption<string>("itemSource", value, "");
      }
    }

    public string ItemParent
    {
      get
      {
        return base.GetOption<string>("itemParent", "");
      }

      set
      {
        base.SetOption<string>("itemParent", value, "");
      }
    }

    public string SelectedItemID
    {
      get
      {
        return base.GetOption<string>("selectedItemID", "");
      }

      set
      {
        base.SetOption<string>("selectedItemID", value, "");
      }
    }

    public string PopulatedNodePath
    {
      get
      {
        return base.GetOption<string>("populatedNodePath", "");
      }

      set
      {
        base.SetOption<string>("populatedNodePath", value, "");
      }
    }

    public string DisplayValue
    {
      get
      {
        return base.GetOption<string>("displayValue", "");
      }

      set
      {
        base.SetOption<string>("displayValue", value, "");
      }
    }

    public Unit Width { get; set; }

    public Unit Height { get; set; }

    #endregion Public Properties

    #region Public Override Properties

    /// <summary>
    /// Gets the client ID of the server control.
    /// </summary>
    /// <returns>
    /// The client ID of the server control.
    /// </returns>
    public override string ClientID
    {
      get
      {
        // ClientID comes from the "id" option and not from the ASP.NET naming container. If no id
        // was set, this returns an empty string.
        return this.ID;
      }
    }
    #endregion Public Override Properties

    #region Public/Protected Methods

    /// <summary>
    /// OnPreRender
    /// </summary>
    /// <param name="e">EventArgs e</param>
    protected override void OnPreRender(EventArgs e)
    {
      // Visible is forced to true before base pre-render so the control keeps taking part in
      // pre-render. IsVisible is applied later, in RenderAttributes.
      this.Visible = true;
      base.OnPreRender(e);
    }

    /// <summary>
    /// RenderAttributes
    /// </summary>
    /// <param name="writer">HtmlTextWriter writer</param>
    protected override void RenderAttributes(System.Web.UI.HtmlTextWriter writer)
    {
      // Visible is set from the "isvisible" option only while the outer attributes are written,
      // then set back to true. Child rendering and later lifecycle steps therefore always see a
      // visible control, and only the outer element reflects the hidden state.
      this.Visible = this.GetOption<bool>("isvisible", true);
      base.RenderAttributes(writer);
      this.Visible = true;
    }

    /// <summary>
    /// Create child controls
    /// </summary>
    protected override void CreateChildControls()
    {
      this.Attributes.CssStyle.Add("width", Width.ToString());
      this.Attributes.CssStyle.Add("height", Height.ToString());
      this.Attributes.CssStyle.Add("position", "relative"); //necessary to display the loading indicator
      this.CssClass.Add("main");

      PanelInternal treeView = new PanelInternal();
      this.Controls.Add(treeView);

      //This div is created to overlay each node when the tree is disabled at run-time.
      HtmlGenericControl disableOverlay = new HtmlGenericControl("div");

      treeView.CssClass = "stylewrapper border-color";
      treeView.Attributes.CssStyle.Add("height", Height.ToString());

      string className = "search-bar";
      if (!ShowSearch)
      {
        className += " hidden";
      }

      HtmlGenericControl searchBarDiv = new HtmlGenericControl("div");
      searchBarDiv.Attributes.Add("class", className);
      treeView.Controls.Add(searchBarDiv);

      // Create the body for the tree and nodes.
      HtmlGenericControl treeBodyDiv = new HtmlGenericControl("div");
      treeBodyDiv.Attributes.Add("class", "tree-body");
      // A tabindex of -1 lets script focus the body without adding it to the tab order.
      treeBodyDiv.Attributes.Add("tabindex", "-1");
      treeView.Controls.Add(treeBodyDiv);

      if (this.State == Shared.ControlState.Design)
      {
        // These search result containers are only created in Design state and start hidden.
        HtmlGenericControl divSearchItem = new HtmlGenericControl("div");
        divSearchItem.Attributes.Add("class", "search-results hidden top-seperator border-color");
        treeView.Controls.Add(divSearchItem);

        HtmlGenericControl divSearchItemBody = new HtmlGenericControl("div");
        divSearchItemBody.Attributes.Add("class", "inner-body");
        divSearchItem.Controls.Add(divSearchItemBody);
      }

      if (this.ShowSearch)
      {
        // search bar
        SearchBar search = new SearchBar();
        search.ShowSearchButton = false;
        search.ShowClearSearchButton = true;
        search.State = this.State;
        search.Enabled = this.Enabled;
        search.ReadOnly = this.ReadOnly;
        search.Visible = this.Visible;
        searchBarDiv.Controls.Add(search);

        //add more space for watermark text when search is shown
        string className1 = treeBodyDiv.Attributes["class"];
        className1 += " top-seperator";
        treeBodyDiv.Attributes["class"] = className1;
      }

      bool isRendered = this.State != Shared.ControlState.Design;

      if (isRendered)
      {
        // "[]" is the Definition default and means nothing is configured. In that case the
        // watermark is shown instead of sample nodes.
        if (Definition != "[]")
        {
          // Create the Dom for Treeview and NODE structure.
          HtmlGenericControl ulContainerNode = new HtmlGenericControl("ul");
          treeBodyDiv.Controls.Add(ulContainerNode);
          ulContainerNode.Attributes.Add("class", "node-container root first");

          HtmlGenericControl divNodes = new HtmlGenericControl("div");
          ulContainerNode.Controls.Add(divNodes);
          divNodes.Attributes.Add("class", "nodes");

          // Checkboxes are shown when the selection type is not single.
          bool showCheckbox = this.SelectionType.ToUpper() != "SINGLE";

          // Two identical parent nodes are built. When ExpandOnLoad is true, each one is created
          // expanded and gets a child container holding two child nodes.
          HtmlGenericControl divNode1 = null;
          if (this.ExpandOnLoad == true)
          {
            divNode1 = this.CreateNode(Properties.Tree.DesignRenderParentNode, false, true, true, showCheckbox);
          }
          else
          {
            divNode1 = this.CreateNode(Properties.Tree.DesignRenderParentNode, false, true, false, showCheckbox);
          }

          divNodes.Controls.Add(divNode1);
          // The overlay shows with the "preview" class only in Preview state. In every other state
          // it stays hidden.
          disableOverlay.Attributes.Add("class", "disable-overlay " + (this.State != Shared.ControlState.Preview ? "hidden" : "preview"));

          if (this.ExpandOnLoad == true)
          {
            HtmlGenericControl ulChildContainer1 = new HtmlGenericControl("ul");
            ulChildContainer1.Attributes.Add("class", "node-container");
            divNode1.Controls.Add(ulChildContainer1);

            HtmlGenericControl child1Nodes = new HtmlGenericControl("div");
            child1Nodes.Attributes.Add("class", "nodes");
            ulChildContainer1.Controls.Add(child1Nodes);

            child1Nodes.Controls.Add(this.CreateNode(Properties.Tree.DesignRenderChildNode, false, false, false, showCheckbox));
            child1Nodes.Controls.Add(this.CreateNode(Properties.Tree.DesignRenderChildNode, false, false, false, showCheckbox));
          }

          if (this.ExpandOnLoad == true)
          {
            divNode1 = this.CreateNode(Properties.Tree.DesignRenderParentNode, false, true, true, showCheckbox);
          }
          else
          {
            divNode1 = this.CreateNode(Properties.Tree.DesignRenderParentNode, false, true, false, showCheckbox);
          }

          divNodes.Controls.Add(divNode1);

          if (this.ExpandOnLoad == true)
          {
            HtmlGenericControl ulChildContainer2 = new HtmlGenericControl("ul");
            ulChildContainer2.Attributes.Add("class", "node-container");
            divNode1.Controls.Add(ulChildContainer2);

            HtmlGenericControl child2Nodes = new HtmlGenericControl("div");
            child2Nodes.Attributes.Add("class", "nodes");
            ulChildContainer2.Controls.Add(child2Nodes);

            child2Nodes.Controls.Add(this.CreateNode(Properties.Tree.DesignRenderChildNode, false, false, false, showCheckbox));
            child2Nodes.Controls.Add(this.CreateNode(Properties.Tree.DesignRenderChildNode, false, false, false, showCheckbox));
          }
        }
        else
        {
          //Added watermark, when the definition is empty
          HtmlGenericControl waterMarkTextSpan = new HtmlGenericControl("span");
          waterMarkTextSpan.Attributes.Add("class", "watermark");
          // InnerHtml writes WaterMarkText without encoding, so any markup in the text is rendered
          // as markup.
          waterMarkTextSpan.InnerHtml = this.WaterMarkText;

          HtmlGenericControl divWater = new HtmlGenericControl("div");
          divWater.Controls.Add(waterMarkTextSpan);
          divWater.Attributes.Add("class", "watermark");
          treeBodyDiv.Controls.Add(divWater);
          disableOverlay.Attributes.Add("class", "disable-overlay " + (this.State != Shared.ControlState.Preview ? "hidden" : "preview"));
          treeView.Controls.Add(disableOverlay);
        }
      }
      else
      {
        // This branch runs in the Design state. It emits the raw TreeNodeContainer template with
        // its isRoot token set to "root", in place of built nodes.
        Template container = this.GetTemplate("TreeNodeContainer", TemplateBehaviour.UseRawHtml);
        container.SetToken("isRoot", "root");
        treeBodyDiv.Controls.Add(container.Literal);

        HtmlGenericControl waterMarkTextSpan = new HtmlGenericControl("span");
        waterMarkTextSpan.Attributes.Add("class", "watermark");
        waterMarkTextSpan.InnerHtml = this.WaterMarkText;

        HtmlGenericControl divWater = new HtmlGenericControl("div");
        divWater.Controls.Add(waterMarkTextSpan);
        divWater.Attributes.Add("class", "watermark");
        treeBodyDiv.Controls.Add(divWater);
        disableOverlay.Attributes.Add("class", "disable-overlay " + (this.State != Shared.ControlState.Preview ? "hidden" : "preview"));
        treeView.Controls.Add(disableOverlay);
      }

      // The "empty" class is added on every path, whether or not sample nodes were built.
      CssClass.Add("empty");

      //Adding tabIndex for the Treeview, so user can focus the Treeview with PageUp/Down key.
      // If tab Index is passed as 0 (zero), screen reader will readout Treeview control along with the tab indexing indicator.
      if (this.TabIndex > -1)
      {
        Attributes.Add("tabindex", this.TabIndex.ToString());
      }

      //Don't need disable overlay to render in design mode
      if (isRendered)
      {
        this.Controls.Add(disableOverlay);
      }

      // Create loading indicator
      var loadingIndicator = new PanelInternal();
      // The loading and search indicators are always created. The search indicator starts hidden.
      loadingIndicator.CssClass = "sfc-treeview populating-indicator";
      this.Controls.Add(loadingIndicator);

      // Create search indicator
      var searchIndicator = new PanelInternal();
      searchIndicator.CssClass = "cp-tree-node-search-indicator hidden";
      HtmlGenericControl indicatorText = new HtmlGenericControl("div");
      indicatorText.Attributes.Add("class", "indicator-text");
      indicatorText.InnerText = "Searching...";
      searchIndicator.Controls.Add(indicatorText);
      this.Controls.Add(searchIndicator);

      if (ControlHelper.ObfuscateMethodNames && !string.IsNullOrEmpty(this.IconMethod))
      {
        this.IconMethod = ControlHelper.EncryptSmartObjectMethodName(this.IconMethod, this.IconSourceId);
      }

      base.CreateChildControls();
    }

    #endregion Public/Protected Methods

    #region Private Methods
    /// <summary>
    /// Create a  node in tree
    /// </summary>
    /// <param name="header">header text for node</param>
    /// <param name="icon">include icon on node</param>
    /// <param name="expander">-/+ sign</param>
    /// <param name="expanded">expanded +/- state</param>
    /// <param name="checkBox">include checkbox on node</param>
    /// <returns></returns>
    private HtmlGenericControl CreateNode(string header, bool icon, bool expander, bool expanded, bool checkBox)
    {
      HtmlGenericControl liNode1 = new HtmlGenericControl("li");

      // The class list is built from the flags. For example, expanded false with expander false
      // gives "node populated collapsed empty". Expanded true with expander true gives "node
      // populated expanded".
      string s = "node populated";
      if (expanded)
      {
        s += " expanded";
      }
      else
      {
        s += " collapsed";
      }

      // A node without an expander gets "empty", which marks it as a leaf. The expander span is
      // still emitted.
      if (!expander)
      {
        s += " empty";
      }

      liNode1.Attributes.Add("class", s);

      HtmlGenericControl divContent1 = new HtmlGenericControl("div");
      divContent1.Attributes.Add("class", "content");

      HtmlGenericControl divExpander1 = new HtmlGenericControl("span");
      divExpander1.Attributes.Add("class", "expander-container");
      HtmlGenericControl spanExpander1 = new HtmlGenericControl("span");
      spanExpander1.Attributes.Add("class", "expander");
      divExpander1.Controls.Add(spanExpander1);
      divContent1.Controls.Add(divExpander1);

      // Checkbox on the node
      if (checkBox)
      {
        HtmlGenericControl spanCheckboxParent = new HtmlGenericControl("span");
        HtmlGenericControl labelControl = new HtmlGenericControl("label");
        HtmlGenericControl inputControl = new HtmlGenericControl("input");
        HtmlGenericControl spanControl = new HtmlGenericControl("span");
        HtmlGenericControl spanControl1 = new HtmlGenericControl("span");
        HtmlGenericControl spanControl2 = new HtmlGenericControl("span");

        spanCheckboxParent.Attributes.Add("class", "checkbox-parent");
        labelControl.Attributes.Add("class", "input-control checkbox");
        inputControl.Attributes.Add("class", "input-control propertyGridPropertyEditCheckBox");
        inputControl.Attributes.Add("type", "checkbox");
        inputControl.Attributes.Add("value", "on");
        spanControl.Attributes.Add("class", "input-control-img");
        spanControl1.Attributes.Add("class", "input-control checkbox");
        spanControl2.Attributes.Add("class", "input-control-text");

        labelControl.Controls.Add(inputControl);
        labelControl.Controls.Add(spanControl);
        labelControl.Controls.Add(spanControl1);
        labelControl.Controls.Add(spanControl2);
        spanCheckboxParent.Controls.Add(labelControl);
        divContent1.Controls.Add(spanCheckboxParent);
      }

      HtmlGenericControl divHeader1 = new HtmlGenericControl("div");
      divHeader1.Attributes.Add("class", "header");
      divContent1.Controls.Add(divHeader1);
      HtmlGenericControl divLiteral1 = new HtmlGenericControl("span");
      // The header is written as raw HTML and is not encoded.
      divLiteral1.InnerHtml = header;
      divLiteral1.Attributes.Add("class", "text");
      divHeader1.Controls.Add(divLiteral1);

      liNode1.Controls.Add(divContent1);
      return liNode1;
    }

    /// <summary>
    /// Renders the icon
    /// </summary>
    /// <remarks>If, There is only one node or iconusage is NONE icon wont render</remarks>
    /// <returns>as boolean to indicate true or false</returns>
    private bool RenderIcon()
    {
      // This is a plain substring test on the JSON text. It only matches "iconUsage":"NONE"
      // written with no whitespace around the colon. An empty definition "[]" also returns false.
      if (this.Definition == "[]" || this.Definition.Contains("\"iconUsage\":\"NONE\""))
      {
        return false;
      }

      return true;
    }

    #endregion
  }
}
