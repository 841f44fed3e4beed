/*
 * Renders the server side of an editing wizard for one existing application. Page_Load first
 * checks the session user's permission and redirects denied users to the error page. It then
 * registers the client scripts, fills the theme list and fetches the user's owned-application site
 * map as XML. The application whose id matches the ApplicationID query string fills the name,
 * description, theme and logo fields, and ListCategories builds a category table, calling
 * ListActions once per category to insert a hidden table of that category's actions. Element IDs
 * joined with separatorValue, with spaces turned into '~', are the keys the client-side drag,
 * expand and selection handlers receive; the four-step wizard tree is configured last.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.Workspace.AccessProviders;

/// <summary>
/// The whole page is rebuilt on every load, postbacks included, because Page_Load does not check
/// IsPostBack.
/// </summary>
public class Administration_ApplicationWizard : BaseForm
{
    protected HtmlForm form1;
    protected PageDesigner_WizardDesigner StepTree1;
    protected HtmlInputText txtApplicationName;
    protected HtmlTextArea txtApplicationDescription;
    /// <summary>
    /// Receives at most one row, for the application matched in ListApplications.
    /// </summary>
    protected HtmlTable ApplicationTable;
    protected PageDesigner_CategoryTree CategoryTree1;
    /// <summary>
    /// Receives one row per rendered application, holding the category and action tables built by
    /// ListCategories and ListActions.
    /// </summary>
    protected HtmlTable CategoryTable;
    /// <summary>
    /// Filled by loadThemes, with "Default" (value "0") always first; ListApplications may then
    /// preselect an entry.
    /// </summary>
    protected HtmlSelect selTheme;
    protected HtmlInputText txtLogoName;
    protected wizardControls.wizardButton prevStep;
    protected wizardControls.wizardButton cancelButton;
    protected wizardControls.wizardButton nextStep;
    protected wizardControls.wizardButton finishStep;
    /// <summary>
    /// Set to the matched application's cell ID so client script can use the selection without a
    /// click.
    /// </summary>
    protected HtmlInputHidden selectedApp;
    protected PageDesigner_ContextMenusl ContextMenusl;

    /// <summary>
    /// Source of the permission check, the site map XML, the theme list and each application's
    /// theme link.
    /// </summary>
    SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework mnu = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();    
    //define seperator to be used so we get back correct values
    char separatorValue = '☺';
    #region Events
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Requires Session["_globalUser"] to be set, or ToString throws. Passing true to Redirect
        // ends the response, so nothing below runs for a denied user.
        if (!mnu.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../Administration/Application.aspx"))
        {
            Response.Redirect("../Error.aspx", true); // response.redirect to error.aspx instead of an exception
        }
         
        TransformResourceToJSVar("Generic");

        ClientScriptManager cmgr = this.Page.ClientScript;
        // The FileVersion query value changes each script URL along with it, so browsers do not
        // reuse cached copies across versions.
        cmgr.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        cmgr.RegisterClientScriptInclude("PageAJAX", "../Script/PageAJAX.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        cmgr.RegisterClientScriptInclude("CategoryTree", "../Script/CategoryTree.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        cmgr.RegisterClientScriptInclude("TreeDragging", "../Script/TreeDragging.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        cmgr.RegisterClientScriptInclude("ApplicationWizard", "../Script/ApplicationWizard.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        cmgr.RegisterClientScriptInclude("WizardButton", "../Script/WizardButton.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        
        // Must run before ListApplications, which preselects a theme by value and finds nothing in
        // an empty list.
        loadThemes();

        XmlDocument _xmldoc = new XmlDocument();

        string _ttResult = mnu.GetOwnerApplicationSiteMap(Session["_globalUser"].ToString());

        // An empty site map skips the listing; the wizard still renders with empty fields.
        if (_ttResult.Length > 0)
        {
            _xmldoc.LoadXml(_ttResult);
            if (_xmldoc.ChildNodes.Count > 0)
            {
                ListApplications(_xmldoc.GetElementsByTagName("Application"));
            }
        }

        LoadStepWizard();
    }
    //Lists items from _xmldoc passed from init
    private void ListApplications(XmlNodeList ApplicationList)
    {
        try
        {
            int _iId = 0;
            HtmlSelect _t = new HtmlSelect();
            bool _bApplicationOwner = false;
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell col = new HtmlTableCell();
            row = new HtmlTableRow();
            //helpers
            HtmlTableCell Col2 = new HtmlTableCell();
            row.Cells.Add(Col2);
            foreach (XmlNode _xmlNode in ApplicationList)
            {
                // Without an ApplicationID query value no application is rendered.
                if (Request.QueryString["ApplicationID"] != null)
                {
                    // Only the part of ApplicationID before the first separator is compared with
                    // the node's second attribute. For example, "12" followed by the separator and
                    // "5" matches an application whose second attribute is "12".
                    if (_xmlNode.Attributes.Item(1).Value.ToString() == Request.QueryString["ApplicationID"].ToString().Split(separatorValue)[0])
                    {

                        // Ownership needs a second AppSiteMap attribute whose value is anything
                        // but "0"; a missing attribute also means not owner.
                        if (_xmlNode.SelectSingleNode("AppSiteMap").Attributes.Count > 1 && _xmlNode.SelectSingleNode("AppSiteMap").Attributes.Item(1).Value.ToString() != "0")
                        {
                            _bApplicationOwner = true;
                        }
                        else
                        {
                            _bApplicationOwner = false;
                        }
                        string _sSMID = _xmlNode.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString();

                        row = new HtmlTableRow();
                        Col2 = new HtmlTableCell();
                        // The ID has the form "App", application id and site map id joined by
                        // separatorValue, so client script can split it back into its parts.
                        Col2.ID = "App" + separatorValue + _xmlNode.Attributes.Item(1).Value.ToString() + separatorValue + _sSMID;
                        selectedApp.Value = Col2.ID; //set up for continue button's use
                        Col2.InnerHtml = HttpUtility.HtmlEncode(_xmlNode.Attributes.Item(0).Value.ToString());
                        txtApplicationName.Value = _xmlNode.Attributes.Item(0).Value.ToString();
                        // Description and published flag are optional positional attributes, read
                        // only when the node has enough attributes.
                        if (_xmlNode.Attributes.Count > 2)
                        {
                            Col2.Attributes.Add("description", _xmlNode.Attributes.Item(2).Value.ToString());
                            txtApplicationDescription.Value = _xmlNode.Attributes.Item(2).Value.ToString();
                        }
                        if (_xmlNode.Attributes.Count > 3)
                        {
                            Col2.Attributes.Add("published", _xmlNode.Attributes.Item(3).Value.ToString());
                        }
                        Col2.Attributes.Add("class", "normalItem");
                        Col2.Attributes.Add("onclick", "selectApp(event);");
                        row.Cells.Add(Col2);
                        ApplicationTable.Rows.Add(row);

                        string _ThemeLink = mnu.ThemeLinkSelect(_xmlNode.Attributes.Item(1).Value.ToString(), "");

                        if (_ThemeLink.Length > 0)
                        {
                            // The theme link is colon-separated as theme image, logo and theme id.
                            // A value with fewer than three parts throws here, and the catch below
                            // logs and rethrows it.
                            string[] _tempData = _ThemeLink.Split(':');
                            string _ThemeImage = _tempData[0];
                            string _LogoImage = _tempData[1];
                            string _themeID = _tempData[2];

                            if (selTheme.Items.FindByValue(_themeID) != null)
                            {
                                selTheme.Items.FindByValue(_themeID).Selected = true;
                            }
                            txtLogoName.Value = _LogoImage;

                        }

                        row = new HtmlTableRow();
                        col = new HtmlTableCell();
                        row.Cells.Add(col);

                        // Only the first match is rendered with DisplayItem true; the break below
                        // stops the loop at that match.
                        if (_iId == 0)
                        {
                            ListCategories(_xmlNode.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"), _sSMID, _xmlNode.Attributes.Item(1).Value.ToString(), true, false, _bApplicationOwner);
                        }
                        else
                        {
                            ListCategories(_xmlNode.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"), _sSMID, _xmlNode.Attributes.Item(1).Value.ToString(), false, false, _bApplicationOwner);
                        }
                        _iId++;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and then rethrown, so the request still fails.
            Logging.WriteToLog(Logging.CategoryType.Administration, "Application", "ListApplications", ex.Message, Logging.LogType.Error);
            throw ex;
        }
    }

    //Lists items from _xmldoc passed from init
    private void ListCategories(XmlNodeList CategoryList, string SMID, string ApplicationName, bool DisplayItem,
                                bool DefaultCat, bool ApplicationOwner)
    {
        // ApplicationName here carries the application's id (its second attribute), not its
        // display name. The method builds one table whose rows alternate between category rows,
        // hidden action-table rows and drop-target rows, wraps it in a div and appends it as a
        // single row to CategoryTable.
        try
        {
            // 	Create the Div tag, which will contain the existing (or new) action
            HtmlGenericControl divCategory = new HtmlGenericControl();
            divCategory.TagName = "Div";
            HtmlTableCell Col1, Col2;
            HtmlImage imgExpand;

            string CatName = "";
            HtmlTable tblCategoryList = new HtmlTable(); // takes all categories
            HtmlTableRow rowCategory = new HtmlTableRow();
            tblCategoryList.Width = "100%";
            Col2 = new HtmlTableCell();
            rowCategory.Cells.Add(Col2);
            Col2 = new HtmlTableCell();
            // This leading row gives a drop target above the first category.
            Col2.Attributes.Add("dropstate", "dropcategory");
            rowCategory.Cells.Add(Col2);
            tblCategoryList.Rows.Add(rowCategory);

            foreach (XmlNode _xmlCatNode in CategoryList)
            {
                rowCategory = new HtmlTableRow();
                // Categories named "home", in any letter case, are not listed.
                if (_xmlCatNode.Attributes.Item(0).Value.ToString().ToLower() != "home")
                {
                    //checks the plus and minus
                    Col1 = new HtmlTableCell();
                    imgExpand = new HtmlImage();
                    imgExpand.Src = "../Images/white-closed.png";
                    // IDs join the application id, the category's second attribute and its name
                    // with separatorValue; the image adds "_Image" so it does not clash with the
                    // name cell below.
                    imgExpand.ID = ApplicationName + separatorValue + _xmlCatNode.Attributes.Item(1).Value.ToString() + separatorValue + _xmlCatNode.Attributes.Item(0).Value.ToString() + "_Image";
                    // The ID is JavaScript-encoded because it is placed inside a single-quoted
                    // argument in the onclick script.
                    imgExpand.Attributes.Add("onclick", "clickCategory('" + HttpUtility.JavaScriptStringEncode(ApplicationName + separatorValue + _xmlCatNode.Attributes.Item(1).Value.ToString() + separatorValue + _xmlCatNode.Attributes.Item(0).Value.ToString()) + "');");
                    Col1.Controls.Add(imgExpand);
                    Col1.Style.Add("width", "5px");
                    rowCategory.Cells.Add(Col1);

                    // now set up category name cell
                    Col1 = new HtmlTableCell();
                    Col1.ID = ApplicationName + separatorValue + _xmlCatNode.Attributes.Item(1).Value.ToString() + separatorValue + _xmlCatNode.Attributes.Item(0).Value.ToString();
                    Col1.InnerHtml = HttpUtility.HtmlEncode(_xmlCatNode.Attributes.Item(0).Value.ToString());
                    Col1.Attributes.Add("class", "normalItem");
                    Col1.Attributes.Add("onmousedown", "startDragCategory(event);");
                    Col1.Attributes.Add("dropstate", "movecategory");
                    rowCategory.Cells.Add(Col1);
                    // Spaces become '~' here and in ListActions, so the row ID, "...row", and the
                    // action table's row ID, "...tbl", share the same prefix.
                    rowCategory.ID = Col1.ID.Replace(' ', '~') + separatorValue + "row";
                    tblCategoryList.Rows.Add(rowCategory);
                    rowCategory = new HtmlTableRow();
                    Col2 = new HtmlTableCell();
                    rowCategory.Cells.Add(Col2);
                    //list the actions
                    ListActions(_xmlCatNode.SelectNodes("Action"), Col1.ID, ApplicationOwner, tblCategoryList);
                    CatName = _xmlCatNode.Attributes.Item(1).Value.ToString() + separatorValue + _xmlCatNode.Attributes.Item(0).Value.ToString() + "|"; // this part adds '|'
                    Col2 = new HtmlTableCell();
                    //moved this cell to after actions to clear up and for dragging over action list
                    Col2.Attributes.Add("dropstate", "dropcategory");
                    rowCategory.Cells.Add(Col2);
                    tblCategoryList.Rows.Add(rowCategory);
                }
            }
            //this is for the move category on name works support. Now adding Category Row
            divCategory.Controls.Add(tblCategoryList);
            HtmlTableRow trHead = new HtmlTableRow();
            HtmlTableCell tdHead = new HtmlTableCell();
            tdHead.Controls.Add(divCategory);
            trHead.Cells.Add(tdHead);
            // The wrapper row is keyed by application id and site map id joined with
            // separatorValue.
            trHead.ID = ApplicationName + separatorValue + SMID;
            CategoryTable.Rows.Add(trHead);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Administration, "Application", "ListCategories", ex.Message, Logging.LogType.Error);
            throw ex;
        }
    }
    /// <summary>
    /// Builds a nested table for one category, with a drop row before and after each action, and
    /// appends it to CurrentCategoryTable as a hidden row. CategoryName is the category name cell's
    /// ID.
    /// </summary>
    private void ListActions(XmlNodeList ActionList, string CategoryName, bool ApplicationOwner,
                             HtmlTable CurrentCategoryTable)
    {
        try
        {
            // action list, every action gets its own table, added by clicking on category plus
            HtmlTable tblActionList = new HtmlTable();
            tblActionList.Width = "100%";
            HtmlGenericControl divActions = new HtmlGenericControl(); // div to hold em all
            HtmlTableRow rowAction = new HtmlTableRow();
            HtmlTableCell cellAction = new HtmlTableCell();
            HtmlTableCell cellPre = new HtmlTableCell();
            string ActionID = "0";
            string ActionName = "";
            string pageid = "";


            // Matches the '~' form used for the category row ID. For example, the name cell ID
            // "7", "3", "My Forms" (joined by the separator) yields the row ID "7", "3",
            // "My~Forms", "tbl".
            CategoryName = CategoryName.Replace(" ", "~");

            // this adds the upper threshold for dragging
            rowAction = new HtmlTableRow();
            cellPre = new HtmlTableCell();
            // Cells marked "dropaction" are the places between actions where a dragged action can
            // be dropped.
            cellPre.Attributes.Add("dropstate", "dropaction");
            rowAction.Cells.Add(cellPre);
            tblActionList.Rows.Add(rowAction);

            foreach (XmlNode _xmlActionNode in ActionList)
            {
                ActionName = _xmlActionNode.Attributes.GetNamedItem("name").Value.ToString();
                // Actions named "XXX" are left out of the list.
                if (ActionName != "XXX")
                {
                    if (_xmlActionNode.Attributes.GetNamedItem("id").Value != null)
                    {
                        // The action cell ID is the action id and the '~' category ID, so action
                        // IDs stay distinct across categories.
                        ActionID = _xmlActionNode.Attributes.GetNamedItem("id").Value.ToString() + separatorValue + CategoryName;
                    }
                    rowAction = new HtmlTableRow();
                    cellAction = new HtmlTableCell();
                    cellAction = new HtmlTableCell();
                    cellAction.ID = ActionID;
                    cellAction.Style.Add("width", "50%");
                    cellAction.InnerHtml = HttpUtility.HtmlEncode(ActionName);
                    if (_xmlActionNode.Attributes.GetNamedItem("Private") != null)
                    {
                        cellAction.Attributes.Add("Private", _xmlActionNode.Attributes.GetNamedItem("Private").Value.ToString());
                    }
                    // The "desc" attribute is read without a null check, so every listed action
                    // must carry one.
                    cellAction.Attributes.Add("alt", _xmlActionNode.Attributes.GetNamedItem("desc").Value.ToString());
                    cellAction.Attributes.Add("class", "normalItem");
                    cellAction.Attributes.Add("onmousedown", "startDragAction(event);");

                    //add in 11.06.07 for getting page type
                    XmlNode PageNode = _xmlActionNode.SelectNodes("Page").Item(0);

                    // Only the first Page child is read, for its page name and category URL;
                    // either may be absent.
                    if (PageNode != null && PageNode.Attributes.GetNamedItem("pagename") != null)
                    {

                        string pageType = PageNode.Attributes.GetNamedItem("pagename").Value.ToString();
                        cellAction.Attributes.Add("pagename", pageType);

                    }

                    string categoryurl = "";

                    if (PageNode != null && PageNode.Attributes.GetNamedItem("categoryurl") != null)
                    {

                        categoryurl = PageNode.Attributes.GetNamedItem("categoryurl").Value.ToString();

                    }

                    // Always added, empty when the page has no category URL, so client script can
                    // read the attribute on every action.
                    cellAction.Attributes.Add("categoryurl", categoryurl);
                    rowAction.Cells.Add(cellAction);


                    cellAction = new HtmlTableCell();


                    //start editing, add in 05/06/07
                    HtmlInputHidden hid = new HtmlInputHidden();
                    XmlNode urlAtt = _xmlActionNode.Attributes.GetNamedItem("url");
                    // The hidden input holds the action's target URL under an ID derived from the
                    // action cell's ID.
                    hid.ID = ActionID + separatorValue + "ActtblURL";
                    String encodedURL = "../PageDesigner/PageDesigner.aspx?PageID=";

                    // A non-empty url attribute wins. Otherwise a non-empty pageid builds a
                    // designer link, e.g. pageid "42" gives
                    // "../PageDesigner/PageDesigner.aspx?PageID=42". Otherwise the URL is empty.
                    if (urlAtt != null && urlAtt.Value.Length > 0)
                    {
                        encodedURL = urlAtt.Value.ToString();
                    }
                    else if (_xmlActionNode.Attributes.GetNamedItem("pageid") != null)
                    {
                        pageid = _xmlActionNode.Attributes.GetNamedItem("pageid").Value;
                        if (pageid.Length > 0)
                        {
                            encodedURL += _xmlActionNode.Attributes.GetNamedItem("pageid").Value;
                        }
                        else
                        {
                            encodedURL = "";
                        }
                    }
                    else
                    {
                        encodedURL = "";
                    }

                    // The path-encoded URL goes into the hidden value; the visible text further
                    // down uses the unencoded URL.
                    hid.Value = Server.UrlPathEncode(encodedURL);
                    cellAction.Controls.Add(hid);
                    rowAction.Cells.Add(cellAction);
                    tblActionList.Rows.Add(rowAction);

                    cellAction = new HtmlTableCell();
                    cellAction.Style.Add("width", "1%");
                    // The context arrow starts hidden and opens the action context menu on
                    // mouseover.
                    cellAction.InnerHtml = "<img src='../Images/black_context_arrow.gif' style='display:none;'  onmouseover='showActionContextMenu(event);'/>";
                    rowAction.Cells.Add(cellAction);
                    tblActionList.Rows.Add(rowAction);

                    cellAction = new HtmlTableCell();

                    cellAction.Style.Add("width", "49%");
                    // The visible target column shows the category URL first, otherwise any URL
                    // that is not a page designer link; designer pages leave it blank.
                    if (categoryurl.Length > 0)
                    { cellAction.InnerHtml = HttpUtility.HtmlEncode(categoryurl); }
                    else if (encodedURL.IndexOf("PageDesigner.aspx") == -1)
                    {
                        cellAction.InnerHtml = HttpUtility.HtmlEncode(encodedURL);
                    }
                    rowAction.Cells.Add(cellAction);


                    tblActionList.Rows.Add(rowAction);

                    //end editing

                    rowAction = new HtmlTableRow();
                    cellPre = new HtmlTableCell();
                    // A drop target after every action, so an action can be dropped below the last
                    // one too.
                    cellPre.Attributes.Add("dropstate", "dropaction");
                    rowAction.Cells.Add(cellPre);

                    //end editing

                    tblActionList.Rows.Add(rowAction);
                }
            }

            HtmlTableCell col = new HtmlTableCell(); ;
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell col2 = new HtmlTableCell();
            col2.Style.Add("width", "5px");
            row.Cells.Add(col2);
            // now add action table to the row in the category list
            col.Controls.Add(tblActionList);
            row.Cells.Add(col);
            // The action table starts collapsed; its ID is the '~' category ID plus "tbl",
            // matching the category row's "row" ID.
            row.Style.Add("display", "none");
            row.ID = CategoryName + separatorValue + "tbl";
            CurrentCategoryTable.Rows.Add(row);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Administration, "Application", "ListActions", ex.Message, Logging.LogType.Error);
            throw ex;
        }
    }
    //grab themes from db
    private void loadThemes()
    {
        XmlDocument _xml = new XmlDocument();
        try
        {
            // Added before the lookup, so "Default" stays available even if reading themes fails.
            selTheme.Items.Add(new ListItem("Default", "0"));
            _xml = mnu.ThemeSelect();
            // Each child of the first top-level node becomes one option, using its Name as the
            // text and its Id as the value.
            for (int i = 0; i < _xml.ChildNodes[0].ChildNodes.Count; i++)
            {
                selTheme.Items.Add(new ListItem(_xml.ChildNodes[0].ChildNodes[i].Attributes["Name"].Value.ToString(), _xml.ChildNodes[0].ChildNodes[i].Attributes["Id"].Value.ToString()));
            }
        }
        catch (Exception _err)
        {
            // Errors are logged and not rethrown, so the page still loads, possibly with only the
            // default theme.
            Logging.WriteToLog(Logging.CategoryType.Administration, "Application", "loadThemes", _err.Message, Logging.LogType.Error);
        }
        finally
        {
            _xml = null;
        }
    }
    private void LoadStepWizard()
    {
        // The step XML is built before the tree's image and script paths are set, and it is
        // assigned last.
        string xml = buildxml();

        StepTree1.PathOfImages = "../Images/StepTree";
        StepTree1.PathOfCornerImages = "../Images/";
        StepTree1.PathOfWizardJs = "../Script";
        // The header text comes from the ApplicationAdmin global resources; a missing key makes
        // ToString throw.
        StepTree1.HeaderText = GetGlobalResourceObject("ApplicationAdmin", "WizardMainHeader").ToString();
        StepTree1.Xml = xml;
    }
    private string buildxml()
    {
        string xml = "";
        xml = "<xml>";
        // Four steps, Page1 to Page4, each naming its client control, header, info text and the
        // client function run for that step; steps 2 and 4 have none. Resource text is placed into
        // attribute values as it is, so it is expected to contain no double quotes, '<' or '&'.
        xml += "<node id=\"Page1\" n=\"1\" onclick=\"stepClick(this)\" controlname=\"ApplicationWizard\" wizardheader=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadAppDetail").ToString() + "\" wizardinfotext=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardInfoAppDetail").ToString() + "\" wizardfunction=\"saveApplicationName();\">" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadAppDetail").ToString() + "</node>";
        xml += "<node id=\"Page2\" n=\"2\" onclick=\"stepClick(this)\" controlname=\"MenuWizard\" wizardheader=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadMenuDesign").ToString() + "\" wizardinfotext=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardInfoMenuDesign").ToString() + "\" wizardfunction=\"\">" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadMenuDesign").ToString() + "</node>";
        xml += "<node id=\"Page3\" n=\"3\" onclick=\"stepClick(this)\" controlname=\"ThemeWizard\" wizardheader=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadStyling").ToString() + "\" wizardinfotext=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardInfoStyling").ToString() + "\" wizardfunction=\"saveThemeSelection();\">" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadStyling").ToString() + "</node>";
        xml += "<node id=\"Page4\" n=\"4\" onclick=\"stepClick(this)\" controlname=\"FinalStep\" wizardheader=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadFinish").ToString() + "\" wizardinfotext=\"" + GetGlobalResourceObject("ApplicationAdmin", "WizardInfoFinish").ToString() + "\" wizardfunction=\"\">" + GetGlobalResourceObject("ApplicationAdmin", "WizardHeadFinish").ToString() + "</node>";
        xml += "</xml>";
        return xml;
    }
    #endregion

}
