/*
 * Renders one tab as an anchor whose class list, inline hiding, data attribute and inner spans all
 * come from properties set through the constructors or markup. Render writes straight to the
 * writer in a fixed order: the opening tag and class list, an optional hiding style and data
 * attribute, then a wrapper span holding optional icon, text and remove-control spans. Text and
 * ToolTip are HTML-encoded on output, while ID, TabClass, Icon and TabContentId are written as
 * given.
 */
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  /// <summary>
  ///   Simple TAB control 
  /// </summary>
  [ToolboxData("<{0}:Tab runat=server/>")]
  public class Tab : Control
  {
    /// <summary>
    /// State behind the public properties; each starts as false, zero or an empty string, except
    /// _visible, which starts true.
    /// </summary>
    private bool _selected;
    private bool _displayControl;
    private bool _disabled;
    private short _tabIndex;

    private string _tabText = string.Empty;
    private string _tabClass = string.Empty;
    private string _icon = string.Empty;
    private bool _visible = true;
    private string _toolTip = string.Empty;
    private string _tabContentId = string.Empty;


    public Tab() { }


    public Tab(string tabText)
    {
      this.Text = tabText;
    }


    /// <summary>
    /// Each overload sets a longer run of ID, Text, TabClass, Selected, DisplayControl and TabIndex
    /// through the properties; anything not passed keeps its field default.
    /// </summary>
    public Tab(string id, string tabText)
    {
      this.ID = id;
      this.Text = tabText;
    }


    public Tab(string id, string tabText, string tabClass)
    {
      this.ID = id;
      this.Text = tabText;
      this.TabClass = tabClass;
    }


    public Tab(string id, string tabText, string tabClass, bool selected)
    {
      this.ID = id;
      this.Text = tabText;
      this.TabClass = tabClass;
      this.Selected = selected;
    }


    public Tab(string id, string tabText, string tabClass, bool selected, bool displayControl)
    {
      this.ID = id;
      this.Text = tabText;
      this.TabClass = tabClass;
      this.Selected = selected;
      this.DisplayControl = displayControl;
    }


    public Tab(string id, string tabText, string tabClass, bool selected, bool displayControl, short tabIndex)
    {
      this.ID = id;
      this.Text = tabText;
      this.TabClass = tabClass;
      this.Selected = selected;
      this.DisplayControl = displayControl;
      this.TabIndex = tabIndex;
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public string Text
    {
      set { _tabText = value; }
      get { return _tabText; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public string TabClass
    {
      set { _tabClass = value; }
      get { return _tabClass; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
    public bool Selected
    {
      set { _selected = value; }
      get { return _selected; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
    public bool DisplayControl
    {
      set { _displayControl = value; }
      get { return _displayControl; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
    public string Icon
    {
      set { _icon = value; }
      get { return _icon; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(false), Localizable(false)]
    public bool Disabled
    {
      set { _disabled = value; }
      get { return _disabled; }
    }

    /// <summary>
    /// Nullable visibility override: when it holds false, Render hides the tab whatever Visible
    /// says, and null leaves the choice to Visible.
    /// </summary>
    public bool? IsVisible { get; set; }

    [Bindable(true), Category("Appearance"), DefaultValue(true), Localizable(false)]
    public override bool Visible
    {
      // Reports true whenever IsVisible holds any value, so Render tests IsVisible itself first;
      // for example, IsVisible false with _visible true gives Visible true, yet the tab is still
      // hidden.
      get { return IsVisible.HasValue || _visible; }
      set { _visible = value; }
    }

    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public string ToolTip
    {
      set { _toolTip = value; }
      get { return _toolTip; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public short TabIndex
    {
      set { _tabIndex = value; }
      get { return _tabIndex; }
    }

    [System.ComponentModel.Bindable(true)]
    [System.ComponentModel.Category("Data")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Localizable(false)]
    /// <summary>
    /// Gets and sets the unique TabContent id to be displayed when tab is selected.
    /// </summary>
    public string TabContentId
    {
      set { _tabContentId = value; }
      get { return _tabContentId; }
    }


    protected override void Render(HtmlTextWriter writer)
    {
      //Start TAB
      writer.Write(@"<a" + (ID != string.Empty ? @" id=""" + ID + @"""" : string.Empty) +
                   @" class=""tab");

      // The class list runs tab, disabled, selected, then TabClass; for example, Disabled and
      // Selected with TabClass "first" give class="tab disabled selected first".
      writer.Write(((Disabled) ? " disabled" : string.Empty));
      writer.Write(((Selected) ? " selected" : string.Empty));

      writer.Write(((TabClass != string.Empty) ? " " + TabClass : string.Empty));
      writer.Write(@"""");

      // Hidden tabs are still written to the output, only with an inline display:none.
      if ((IsVisible.HasValue && IsVisible.Value == false) || Visible == false)
        writer.Write(@" style=""display:none;""");

      // Every tab gets tabindex -1, which takes it out of the sequential keyboard focus order.
      writer.Write(" tabindex=\"-1\"");

      // The data-tabcontentid attribute appears only for a non-empty TabContentId and carries that
      // id as given.
      if (TabContentId.Length > 0)
      {
        writer.Write(" data-tabcontentid=\"");
        writer.Write(TabContentId);
        writer.Write("\"");
      }


      // The title is the encoded ToolTip when one is set; otherwise the localized AddText
      // resource, but only for the tab-add icon; otherwise no title attribute is written.
      writer.Write(@"><span class=""tab-wrapper""" +
                   ((ToolTip != string.Empty) ? @" title=""" + System.Web.HttpUtility.HtmlAttributeEncode(ToolTip) + @"""" : ((Icon == "tab-add") ? @" title=""" + Properties.Resources.AddText + @"""" : string.Empty)) +
                   ">");


      //Optional
      if (Icon != string.Empty)
        writer.Write(@"<span class=""tab-icon " + Icon + @"""></span>");

      //Optional
      if (Text != string.Empty)
        writer.Write(@"<span class=""tab-text"">" + System.Web.HttpUtility.HtmlEncode(Text) + @"</span>");

      //Optional
      if (DisplayControl)
        writer.Write(@"<span class=""tab-control tab-remove"" title=""" + Properties.Resources.RemoveText + @"""></span>");

      // Closes the wrapper span and the anchor opened above; each optional span written before
      // this closes itself.
      writer.Write(@"</span></a>");

    }
  }
}
