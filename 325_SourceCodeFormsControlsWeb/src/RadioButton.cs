/*
 * Renders a div that wraps a SourceCode.Forms.Web.Controls.Input.RadioButton child built from
 * Text, Group, Value and Tooltip. CreateChildControls stores Styles as XML in the "style" option,
 * names the child from the first 36 characters of ClientID plus Group, and copies the enabled and
 * read-only state onto it. One static WebStyleBuilder, created by the first instance, is shared by
 * all instances to copy Styles into the div's Attributes.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// ASP RadioButton
  /// </summary>
  [ClientScript("SourceCode.Forms.Controls.Web.RadioButton.Behavior.js")]
  [ClientResources("SourceCode.Forms.Controls.Web.Properties.RadioButton")]
  public class RadioButton : SDK.BaseControl
  {
    /// <summary>
    /// Shared by every RadioButton; the first constructor call creates it with borders, margins,
    /// padding, background, fonts and text alignment enabled, and later instances reuse it.
    /// </summary>
    private static WebStyleBuilder _outerStyleBuilder;

    /// <summary>
    /// Default Constructor
    /// </summary>
    public RadioButton() : base("div")
    {
      if (_outerStyleBuilder == null)
      {
        _outerStyleBuilder = new WebStyleBuilder();
        _outerStyleBuilder.DoBorders = true;
        _outerStyleBuilder.DoMargins = true;
        _outerStyleBuilder.DoPadding = true;
        _outerStyleBuilder.DoBackground = true;
        _outerStyleBuilder.DoFonts = true;
        _outerStyleBuilder.DoTextAlign = true;
      }
    }

    /// <summary>
    /// Gets or Sets the label text of the radio button.
    /// </summary>
    [
        DefaultValue(""),
    ]
    public string Text { get; set; }

    /// <summary>
    /// Gets or Sets the group the radio button belongs to.
    /// </summary>
    [
        DefaultValue(""),
    ]
    public string Group { get; set; }

    [
        DefaultValue(""),
    ]
    public string Value { get; set; }

    /// <summary>
    /// Gets or Sets the Tooltip Property.
    /// </summary>
    [
        DefaultValue(""),
    ]
    public string Tooltip { get; set; }

    /// <summary>
    /// Gets or Sets the CSS styles to be applied to the client. This property allows you to be much more granular in the CSS styling configuration.
    /// </summary>
    [
        DefaultValue("<Styles><Style IsDefault=\"True\" /></Styles>"),
        ClientValue("Styles", Xml.XmlElementsAsAttribute),
    ]
    public string ClientStyle
    {
      get { return GetOption("style", "<Styles><Style IsDefault=\"True\"/></Styles>"); }
      set { SetOption("style", value, "<Styles><Style IsDefault=\"True\"/></Styles>"); }
    }

    protected override void CreateChildControls()
    {
      // Replaces any stored ClientStyle with the current Styles before the child is built.
      ClientStyle = Styles.ToXml();

      var rb = new SourceCode.Forms.Web.Controls.Input.RadioButton();
      rb.SvgTemplate = Utilities.ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.RadioButton.Resources.radiobutton.svg");

      if (ClientID != null)
      {
        // Only the first 36 characters of ClientID are used. With prefix P and Group "g" the child
        // is named "P_g" and this control's Name is "P_g_control"; with no Group they are "P" and
        // "P_control".
        var clientId = ClientID.Substring(0, 36);
        rb.Name = string.IsNullOrEmpty(Group) ? clientId : string.Format("{0}_{1}", clientId, Group);
        Name = string.Format("{0}_control", rb.Name);
      }
      else
      {
        // Without a ClientID the child is named by Group alone, and this control's Name is left
        // unchanged.
        rb.Name = Group;
      }

      rb.Label = string.IsNullOrEmpty(this.Text) ? " " : this.Text;
      rb.Value = this.Value;
      rb.ID = string.Format("{0}_{1}", ClientID, "radio");
      // The child is disabled when either this control or its parent is disabled.
      rb.Disabled = !this.Enabled | !this.IsParentEnabled;
      rb.ReadOnly = this.ReadOnly;
      rb.AdditionalInputCtrlClasses = "rbs";
      rb.Description = this.Tooltip;
      rb.Label = string.IsNullOrEmpty(this.Text) ? " " : this.Text;

      // In Preview state the outer Styles are not copied into Attributes.
      if (State != ControlState.Preview)
      {
        _outerStyleBuilder.SetStyles(Styles, Attributes);
      }

      Controls.Add(rb);
      base.CreateChildControls();
    }

    protected override void RenderAttributes(HtmlTextWriter writer)
    {
      // Visible follows the "isvisible" option, default true, only while the base writes
      // attributes; afterwards it is reset to true.
      Visible = GetOption<bool>("isvisible", true);
      base.RenderAttributes(writer);

      //Set the Visibility back to true.
      Visible = true;
    }

    protected override void OnPreRender(EventArgs e)
    {
      // Forces Visible to true so the control still goes through prerender and rendering; hiding
      // is applied only through the "isvisible" option in RenderAttributes.
      Visible = true;
      base.OnPreRender(e);
    }
  }
}
