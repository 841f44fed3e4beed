/*
 * Master page that adds a fixed set of style sheets for the configured style folder, picks a CSS
 * class name from the request URL, and adds a favicon link when the style has one. OnInit first
 * lets BaseMasterPage add the stylesheet named after the page type, then adds the shared list.
 * Page_Load picks the icon format according to the browser.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Security.Claims.Web.AppFramework;

public class MasterPagesGeneric : BaseMasterPage
{
    /// <summary>
    /// Form1 control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    
    /// <summary>
    /// PageContent control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder PageContent;

    /// <summary>
    /// Like the fields above, it is bound to the markup control whose ID matches the field name.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder PageVariables;

    /// <summary>
    /// Registers the client resources when the master page is initialised.
    /// </summary>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected override void OnInit(EventArgs e)
    {
        // The base call runs first, so the page-specific stylesheet is added before the shared
        // ones.
        base.OnInit(e);
        EnsureClientResources(Page, Style);
    }


    /// <summary>
    /// Public and static, so a page that does not use this master can add the same style sheets.
    /// Each name is passed to BasePage.ApplyCSS together with ~/Styles/&lt;style&gt;/Css/, in the
    /// order listed.
    /// </summary>
    public static void EnsureClientResources(Page page, string style)
    {
        string cssPath = "~/Styles/" + style + "/Css/";

        BasePage.ApplyCSS(page, cssPath, "fonts");
        BasePage.ApplyCSS(page, cssPath, "dividers");
        BasePage.ApplyCSS(page, cssPath, "buttons");
        BasePage.ApplyCSS(page, cssPath, "panels");
        BasePage.ApplyCSS(page, cssPath, "navpanel");
        BasePage.ApplyCSS(page, cssPath, "panes");
        BasePage.ApplyCSS(page, cssPath, "dragging");
        BasePage.ApplyCSS(page, cssPath, "wizard");
        BasePage.ApplyCSS(page, cssPath, "RulesTargetTree");
        BasePage.ApplyCSS(page, cssPath, "WizardContainer");
        BasePage.ApplyCSS(page, cssPath, "RulesWidgets");
        BasePage.ApplyCSS(page, cssPath, "ConditionWidget");
        BasePage.ApplyCSS(page, cssPath, "forms");
        BasePage.ApplyCSS(page, cssPath, "expressions");
        BasePage.ApplyCSS(page, cssPath, "tree");
        BasePage.ApplyCSS(page, cssPath, "popup");
        BasePage.ApplyCSS(page, cssPath, "toolbar");
        BasePage.ApplyCSS(page, cssPath, "tabs");
        BasePage.ApplyCSS(page, cssPath, "grid");
        BasePage.ApplyCSS(page, cssPath, "modalizer");
        BasePage.ApplyCSS(page, cssPath, "menu");
        BasePage.ApplyCSS(page, cssPath, "tooltip");
        BasePage.ApplyCSS(page, cssPath, "designers");
        BasePage.ApplyCSS(page, cssPath, "genericMapping");
        BasePage.ApplyCSS(page, cssPath, "conditions");
        BasePage.ApplyCSS(page, cssPath, "droptextbox");
        BasePage.ApplyCSS(page, cssPath, "popupmenus");
        BasePage.ApplyCSS(page, cssPath, "propertygrid");
        BasePage.ApplyCSS(page, cssPath, "colorpicker");
        BasePage.ApplyCSS(page, cssPath, "accordion");
        BasePage.ApplyCSS(page, cssPath, "calendar");
        BasePage.ApplyCSS(page, cssPath, "resizable");
        BasePage.ApplyCSS(page, cssPath, "expander");
        BasePage.ApplyCSS(page, cssPath, "introduction");
        BasePage.ApplyCSS(page, cssPath, "common");
        BasePage.ApplyCSS(page, cssPath, "errorPage");
        BasePage.ApplyCSS(page, cssPath, "autoGenerator");
    }

    /// <summary>
    /// Get's the appropriate style sheet class based on the url
    /// Used to apply unique styling to some master pages only.
    /// </summary> 
    protected string GetApplicationStyleClassFromUrl()
    {
        // Array order sets precedence: a URL containing both "/workspace/" and "/runtime/" yields
        // "workspace".
        var appNames = new []{ "designer", "workspace", "management", "runtime" };
        var appclass = string.Empty;

        if (Request.Url != null)
        {
            // Lower-casing the whole absolute URI makes the match case-insensitive, so a path with
            // /Designer/Default.aspx yields "designer". With no match the result is an empty
            // string.
            var url = Request.Url.AbsoluteUri.ToLower();
            foreach (var appName in appNames)
            {
                if (url.Contains(string.Format("/{0}/", appName)))
                {
                    appclass = appName;
                    break;
                }
            }         
        }

        return appclass;
    }

    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the PNG is looked for on disk; its presence decides whether any icon link is added,
        // including the .ico link for IE.
        if (File.Exists(Path.Combine(Server.MapPath("~/Styles/" + Style + "/Images/"), "favicon.png")))
        {
            // Browsers reported as "ie" get an .ico from the style's Icons folder, since the
            // existing comment says the PNG renders too small there; all others get the PNG.
            if (Request.Browser.Browser.ToLower() == "ie")
            {
                // this favicon does not work properly in IE, much smaller in the taskbar.
                var linkIco = new HtmlLink();
                linkIco.Attributes.Add("rel", "shortcut icon");
                linkIco.Attributes.Add("href", "~/Styles/" + Style + "/Images/Icons/K2Logo16.ico");
                linkIco.Attributes.Add("type", "image/vnd.microsoft.icon");
                Page.Header.Controls.Add(linkIco);
            }
            else
            {
                var linkPng = new HtmlLink();
                linkPng.Attributes.Add("rel", "icon");
                linkPng.Attributes.Add("type", "image/png");
                linkPng.Attributes.Add("href", "~/Styles/" + Style + "/Images/favicon.png");
                Page.Header.Controls.Add(linkPng);
            }
        }
    }
}
