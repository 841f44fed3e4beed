/*
 * Renders the server-side markup for a grid column configuration view. The constructor registers
 * an embedded script under the key "GridColumnComplexConfig" and gives the control the same ID.
 * RenderControl writes two wrapper pages, each holding a static-template panel, followed by a
 * hidden text box. The second page's inner wrapper holds an empty div for status output, and the
 * third page's inner wrapper is rendered with no children.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
  using SourceCode.Forms.Controls.Web.Shared;

  internal class GridColumnComplexConfig : ControlPackBasePropertyConfig
  {
    public GridColumnComplexConfig()
      : base()
    {
      ((IPropertyConfiguration)this).CodePaths.Add("GridColumnComplexConfig", "SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.GridColumnComplexConfig.js");
      this.ID = "GridColumnComplexConfig";
    }

    public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
    {
      var secondPage = new SourceCode.Forms.Controls.Web.PanelInternal();
      secondPage.ControlID = "GridColumnComplexConfig_secondPage";
      secondPage.CssClass = "wrapper";
      // The header text is stored as a custom attribute on the outer wrapper, not written as
      // visible content.
      secondPage.Attributes.Add("MainHeaderGridColumnComplexConfig", "Select Visible Columns");
      var secondPageInternal = new SourceCode.Forms.Controls.Web.PanelInternal();
      secondPageInternal.ControlID = "GridColumnComplexConfig_secondPageInternal";
      secondPageInternal.CssClass = "wrapper";
      var thirdPage = new SourceCode.Forms.Controls.Web.PanelInternal() { ControlID = "GridColumnComplexConfig_thirdPage", CssClass = "wrapper" };
      var thirdPageInternal = new SourceCode.Forms.Controls.Web.PanelInternal();
      thirdPageInternal.ControlID = "GridColumnComplexConfig_thirdPageInternal";
      thirdPageInternal.CssClass = "wrapper";
      var secondPageGenericPanel = new SourceCode.Forms.Web.Controls.Panel();
      secondPageGenericPanel.Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.StaticTemplate;
      secondPage.Controls.Add(secondPageGenericPanel);
      var thirdPageGenericPanel = new SourceCode.Forms.Web.Controls.Panel();
      thirdPageGenericPanel.Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.StaticTemplate;
      thirdPage.Controls.Add(thirdPageGenericPanel);
      // Each inner wrapper reaches its page only through the panel's Content template, not through
      // the page's own Controls collection, so it renders inside the panel.
      var secondPageContentTemplate = new SourceCode.Forms.Web.Controls.GenericTemplateImplementation();
      secondPageContentTemplate.InstantiateControls.Add(secondPageInternal);
      secondPageGenericPanel.Content = secondPageContentTemplate;
      var thirdPageContentTemplate = new SourceCode.Forms.Web.Controls.GenericTemplateImplementation();
      thirdPageContentTemplate.InstantiateControls.Add(thirdPageInternal);
      thirdPageGenericPanel.Content = thirdPageContentTemplate;
      var statusBoxFormField = new SourceCode.Forms.Web.Controls.FormField();
      var statusBox = new HtmlGenericControlInternal();
      statusBox.TagName = "div";
      statusBox.ID = "StatusPropertyTextBox";
      statusBox.ControlID = "StatusPropertyTextBox";
      statusBoxFormField.Controls.Add(statusBox);
      // The status div is wrapped in a FormField before it is attached, so it renders inside that
      // field's markup.
      secondPageInternal.Controls.Add(statusBoxFormField);

      // The render calls fix the order of the output: second page, then third page, then the
      // hidden input.
      secondPage.RenderControl(writer);
      thirdPage.RenderControl(writer);

      var hiddenInput = new SourceCode.Forms.Controls.Web.TextBoxInternal() { ControlID = "GridColumnComplexConfig_propertiesXml" };
      // Inline display:none hides the text box while keeping it in the rendered markup.
      hiddenInput.Style.Add("display", "none");
      hiddenInput.RenderControl(writer);
    }
  }
}
