/*
 * Renders a toolbar button as an anchor holding left, centre and right spans, where the centre
 * holds an optional icon span and text span. Constructors and properties only store values, and
 * Render reads them once, in order, to build the class list, an optional data-ng-class, extra
 * attributes, the id and the title. Extra attributes come from AdditionalAttribute controls nested
 * inside an AdditionalAttributes control in Controls.
 */
using System;
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
  [ToolboxData("<{0}:ToolbarButton runat=server/>")]
  public class ToolbarButton : Control
  {
    private bool _selected;
    private bool _disabled;

    private string _text = "";
    /// <summary>
    /// Buttons start visible; setting IsVisible to false adds the hidden class rather than skipping
    /// output.
    /// </summary>
    private bool _isVisible = true;
    private string _buttonClass = "";
    private string _description = "";
    /// <summary>
    /// Href defaults to javascript:; so an anchor without a set Href does not navigate.
    /// </summary>
    private string _href = "javascript:;";

    public ToolbarButton() { }

    public ToolbarButton(string id)
    {
      ID = id;
    }

    /// <summary>
    /// Each overload sets a longer run of ID, Text, ButtonClass, Description, Disabled, Selected
    /// and IsVisible; anything not passed keeps its field default.
    /// </summary>
    public ToolbarButton(string id, string buttonText)
    {
      ID = id;
      Text = buttonText;
    }


    public ToolbarButton(string id, string buttonText, string buttonClass)
    {
      ID = id;
      Text = buttonText;
      ButtonClass = buttonClass;
    }


    public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription)
    {
      ID = id;
      Text = buttonText;
      ButtonClass = buttonClass;
      Description = buttonDescription;
    }


    public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription, bool disabled)
    {
      ID = id;
      Text = buttonText;
      ButtonClass = buttonClass;
      Description = buttonDescription;
      Disabled = disabled;
    }


    public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription, bool disabled, bool selected)
    {
      ID = id;
      Text = buttonText;
      ButtonClass = buttonClass;
      Description = buttonDescription;
      Disabled = disabled;
      Selected = selected;
    }


    public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription, bool disabled, bool selected, bool isVisible)
    {
      ID = id;
      Text = buttonText;
      ButtonClass = buttonClass;
      Description = buttonDescription;
      Disabled = disabled;
      Selected = selected;
      IsVisible = isVisible;
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public string Text
    {
      set { _text = value; }
      get { return _text; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public string Description
    {
      set { _description = value; }
      get { return _description; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public string ButtonClass
    {
      set { _buttonClass = value; }
      get { return _buttonClass; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
    public bool Disabled
    {
      set { _disabled = value; }
      get { return _disabled; }
    }


    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(false)]
    public bool Selected
    {
      set { _selected = value; }
      get { return _selected; }
    }

    public bool IsVisible
    {
      set { _isVisible = value; }
      get { return _isVisible; }
    }

    [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
    public string Href
    {
      set { _href = value; }
      get { return _href; }
    }

    /// <summary>
    /// Written as the anchor's tabindex, so an unset value renders tabindex="0".
    /// </summary>
    [Bindable(true), Category("Appearance"), DefaultValue("0"), Localizable(false)]
    public short TabIndex { get; set; }

    [Bindable(true)]
    [Category("Appearance")]
    [DefaultValue("")]
    public string AngularClass { get; set; }

    [System.Web.UI.PersistenceMode(PersistenceMode.InnerProperty)]
    public AdditionalAttributes AdditionalAttributes { get; set; }



    protected override void Render(HtmlTextWriter writer)
    {
      //Start BUTTON
      writer.Write(@"<a href=""" + Href + @""" tabindex=""" + TabIndex + @""" class=""toolbar-button");

      // The class list runs toolbar-button, selected, disabled, hidden, then ButtonClass; for
      // example, Selected with ButtonClass "save" gives class="toolbar-button selected save".
      if (Selected)
        writer.Write(@" selected");

      if (Disabled)
        writer.Write(@" disabled");

      if (!IsVisible)
        writer.Write(" hidden");

      // A non-empty ButtonClass both joins the class list here and adds the button-icon span
      // inside the centre below.
      if (!String.IsNullOrEmpty(ButtonClass))
        writer.Write(@" " + ButtonClass);

      writer.Write(@"""");

      // data-ng-class is written only for a non-empty AngularClass, after the class attribute has
      // closed.
      if (!string.IsNullOrEmpty(AngularClass))
        writer.Write(@" data-ng-class=""" + AngularClass + @"""");

      // Only AdditionalAttribute controls inside an AdditionalAttributes child contribute; each
      // becomes Name="Value" in the order found, and other controls in either collection are
      // ignored.
      foreach (Control control in Controls)
      {
        if (control is AdditionalAttributes)
        {
          foreach (Control childControl in control.Controls)
          {
            if (childControl is AdditionalAttribute)
            {
              AdditionalAttribute attribute = (AdditionalAttribute)childControl;

              writer.Write(" ");
              writer.Write(attribute.Name);
              writer.Write("=\"");
              writer.Write(attribute.Value);
              writer.Write("\"");
            }
          }
        }
      }

      // The id is written after the class and extra attributes, and only for a non-empty ID.
      if (!String.IsNullOrEmpty(ID))
        writer.Write(" id=\"" + ID + "\"");

      // The title prefers Description over Text: Text "Save" with Description "Save the form"
      // gives title="Save the form", and with both empty no title is written.
      if (!String.IsNullOrEmpty(Text) || !String.IsNullOrEmpty(Description))
        writer.Write(@" title=""" + (!String.IsNullOrEmpty(Description) ? Description : Text) + @"""");

      writer.Write(@">");


      //Left of button
      writer.Write(@"<span class=""button-l""></span>");

      //Centre of button
      writer.Write(@"<span class=""button-c"">");

      //BUTTON PICTURE
      if (!String.IsNullOrEmpty(ButtonClass))
        writer.Write(@"<span class=""button-icon""></span>");

      //BUTTON DESCRIPTION
      if (!String.IsNullOrEmpty(Text))
        writer.Write(@"<span class=""button-text"">" + Text + "</span>");


      //End Center of button
      writer.Write(@"</span>");


      //Right of button
      writer.Write(@"<span class=""button-r""></span>");


      //End BUTTON
      writer.Write(@"</a>");
    }
  }
}
