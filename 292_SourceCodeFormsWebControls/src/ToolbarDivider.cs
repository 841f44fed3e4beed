using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  /// <summary>
  /// Divider controls extend the gradient look of the toolbar with a solid line delineate sections within the toolbar.
  /// For example, the next Toolbar has a min width to prevent the controls from collapsing on top of each other.
  /// The actual maximum toolbar width and the extent of the divider will depend on the contents of the toolbar and the window width.
  /// 
  /// <![CDATA[
  /// <div id="selectall_toolbar" class="toolbar top-aligned" style="min-width:1161px">
  ///   <div class="toolbar-wrapper">
  ///     <div class="toolbar-divider"></div>&hellip;
  ///     <div class="toolbar-divider"></div>
  ///   </div>
  /// </div>
  /// ]]>
  /// </summary>
  [ToolboxData("<{0}:ToolbarDivider runat=server/>")]
  public class ToolbarDivider : Control
  {
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ToolbarDivider"/> is visible.
    /// 
    /// Setting to <c>false</c> will hide the divider,
    /// while setting it to <c>true</c> will reinstate the divider if it has previously been
    /// hidden.
    /// </summary>
    /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
    public bool IsVisible
    {
      set { _isVisible = value; }
      get { return _isVisible; }
    }
    private bool _isVisible = true;


    /// <summary>
    /// Initializes a new instance of the <see cref="ToolbarDivider"/> class.
    /// </summary>
    public ToolbarDivider() { }


    /// <summary>
    /// Initializes a new instance of the <see cref="ToolbarDivider"/> class.
    /// </summary>
    /// <param name="id">The id.</param>
    public ToolbarDivider(string id)
    {
      ID = id;
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="ToolbarDivider"/> class.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
    public ToolbarDivider(string id, bool isVisible)
    {
      ID = id;
      IsVisible = isVisible;
    }


    /// <summary>
    /// Renders the specified writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    protected override void Render(HtmlTextWriter writer)
    {
      // The hidden class hides the divider while keeping it in the markup, so script can show it
      // again.
      writer.Write(@"<div class=""toolbar-divider");

      if (!IsVisible)
        writer.Write(@" hidden");

      writer.Write(@"""");

      // A null ID would fail this check and write id="".
      if (ID != "")
        writer.Write(@" id=""" + ID + @"""");

      writer.Write(@"></div>");
    }
  }
}
