/*
 * Builds the user preferences page for the page designer. Page_Load checks the session user's
 * permission and registers the client scripts. It adds a breadcrumb when the page was opened from
 * a designer page and fills drop-downs for applications, layout, part layout and mode. GetUserPref
 * then reads the stored preferences and renders each one as an attribute on tblUserPreference,
 * using defaults for missing or "null" values. Along the way it builds the category and action
 * drop-downs for the chosen application and category. SiteMapVal carries the chosen application's
 * value from the defaultApp step to listLayoutAction, so the order of those calls matters. Each
 * step logs its own errors and returns, so the page still renders with whatever controls were
 * built.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.ApplicationFramework;

public partial class Profile_UserPreference : System.Web.UI.Page
{
    /// <summary>
    /// Used for the permission check and to fetch the user's application site map.
    /// </summary>
    ApplicationFramework AppFramework = new ApplicationFramework();
    /// <summary>
    /// Supplies the stored preferences and the category and action drop-downs.
    /// </summary>
    Generic generic = new Generic();
    /// <summary>
    /// Set by GetUserPref from the defaultApp preference and read by listLayoutAction. It stays
    /// null until a defaultApp entry or a default branch has been processed.
    /// </summary>
    string SiteMapVal;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The redirect ends the response by throwing ThreadAbortException, which the catch
            // below also logs.
            if (!AppFramework.ActionVerifyPermissions(Session["_globalUser"].ToString(),"","../Profile/UserPreference.aspx"))
            {  
                Response.Redirect("../Error.aspx",true);
            }

            // The check compares the provider's type name exactly, so any other provider, even one
            // named differently that derives from it, hides the change-password row.
            if (Membership.Provider.GetType().Name != "SqlMembershipProvider")
            {
                ChangePasswordRow.Style.Add(HtmlTextWriterStyle.Display, "none"); 
            }
        
            ClientScriptManager cs = Page.ClientScript;
            // Appending the file version changes each script URL whenever Common.FileVersion
            // changes, so browsers fetch the new script instead of a cached copy.
            cs.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + Common.FileVersion);
            cs.RegisterClientScriptInclude("PageAJAX", "../Script/PageAJAX.js?v=" + Common.FileVersion);
            cs.RegisterClientScriptInclude("PageDesigner", "../Script/PageDesigner.js?v=" + Common.FileVersion);
            cs.RegisterClientScriptInclude("PortAdmin", "../Script/Navigation.js?v=" + Common.FileVersion);
            cs.RegisterClientScriptInclude("CategoryMenuTree", "../Script/CategoryTree.js?v=" + Common.FileVersion);

            XmlDocument xmlDoc = new XmlDocument();
            // Rebuilds the designer page's query string from the four incoming values. A value
            // that is absent becomes an empty segment, such as "AppName=&".
            string qString = "PageID=" + Request.QueryString["PageID"] + "&AppName=" + Request.QueryString["AppName"] + "&CatName=" + Request.QueryString["CatName"] + "&PageName=" + Request.QueryString["PageName"];

            // The breadcrumb and return links are only set up when the page was opened with a
            // PageID.
            if (Request.QueryString["PageID"] != null)
            {
                // Every piece taken from the query string is HTML-encoded before going into
                // InnerHtml; only the fixed separators and link markup are raw.
                tdNavLayout.InnerHtml = HttpUtility.HtmlEncode(Request.QueryString["AppName"]) + "&nbsp;>&nbsp;" + HttpUtility.HtmlEncode(Request.QueryString["CatName"]) + "&nbsp;>&nbsp;<a href=\"../PageDesigner/PageDesigner.aspx?" + HttpUtility.HtmlEncode(qString) + "\">" + HttpUtility.HtmlEncode(Request.QueryString["PageName"]) + "</a>&nbsp;>&nbsp;User Preferences";
                // The raw query string is kept in a PageID attribute so client script can return
                // to the same designer page.
                tdNavLayout.Attributes.Add("PageID", qString);
                // Carries the same query string to the change-password page so it can link back as
                // well.
                ChangePasswordLink.HRef += "?" + qString;
            }
            
            // The site map must be valid XML, or LoadXml throws and the rest of Page_Load is
            // skipped and only logged.
            xmlDoc.LoadXml(AppFramework.GetApplicationSiteMap(Session["_globalUser"].ToString()));

            ListApplications(xmlDoc.GetElementsByTagName("Application"));

            // ToString throws if the LabelPageSettings resource is missing, which would also skip
            // the drop-downs below.
            lblPageName.Text = GetGlobalResourceObject("Profile", "LabelPageSettings").ToString();

            // The three fixed drop-downs are built before GetUserPref, which then adds the
            // category and action drop-downs.
            listLayout();
            listLayoutParts();
            listLayoutModes();
            GetUserPref();
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "Page_Load", ex.Message,
                                             Logging.LogType.Error);
        }
    }

    public void listLayout()
    {
        try{
            HtmlSelect SelectLayout = new HtmlSelect();
            ListItem itemType = new ListItem();
            ListItem itemType1 = new ListItem();

            itemType.Text = "Row Layout";
            itemType.Value = "Rows";
            SelectLayout.Items.Add(itemType);
            itemType1.Text = "Column Layout";
            itemType1.Value = "Columns";
            SelectLayout.Items.Add(itemType1);

            // The class, width and ID are applied the same way in every drop-down builder on this
            // page.
            SelectLayout.Attributes.Add("class", "dropdown175");
            SelectLayout.ID = "SelectLayout";
            SelectLayout.Style.Add("width", "150px");

            tdSelectLayout.Controls.Add(SelectLayout);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "listLayout", ex.Message,
                                             Logging.LogType.Error);
        }
    }

    public void listLayoutParts()
    {
        try{
            HtmlSelect SelectParts = new HtmlSelect();
            ListItem itemType = new ListItem();
            ListItem itemType1 = new ListItem();

            itemType.Text = "Docked Parts";
            itemType.Value = "Docked";
            SelectParts.Items.Add(itemType);
            itemType1.Text = "Floating Parts";
            itemType1.Value = "Floating";
            SelectParts.Items.Add(itemType1);

            SelectParts.Attributes.Add("class", "dropdown175");
            SelectParts.ID = "SelectParts";
            SelectParts.Style.Add("width", "150px");

            tdSelectPart.Controls.Add(SelectParts);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "listLayoutParts", ex.Message,
                                             Logging.LogType.Error);
        }
    }

    public void listLayoutModes()
    {
        try
        {
            HtmlSelect SelectModes = new HtmlSelect();
            ListItem itemType = new ListItem();
            ListItem itemType1 = new ListItem();

            itemType.Text = "Design Mode";
            itemType.Value = "designMode";
            SelectModes.Items.Add(itemType);
            itemType1.Text = "Run Mode";
            itemType1.Value = "runMode";
            SelectModes.Items.Add(itemType1);

            SelectModes.Attributes.Add("class", "dropdown175");
            SelectModes.ID = "SelectModes";
            SelectModes.Style.Add("width", "150px");

            tdSelectModes.Controls.Add(SelectModes);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "listLayoutModes", ex.Message,
                                             Logging.LogType.Error);
        }
    }

    private void GetUserPref()
    {
        try{
            XmlDocument doc = new XmlDocument();
            doc = generic.GetUserPreference();
            XmlNodeList xnList;
            XmlNode xn;
            bool blDefaultApp = false;
            bool blDefaultCategory = false;

            // Only the first UserPreference element anywhere in the document is used.
            xn = doc.SelectSingleNode("//UserPreference");

            if (xn != null)
            {
                if (xn.HasChildNodes)
                {
                    xnList = xn.ChildNodes;
                    foreach (XmlNode pref in xnList)
                    {
                        // Every child node must carry a name attribute; one without it throws, and
                        // the remaining preferences are skipped and the error is logged.
                        string prefKey = pref.Attributes["name"].Value;
                        if (prefKey == "defaultApp")
                        {
                            blDefaultApp = true;
                        }
                        if (prefKey == "defaultCategory")
                        {
                            blDefaultCategory = true;
                        }

                        // Names not listed here are ignored and produce no attribute.
                        switch (prefKey)
                        {
                            case "pin":
                            case "partLayout":
                                // Both pin and partLayout default to "true" and keep their own
                                // names as attribute names.
                                if (pref.Attributes["value"] != null && pref.Attributes["value"].Value.ToLower() != "null")
                                {
                                    tblUserPreference.Attributes.Add(prefKey, pref.Attributes["value"].Value);
                                }
                                else
                                {
                                    tblUserPreference.Attributes.Add(prefKey, "true");
                                }
                                break;
                            case "menuWidth":
                                if (pref.Attributes["value"] != null && pref.Attributes["value"].Value.ToLower() != "null")
                                {
                                    tblUserPreference.Attributes.Add("menuWidth", pref.Attributes["value"].Value);
                                }
                                else
                                {
                                    tblUserPreference.Attributes.Add("menuWidth", "300px");
                                }
                                break;
                            case "Layout":
                                if (pref.Attributes["value"] != null && pref.Attributes["value"].Value.ToLower() != "null")
                                {
                                    tblUserPreference.Attributes.Add("Layout", pref.Attributes["value"].Value);
                                }
                                else
                                {
                                    tblUserPreference.Attributes.Add("Layout", "Columns");
                                }
                                break;
                            case "defaultApp":
                                if (pref.Attributes["value"] != null && pref.Attributes["value"].Value.ToLower() != "null")
                                {
                                    tblUserPreference.Attributes.Add("defaultApp", pref.Attributes["value"].Value);
                                    // SiteMapVal has to be set before a defaultCategory entry is
                                    // handled, because listLayoutAction reads it. If
                                    // defaultCategory comes first in the XML, the action list is
                                    // built while SiteMapVal is still unset.
                                    SiteMapVal = pref.Attributes["value"].Value;
                                    listLayoutCategory(pref.Attributes["value"].Value);
                                }
                                else
                                {
                                    // The all-zero GUID is the same value that ListApplications
                                    // gives its None option.
                                    tblUserPreference.Attributes.Add("defaultApp", "00000000-0000-0000-0000-000000000000");
                                    SiteMapVal = "00000000-0000-0000-0000-000000000000";
                                    listLayoutCategory("00000000-0000-0000-0000-000000000000");
                                }
                                break;
                            case "defaultCategory":
                                if (pref.Attributes["value"] != null && pref.Attributes["value"].Value.ToLower() != "null")
                                {
                                    tblUserPreference.Attributes.Add("defaultCategory", pref.Attributes["value"].Value);
                                    // Builds the action drop-down for the stored category together
                                    // with the application held in SiteMapVal.
                                    listLayoutAction(pref.Attributes["value"].Value);
                                }
                                else
                                {
                                    tblUserPreference.Attributes.Add("defaultCategory", "00000000-0000-0000-0000-000000000000");
                                    listLayoutAction("00000000-0000-0000-0000-000000000000");
                                }
                                break;
                           case "defaultAction":
                                if (pref.Attributes["value"] != null && pref.Attributes["value"].Value.ToLower() != "null")
                                {
                                    tblUserPreference.Attributes.Add("defaultAction", pref.Attributes["value"].Value);
                                }
                                else
                                {
                                    tblUserPreference.Attributes.Add("defaultAction", "00000000-0000-0000-0000-000000000000");
                                }
                                break;
                           case "modeTypes":
                                if (pref.Attributes["value"] != null && pref.Attributes["value"].Value.ToLower() != "null")
                                {
                                    tblUserPreference.Attributes.Add("modeTypes", pref.Attributes["value"].Value);
                                }
                                else
                                {
                                    tblUserPreference.Attributes.Add("modeTypes", "designMode");
                                }
                                break;
                        }
                    }
                    // Without a defaultApp entry the loop never built the category drop-down, so
                    // one is built here for the all-zero GUID.
                    if (blDefaultApp == false)
                    {
                        listLayoutCategory("00000000-0000-0000-0000-000000000000");
                    }
                    // Likewise ensures the action drop-down exists when no defaultCategory entry
                    // was present; SiteMapVal is then whatever the loop left, possibly unset.
                    if (blDefaultCategory == false)
                    {
                        listLayoutAction("00000000-0000-0000-0000-000000000000");
                    }
                }
                else
                {
                    // Defaults for an empty preference set. menuWidth is not among them, so it is
                    // rendered only when stored preferences list it.
                    tblUserPreference.Attributes.Add("pin", "true");
                    tblUserPreference.Attributes.Add("Layout", "Columns");
                    tblUserPreference.Attributes.Add("partLayout", "True");
                    tblUserPreference.Attributes.Add("defaultApp", "00000000-0000-0000-0000-000000000000");
                    tblUserPreference.Attributes.Add("defaultCategory", "00000000-0000-0000-0000-000000000000");
                    tblUserPreference.Attributes.Add("defaultAction", "00000000-0000-0000-0000-000000000000");
                    tblUserPreference.Attributes.Add("modeTypes", "designMode");
                    SiteMapVal = "00000000-0000-0000-0000-000000000000";
                    listLayoutCategory("00000000-0000-0000-0000-000000000000");
                    listLayoutAction("00000000-0000-0000-0000-000000000000");
                }
            }
            else
            {
                // The same defaults as the empty case, used when the preference XML has no
                // UserPreference node at all.
                tblUserPreference.Attributes.Add("pin", "true");
                tblUserPreference.Attributes.Add("Layout", "Columns");
                tblUserPreference.Attributes.Add("partLayout", "True");
                tblUserPreference.Attributes.Add("defaultApp", "00000000-0000-0000-0000-000000000000");
                tblUserPreference.Attributes.Add("defaultCategory", "00000000-0000-0000-0000-000000000000");
                tblUserPreference.Attributes.Add("defaultAction", "00000000-0000-0000-0000-000000000000");
                tblUserPreference.Attributes.Add("modeTypes", "designMode");
                SiteMapVal = "00000000-0000-0000-0000-000000000000";
                listLayoutCategory("00000000-0000-0000-0000-000000000000");
                listLayoutAction("00000000-0000-0000-0000-000000000000");
            }
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "GetUserPref", ex.Message,
                                             Logging.LogType.Error);
        }
    }

    private void ListApplications(XmlNodeList ApplicationList)
    {
        try{
            int iCnt = 0;

            HtmlSelect SelectApp = new HtmlSelect();
            ListItem NoneType = new ListItem();
            NoneType.Text = "None";
            NoneType.Value = "00000000-0000-0000-0000-000000000000";
            SelectApp.Items.Add(NoneType);

            foreach (XmlNode node in ApplicationList)
            {
                ListItem itemType = new ListItem();
                itemType.Text = node.Attributes.Item(0).Value.ToString();
                itemType.Value = node.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString();
                SelectApp.Items.Add(itemType);

                // Only the first application sets DefaultApp, as its second attribute joined to
                // its site map value. For example, "A1" and "S1" give "A1_S1". With no
                // applications, DefaultApp keeps its earlier value.
                if (iCnt == 0)
                {
                    DefaultApp.Value = node.Attributes.Item(1).Value.ToString() + "_" + node.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString();
                }

                iCnt++;
            }
            
            SelectApp.Attributes.Add("class", "dropdown175");
            // Changing the application calls the page script loadCategoryChange so the category
            // list can follow the choice.
            SelectApp.Attributes.Add("onchange", "loadCategoryChange()");
            SelectApp.Style.Add("width", "150px");
            SelectApp.ID = "SelectAppDefault";

            tdSelectApp.Controls.Add(SelectApp);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "ListApplications", ex.Message,
                                             Logging.LogType.Error);
        }
    }

    public void listLayoutCategory(string AppValue)
    {
        try{
            HtmlSelect CategoryList = new HtmlSelect();
            CategoryList = generic.LoadUserPreferenceCategory(AppValue);

            CategoryList.Attributes.Add("class", "dropdown175");
            // Changing the category calls loadActionChange so the action list can follow the
            // choice.
            CategoryList.Attributes.Add("onchange", "loadActionChange()");
            CategoryList.Style.Add("width", "150px");
            CategoryList.ID = "SelectAppCategory";

            tdSelectCategory.Controls.Add(CategoryList);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "listLayoutCategory", ex.Message,
                                             Logging.LogType.Error);
        }
    }

    public void listLayoutAction(string CatValue)
    {
        try{
            HtmlSelect ActionList = new HtmlSelect();
            ActionList = generic.LoadUserPreferenceAction(CatValue, SiteMapVal);

            ActionList.Attributes.Add("class", "dropdown175");
            ActionList.Style.Add("width", "150px");
            ActionList.ID = "SelectAppAction";

            tdSelectAction.Controls.Add(ActionList);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner,
                                             "UserPreference", "listLayoutAction", ex.Message,
                                             Logging.LogType.Error);
        }
    }	    
}
