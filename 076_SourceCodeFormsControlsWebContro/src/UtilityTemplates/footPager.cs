/*
 * Builds the footer pager for a report grid from plain div and anchor elements: first, previous, a
 * page label, an editable page-number box, next and last. The constructor stores the client ID
 * used to prefix element ids, a designer flag and a class-suffix switch. InstantiateIn assembles a
 * fresh tree on each call and appends it to the container it is given. An application setting,
 * read when the object is created, decides whether the last-page icon is drawn.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
  using System;
  using System.Web;
  using System.Web.Configuration;
  using System.Web.UI;

  using SourceCode.Forms.Controls.Web.ControlPack.Reporting;
  using System.Web.UI.HtmlControls;

  using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
  using SourceCode.Forms.Controls.Web.Shared;

  /// <summary>
  /// As an ITemplate, a templated control calls InstantiateIn to place the pager into its
  /// container.
  /// </summary>
  internal class footPager : ITemplate
  {
    /// <summary>
    /// Read once per instance at construction. Boolean.Parse throws if the setting is absent or is
    /// not "true" or "false" in any letter case, so the pager cannot be created without it.
    /// </summary>
    private readonly bool rowCounter = Boolean.Parse(WebConfigurationManager.AppSettings["SmartObject.RuntimeListViewRowCount"]);
    private string mainid;
    private string TableViewID;
    private string Controlid;
    private bool fromDesigner;
    /// <summary>
    /// Holds either an empty string or "1", spliced into class names: radgrid-footer becomes
    /// radgrid1-footer, and pager-buttongeneric becomes pager-buttongeneric1.
    /// </summary>
    private string appendclassstring;

    public footPager(string clientid, string tableviewID, string controlid, bool FromDesigner = false, int appendClass = 0)
    {
      this.mainid = clientid;
      this.TableViewID = tableviewID;
      this.Controlid = controlid;
      this.fromDesigner = FromDesigner;
      this.appendclassstring = string.Empty;
      // Any non-zero appendClass, such as 2 or -1, gives the suffix "1"; only 0 leaves it empty.
      if (appendClass != 0)
      {
        this.appendclassstring = "1";
      }
    }

    public void InstantiateIn(Control container)
    {
      var controlpanel = new HtmlGenericControlInternal { TagName = "div" };
      controlpanel.Attributes.Add("class", "report-grid-footer-container");

      var footer = new HtmlGenericControlInternal { TagName = "div" };
      footer.Attributes.Add("class", "radgrid" + this.appendclassstring + "-footer report-grid-navigation-wrapper");

      var Navigation = new HtmlGenericControlInternal { TagName = "div" };
      Navigation.Attributes.Add("class", "toolbar-wrapper report-grid-navigation-inner-wrapper");

      var firstNavigation = new HtmlGenericControlInternal { TagName = "div" };
      firstNavigation.Attributes.Add("class", "report-grid-navigation-wrapper-first");

      // Each anchor's id is prefixed with the client ID, so mainid grid1 gives grid1_firstbutton.
      // The javascript:void(0) href stops a click from navigating away.
      var firstbutton = new HtmlGenericControlInternal { TagName = "a" };
      firstbutton.Attributes.Add("id", this.mainid + "_firstbutton");
      firstbutton.Attributes.Add("class", "report-grid-navigation-first");
      firstbutton.Attributes.Add("href", "javascript:void(0)");
      firstbutton.Attributes.Add("title", ReportingCommon.GoToFirstPage);

      var PrevNavigation = new HtmlGenericControlInternal { TagName = "div" };
      PrevNavigation.Attributes.Add("class", "report-grid-navigation-wrapper-prev");

      var prevbutton = new HtmlGenericControlInternal { TagName = "a" };
      prevbutton.Attributes.Add("id", this.mainid + "_prevbutton");
      prevbutton.Attributes.Add("class", "report-grid-navigation-prev");
      prevbutton.Attributes.Add("href", "javascript:void(0)");
      prevbutton.Attributes.Add("title", ReportingCommon.GoToPreviousPage);

      var NextNavigation = new HtmlGenericControlInternal { TagName = "div" };
      NextNavigation.Attributes.Add("class", "report-grid-navigation-wrapper-last");

      var lastbutton = new HtmlGenericControlInternal { TagName = "a" };
      lastbutton.Attributes.Add("id", this.mainid + "_lastbutton");
      lastbutton.Attributes.Add("class", "report-grid-navigation-last");
      lastbutton.Attributes.Add("href", "javascript:void(0)");
      lastbutton.Attributes.Add("title", ReportingCommon.GoToLastPage);

      var LastNavigation = new HtmlGenericControlInternal { TagName = "div" };
      LastNavigation.Attributes.Add("class", "report-grid-navigation-wrapper-next");

      var nextbutton = new HtmlGenericControlInternal { TagName = "a" };
      nextbutton.Attributes.Add("id", this.mainid + "_nextbutton");
      nextbutton.Attributes.Add("class", "report-grid-navigation-next");
      nextbutton.Attributes.Add("href", "javascript:void(0)");
      nextbutton.Attributes.Add("title", ReportingCommon.GoToNextPage);

      var firstpagebutton = new HtmlGenericControlInternal { TagName = "div" };
      // When fromDesigner is true, the button icons, the page label and the page input box also
      // get the disabled class. Otherwise their class strings just end in spaces.
      firstpagebutton.Attributes.Add("class", "pager-buttongeneric" + this.appendclassstring + " buttonFirstPage  " + (this.fromDesigner == true ? "disabled" : string.Empty));
      firstpagebutton.Attributes.Add("title", ReportingCommon.GoToFirstPage);
      firstbutton.Controls.Add(firstpagebutton);

      var prevpagebutton = new HtmlGenericControlInternal { TagName = "div" };
      prevpagebutton.Attributes.Add("class", "pager-buttongeneric" + this.appendclassstring + " buttonPrev  " + (this.fromDesigner == true ? "disabled" : string.Empty));
      prevpagebutton.Attributes.Add("title", ReportingCommon.GoToPreviousPage);
      prevbutton.Controls.Add(prevpagebutton);

      var PageLabel = new HtmlGenericControlInternal { TagName = "div" };
      PageLabel.Attributes.Add("class", "report-grid-navigation-wrapper-page-label");

      var divPage = new HtmlGenericControlInternal { TagName = "div" };
      divPage.Attributes.Add("class", "radgrid" + this.appendclassstring + "-divPage pageDiv  " + (this.fromDesigner == true ? "disabled" : string.Empty));
      divPage.InnerHtml = ReportingCommon.Page + " ";

      var page = new HtmlGenericControlInternal { TagName = "div" };
      page.Attributes.Add("class", "report-grid-navigation-wrapper-page-input");

      // contenteditable makes this div act as the page-number input, found by the id ending in
      // _pageInput.
      var box0 = new HtmlGenericControlInternal();
      box0.Attributes.Add("contenteditable", "true");
      box0.TagName = "div";
      box0.Attributes.Add("class", "report-grid-navigation-page-input-box pagerPage " + (this.fromDesigner == true ? "disabled" : string.Empty));
      box0.Attributes.Add("id", this.mainid + "_pageInput");

      var txtBox0 = new HtmlGenericControlInternal { TagName = "div" };

      txtBox0.Attributes.Add("id", this.mainid + "_pageCount");

      txtBox0.Attributes.Add("class", "radgrid" +this.appendclassstring + "-divPage");

      txtBox0.Attributes.Add("style", "float:left; vertical-align:middle; padding:3px 3px;");

      var nextpagebutton = new HtmlGenericControlInternal { TagName = "div" };
      nextpagebutton.Attributes.Add("class", "pager-buttongeneric" + this.appendclassstring + " buttonNext  " + (this.fromDesigner == true ? "disabled" : string.Empty));
      nextpagebutton.Attributes.Add("title", ReportingCommon.GoToNextPage);
      nextbutton.Controls.Add(nextpagebutton);

      // The last-page anchor is always added to the footer, but its icon div only when the
      // row-count setting is true. Without that setting the anchor renders empty.
      if (this.rowCounter)
      {
        var lastpagebutton = new HtmlGenericControlInternal { TagName = "div" };
        lastpagebutton.Attributes.Add("class", "pager-buttongeneric" + this.appendclassstring + " buttonLastPage  " + (this.fromDesigner == true ? "disabled" : string.Empty));
        lastbutton.Controls.Add(lastpagebutton);
      }

      //add to parent
      firstNavigation.Controls.Add(firstbutton);
      PrevNavigation.Controls.Add(prevbutton);
      NextNavigation.Controls.Add(nextbutton);
      LastNavigation.Controls.Add(lastbutton);
      PageLabel.Controls.Add(divPage);

      page.Controls.Add(box0);
      // Children are added in the order they render: first, previous, page label, page input,
      // next, last.
      Navigation.Controls.Add(firstNavigation);
      Navigation.Controls.Add(PrevNavigation);
      Navigation.Controls.Add(PageLabel);
      Navigation.Controls.Add(page);
      Navigation.Controls.Add(NextNavigation);
      Navigation.Controls.Add(LastNavigation);
      footer.Controls.Add(Navigation);

      controlpanel.Controls.Add(footer);

      // Controls.Add appends, so the whole footer lands after anything the container already
      // holds.
      container.Controls.Add(controlpanel);
    }
  }
}
