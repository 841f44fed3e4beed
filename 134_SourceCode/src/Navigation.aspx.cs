/*
 * Builds the navigation bar page on the server from site-map XML, then lets client script show and
 * hide the pieces. On the first request Page_PreInit checks the user and the configuration. It
 * copies the user's preferences onto PageContent as attributes, loads the application site map,
 * and calls ListApplications. ListApplications fills the application dropdown and, through
 * ListCategories/ListActions or BuildWizardsList/ListWizardActions, adds hidden menubar and
 * submenu divs. Every generated ID is a chain of parts joined by separatorValue, and the fields
 * ThemeRender and showSystemApp must be set before any menu is built. Each helper logs and
 * rethrows, and Page_PreInit's outer catch writes an HTML error page.
 */
#region Using
using System;
using System.Security.Principal;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.PageFramework;
using SourceCode.WorkSpace.Web.ApplicationFramework;
using System.Xml;
using System.Web.Profile;
using System.Xml.Linq;
using SourceCode.WorkSpace.Web.ActionFramework;
using SourceCode.WorkSpace.Web.Xslt.RenderCatTree;
#endregion
/// <remarks>
/// This code is used to load the navigation bar
/// </remarks>

public class Navigation_Navigation : BaseForm
{

	#region Controls
	protected HtmlForm form1;
	protected HtmlImage imgLogo;
	/// <summary>
	/// Gets the upper-cased localized design-mode text from GetUserPref when the modeTypes
	/// preference is designmode; Page_PreInit empties and hides it when showSystemApp is set.
	/// </summary>
	protected HtmlTableCell DesignMode;
	protected HtmlImage homeIconAdvanced;
	protected HtmlTableCell tdAuthenticationText;
	protected HtmlGenericControl loginNameLabel;
	protected HtmlGenericControl loginSeparator;
	protected HtmlImage imgUserContextMenu;
	/// <summary>
	/// Hidden together with SelectApp when exactly one application was counted and showSystemApp is
	/// true.
	/// </summary>
	protected HtmlGenericControl lblApplications;
	/// <summary>
	/// Each item value joins an application's second attribute and its AppSiteMap's first attribute
	/// with separatorValue, for example "abc" and "7" give "abc☺7". This is also the ID
	/// ListCategories gives that application's menubar div. Page_PreInit reads the part before the
	/// separator of the first item to pick the theme.
	/// </summary>
	protected HtmlSelect SelectApp;
	protected HtmlImage imgPowerBy;
	protected HtmlTableCell tdLeft;
	/// <summary>
	/// Receives the hidden submenu divs, the wizard list div, the hidden AppID input and the
	/// preference attributes (defaultApp, defaultAction, modeTypes and the rest) that GetUserPref
	/// writes.
	/// </summary>
	protected HtmlTableCell PageContent;
	/// <summary>
	/// Container for every menubar div built by ListCategories, one per listed application plus the
	/// default site map's.
	/// </summary>
	protected HtmlGenericControl scrollMenu;
	protected HtmlTableCell tdRight;
	protected HtmlTableCell tdWizardMenuLeft;
	protected HtmlImage imgWizardMenuLeft;
	/// <summary>
	/// Its hover handlers show and hide the wizard list div that BuildWizardsList builds. Its
	/// wizardDivID attribute names that div.
	/// </summary>
	protected HtmlTableCell wizardMenuTD;
	protected HtmlTableCell tdWizardMenuRight;
	protected HtmlImage imgWizardMenuRight;
	/// <summary>
	/// Its src is set to the theme render page only when the ThemeRender query value is present.
	/// </summary>
	protected HtmlGenericControl ContentFrame;
	/// <summary>
	/// Holds the page's client query string when no theme is being rendered.
	/// </summary>
	protected HiddenField BBQuerystring;
	/// <summary>
	/// Host for the category context menu table built by AddContextMenu.
	/// </summary>
	protected HtmlGenericControl menuAdmin;
	/// <summary>
	/// Host for the action context menu table built by AddContextMenuItem.
	/// </summary>
	protected HtmlGenericControl menuItemAdmin;
	/// <summary>
	/// Its login and logout texts come from the Navigation resources for signed-in users.
	/// Page_PreInit hides it unless authenticationMode is Forms.
	/// </summary>
	protected LoginStatus LoginStatus1;
	#endregion

	#region Private variables
    /// <summary>
    /// Overwritten by GetUserPref from the defaultAction preference, or reset to the all-zero
    /// string when that preference is absent.
    /// </summary>
    private string appActionDirect = "00000000-0000-0000-0000-000000000000";
    /// <summary>
    /// Joins the parts of every composed control ID and dropdown value. Changing it changes all
    /// generated IDs and the split that Page_PreInit applies to the dropdown's first value.
    /// </summary>
    private char separatorValue = '☺';
    /// <summary>
    /// Raw ThemeRender query value, expected as appId|themeKey|logoFile. When non-empty, the home
    /// onclick, the action onclick handlers and the setup arrow cell are left out.
    /// </summary>
    string ThemeRender = "";
	/// <summary>
	/// Parsed from the StandardEdition app setting in Page_PreInit before ListApplications runs. It
	/// decides whether an application named SYSTEM is listed normally or sent to the wizard list.
	/// </summary>
	bool showSystemApp = false;
	#endregion

	#region Page Events
	
	/// <summary>
	/// Force the IE 5 rendering for IE 10 browsers
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		// Runs after Page_PreInit on every request, postbacks included, because it only adjusts
		// response headers.
		HttpBrowserCapabilities oBrowser = Request.Browser;
		String BrowserType = System.String.Empty;
		float fVersion=0;
		
		// The browser name must equal "IE" exactly; other browsers get no header change.
		if(oBrowser.Browser=="IE")
		{
			BrowserType ="IE";
			// The major and minor versions are added, so a browser reporting 10 and 0.0 gives 10
			// and takes the branch, while 9 and 0.0 gives 9 and does not.
			fVersion = (float)(oBrowser.MajorVersion + oBrowser.MinorVersion);
			if(fVersion==10)
			{
				// Removing first leaves only the one X-UA-Compatible value, even if something
				// earlier in the pipeline had already set the header.
				Response.Headers.Remove("X-UA-Compatible");
				Response.AppendHeader("X-UA-Compatible","IE=5");
			}
		}
	}

    /// <summary>
    /// Builds one more menubar from the default site map. It passes the fixed pair "0" and "000" as
    /// site-map id and application, so its div gets the ID "000☺0" and its category cell IDs start
    /// with "000☺".
    /// </summary>
    private void AddDefaultMenu(string SMID)
    {
        XmlDocument CatItems = new XmlDocument();
        ApplicationFramework CategoryAPI = new ApplicationFramework();

        try
        {
            // LoadXml throws on malformed XML. The catch below logs the message under
            // AddDefaultMenu and rethrows it to ListApplications.
            CatItems.LoadXml(CategoryAPI.GetDefaultSiteMap());
            // GetElementsByTagName matches Category elements at any depth in the default site map,
            // not only direct children.
            ListCategories(CatItems.GetElementsByTagName("Category"), "0", "000", false, true, false);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "AddDefaultMenu", ex.Message, Logging.LogType.Error);
            throw ex;
        }
    }

	/// <summary>
	/// This method will list all of the applications assigned to a user.
	/// </summary>
	/// <param name="ApplicationList">This is the list of applications assigned to the user, retrieved from the database.</param>
	private void ListApplications(XmlNodeList ApplicationList)
	{
		// Any exception from the per-application building is logged under ListApplications and
		// rethrown, so Page_PreInit sees it and sets its script-check message.
		try
		{
			// Counts every Application node, including a SYSTEM application that is not added to
			// the dropdown. The checks after the loop rely on that count.
			int i =0;
            bool ApplicationOwner = false;
			
			foreach(XmlNode Item in ApplicationList)
			{
                // An application counts as owned when its AppSiteMap element has at least two
                // attributes and the second one is not "0". This flag decides whether the setup
                // menu appears.
                if (Item.SelectSingleNode("AppSiteMap").Attributes.Count > 1 && Item.SelectSingleNode("AppSiteMap").Attributes.Item(1).Value.ToString() != "0")
                {
                    ApplicationOwner = true;
                }
                else
                {
                    ApplicationOwner = false;
                }

				ListItem AppItem = new ListItem();
				// The dropdown text comes from the application node's first attribute.
				AppItem.Text = Item.Attributes.Item(0).Value.ToString();
				// The value is built with the same separator and order as the menubar div ID in
				// ListCategories, so client code can use a selected value to find that div.
				AppItem.Value = Item.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + Item.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString();

                //Check for SYSTEM settings to suppress system app categories
                if (Item.Attributes.Item(0).Value.ToString().ToUpper() != "SYSTEM" || showSystemApp == true)
                {
                    // A SYSTEM application, matched case-insensitively on its first attribute, is
                    // kept out of the dropdown unless showSystemApp is true.
                    SelectApp.Items.Add(AppItem);
                }

				//Get the categories from each application
				//If the 'standard' edition is on, we should not show the system app's actions (and do the wizard insetad)


				if(i==0)
				{
                    // Only the first application gets these extras: its categories are built with
                    // DisplayItem true, then the default menu and the hidden AppID input are
                    // added.
                    if (Item.Attributes.Item(0).Value.ToString().ToUpper() != "SYSTEM" || showSystemApp == true)
                    {
                        // Normal applications get a menubar with hover submenus under scrollMenu.
                        ListCategories(Item.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"), Item.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString(), Item.Attributes.Item(1).Value.ToString(), true, false, ApplicationOwner);
                    }
                    else
                    {
                        // A hidden SYSTEM application gets a wizard list that hangs off
                        // wizardMenuTD instead of a menubar.
                        BuildWizardsList(Item.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"), Item.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString(), Item.Attributes.Item(1).Value.ToString(), true, false, ApplicationOwner);
                    }
					// Runs once, after the first application's menus, so the default site map's
					// menubar follows the first application's in scrollMenu.
					AddDefaultMenu(Item.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString());
					// The hidden input gets the fixed ID "AppID" and is created only for the first
					// application, which keeps that ID unique on the page.
					HtmlInputHidden AppID = new HtmlInputHidden();
					AppID.ID = "AppID";
                    //make sure we use a tmeplate id if we choose to show the default sitemap
                    if (Item.Attributes.Item(0).Value.ToString().ToUpper() != "SYSTEM" || showSystemApp == true)
                    {
                        // Same joined value as the first dropdown item, which is the ID of the
                        // first application's menubar div.
                        AppID.Value = Item.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + Item.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString();
                    }
                    else
                    {
                        // A hidden SYSTEM first application stores the all-zero string rather than
                        // its joined value.
                        AppID.Value = "00000000-0000-0000-0000-000000000000";
                    }
					// Placed in PageContent next to the submenu divs.
					PageContent.Controls.Add(AppID);
				}
				else
				{
                    // Later applications get the same treatment as the first, but with DisplayItem
                    // false and no default menu or AppID input.
                    if (Item.Attributes.Item(0).Value.ToString().ToUpper() != "SYSTEM" || showSystemApp == true)
                    {
                        ListCategories(Item.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"), Item.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString(), Item.Attributes.Item(1).Value.ToString(), false, false, ApplicationOwner);
                    }
                    else
                    {
                        BuildWizardsList(Item.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"), Item.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString(), Item.Attributes.Item(1).Value.ToString(), false, false, ApplicationOwner);
                    }
				}

				// Incremented for every node, whether or not it reached the dropdown.
				i++;
			}
			
            // With exactly one application counted and showSystemApp on, the label and dropdown
            // are hidden, since there is nothing to choose between.
            if (i == 1 && showSystemApp)
            {
                lblApplications.Style.Add("display", "none");
                SelectApp.Style.Add("display", "none");
            }


            // The two context menus are built once per page, after all application menus, and do
            // not depend on any application.
            AddContextMenu();
            AddContextMenuItem();
            //Check to see if there are any apps in the lsit
            if (i == 1 && showSystemApp == false)
            {
                // With exactly one application counted and showSystemApp off, a placeholder item
                // carrying the all-zero string is added after whatever that application
                // contributed.
                SelectApp.Items.Add(new ListItem("- - None Available - -", "00000000-0000-0000-0000-000000000000"));
            } 
            else
            {
                // In every other case the dropdown calls changeapp() on change.
                SelectApp.Attributes.Add("onchange", "changeapp()");
            }
			
		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "ListApplications", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}

	/// <summary>
	/// Builds one hidden menubar div for a site map. The div holds a one-row table with a cell per
	/// category followed by a divider cell, and a setup arrow cell for owners when no theme is
	/// rendered. Each category's actions go through ListActions into their own hidden submenu. The
	/// div ID is ApplicationName☺SMID, the same string as the application's dropdown value and the
	/// AppID input.
	/// </summary>
	private void ListCategories(XmlNodeList CategoryList, string SMID, string ApplicationName, bool DisplayItem, bool DefaultCat, bool ApplicationOwner)
	{		
		try
		{
			// A single row holds every category cell, so all categories of a site map sit side by
			// side.
			HtmlTableRow trParent = new HtmlTableRow();
            trParent.Height = "31px";
			trParent.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
            trParent.Style.Add(HtmlTextWriterStyle.PaddingTop, "2px");

			HtmlTable tbl = new HtmlTable();

            HtmlGenericControl div= new HtmlGenericControl();
            div.TagName = "Div";
            div.ID = ApplicationName + separatorValue.ToString() + SMID;
            // Starts hidden; client script shows the menubar of the selected application.
            div.Style.Add("display", "none");

			HtmlTableCell td;
			string CatID="";
            HtmlTableCell tdHomeArrow;
            HtmlImage imgHomeArrow;

            foreach (System.Xml.XmlNode xnCategory in CategoryList)
            {

                td = new HtmlTableCell();
                // The cell ID is ApplicationName, the category's second attribute and its first
                // attribute with spaces turned to '~', all joined by the separator. For example
                // "A1", "5" and "My Reports" give "A1☺5☺My~Reports".
                td.ID = ApplicationName + separatorValue.ToString() + xnCategory.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + xnCategory.Attributes.Item(0).Value.ToString().Replace(' ', '~');
                td.InnerHtml = xnCategory.Attributes.Item(0).Value.ToString();
                td.Style.Add("padding-left", "4px");
                td.Style.Add("padding-right", "4px");
                
                td.Style.Add("cursor", "hand");

                td.NoWrap = true;

                // The home category is matched case-insensitively on its name and replaced by an
                // icon.
                if (xnCategory.Attributes.Item(0).Value.ToString().ToLower() == "home")
                {
                    // Without ThemeRender the icon also navigates home on click. During theme
                    // rendering it only reacts to hover.
                    if (ThemeRender.Length == 0)
                    {
                        td.InnerHtml = "<IMG SRC='../images/blackhome.gif' onclick='goHome(event);' onmouseover='hoverhome(event);' >";
                    }
                    else
                    {
                        td.InnerHtml = "<IMG SRC='../images/blackhome.gif' onmouseover='hoverhome(event);' >";
                    }

                    // Home hovers call hoverhome, while every other category opens its submenu
                    // through opensubmenu.
                    td.Attributes.Add("onmouseover", "hoverhome(event)");
                }
                else
                {
                    td.Attributes.Add("onmouseover", "opensubmenu(event)");
                }

                td.Align = "center";
                // Home cells get 8px top padding and other categories 6px, to line the icon up
                // with the text cells.
                if (xnCategory.Attributes.Item(0).Value.ToString().ToLower() == "home")
                {
                    td.Style.Add("padding-top", "8px");
                }
                else
                {
                    td.Style.Add("padding-top", "6px");
                }
                td.VAlign = "top";
                if (!(showSystemApp == true && xnCategory.Attributes.Item(0).Value.ToString().ToLower() == "home") || showSystemApp == true)
                {
                    trParent.Cells.Add(td);
                    // Each category cell is followed by a divider cell whose image and cell both
                    // carry dropstate="dropmenu" for the client script.
                    tdHomeArrow = new HtmlTableCell();
                    imgHomeArrow = new HtmlImage();
                    imgHomeArrow.Attributes.Add("class", "menu_devider24");
                    imgHomeArrow.Attributes.Add("dropstate", "dropmenu");
                    tdHomeArrow.Controls.Add(imgHomeArrow);
                    tdHomeArrow.Attributes.Add("dropstate", "dropmenu");
                    trParent.Cells.Add(tdHomeArrow);
                }
				
                // Passing td.ID makes every submenu, action and URL ID start with this category
                // cell's ID, which is how client script links a hovered cell to its submenu.
                ListActions(xnCategory.SelectNodes("Action"), td.ID, ApplicationOwner);

				CatID = xnCategory.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + xnCategory.Attributes.Item(0).Value.ToString() + "|";
			}

			td = new HtmlTableCell();
            // The setup cell ID is "CatSetup☺" plus SMID, for example "CatSetup☺7". The same ID is
            // handed to openMenuSetup and to AddSetupMenu so the arrow finds its menu.
            td.ID = "CatSetup" + separatorValue.ToString() + SMID;
			HtmlImage img = new HtmlImage();
			img.Src = "../images/black_context_arrow.gif";
			td.Style.Add("padding", "2px");
			td.Controls.Add(img);
			td.Style.Add("cursor", "hand");
			td.Attributes.Add("onmouseover", "openMenuSetup(event, '" + td.ID + "')");

            // The setup arrow and its menu exist only for owned applications and only when no
            // theme is rendered.
            if (ApplicationOwner && ThemeRender.Length == 0 )
            {
                trParent.Cells.Add(td);
                AddSetupMenu(td.ID, ApplicationOwner);
            }
            
            // The row is added after all category cells and the optional setup cell, so the setup
            // arrow is the last cell.
            tbl.Rows.Add(trParent);
            tbl.Height = "100%";
            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;        
            tbl.Attributes.Add("class", "menubar");

            div.Controls.Add(tbl);
			// Added to scrollMenu in call order: the first application's bar, then the default
			// site map's, then the other applications'.
			scrollMenu.Controls.Add(div);

		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "ListCategories", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}
	
	/// <summary>
	/// Builds the hidden submenu for one category. Each action becomes a row holding an icon cell,
	/// a name and description table, and a hidden input with the action's URL. The rows go into an
	/// inner table inside a scrolling div, which becomes the single row of the submenu table.
	/// CreateDefaultActivity wraps that table in a hidden div under PageContent.
	/// </summary>
	private void ListActions(XmlNodeList ActionList, string CategoryName, bool ApplicationOwner)
	{
		try
		{			
			// Outer submenu table; CreateDefaultActivity places it in the control tree before any
			// rows exist, and rows added later still render because it is the same object.
			HtmlTable mnutbl = new HtmlTable();
            HtmlGenericControl extendDiv = new HtmlGenericControl();
            HtmlTableRow actionRow = new HtmlTableRow();
            HtmlTableCell actionRowCell = new HtmlTableCell();
			HtmlTableRow actionItemRow = new HtmlTableRow();
			HtmlTable nsttbl = new HtmlTable();
			HtmlImage imgActionIcon = new HtmlImage();
			HtmlTable innerTbl = new HtmlTable();


            innerTbl.CellPadding = 2;
            innerTbl.CellSpacing = 0;
            innerTbl.Width = "100%";



			HtmlTable nsttbl2 = new HtmlTable();
			HtmlTableRow nsttr2 = new HtmlTableRow();
			HtmlTableCell nsttd2 = new HtmlTableCell();
			
			string CatID="0";
			string AppID="";

			// CategoryName already uses '~' for spaces when it comes from ListCategories, so this
			// only matters for other callers.
			CategoryName = CategoryName.Replace(" ", "~");

            // For a category cell "A1☺5☺Home" the table becomes "A1☺5☺Home☺tbl" and the inner
            // table "A1☺5☺Home☺innerTbl".
            mnutbl.ID = CategoryName + separatorValue.ToString() + "tbl";
            innerTbl.ID = CategoryName + separatorValue.ToString() + "innerTbl";

            // Must follow the ID assignment above so the submenu div and its table are created for
            // the right category. Its CellSpacing of 0 is overridden at the end of this method.
            CreateDefaultActivity(CategoryName, mnutbl);

			foreach(XmlNode actionItem in ActionList)
			{
				// Every action needs a name attribute, because GetNamedItem returns null without
				// one and the Value access then throws. The name becomes both the shown text and
				// part of each ID.
				AppID = actionItem.Attributes.GetNamedItem("name").Value.ToString();

                // Actions whose name is exactly "XXX" get no row.
                if (AppID != "XXX")
                {
					// CatID is refreshed only for actions with at least five attributes. Otherwise
					// it keeps the previous action's id, or "0" for the first action.
					if(actionItem.Attributes.Count >= 5)//older apps have no id
					{
						if(actionItem.Attributes.GetNamedItem("id").Value != null)
						{
							CatID = actionItem.Attributes.GetNamedItem("id").Value.ToString();
						}
					}

                    // Fresh row, cell and table objects for each action keep one action's controls
                    // out of the next one's rows.
                    actionItemRow = new HtmlTableRow();
                    actionRowCell = new HtmlTableCell();
                    actionRow = new HtmlTableRow();
                    nsttbl = new HtmlTable();

					//create the default icon
					imgActionIcon = new HtmlImage();
						imgActionIcon.Src = "../Images/page.gif";
					imgActionIcon.Style.Add("cursor", "hand");
					// The icon, the icon cell, the text cell and both name cells all share one ID
					// built as category, id, name and "ActItem". For example
					// "A1☺5☺Reports☺9☺Open☺ActItem".
					imgActionIcon.ID = CategoryName + separatorValue.ToString()  + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";
					actionRowCell.Controls.Add(imgActionIcon);
					actionRowCell.Width = "22";
					actionRowCell.Align = "left";
					actionRowCell.VAlign = "top";
					actionRowCell.ID = CategoryName + separatorValue.ToString()  + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";
					actionItemRow.Cells.Add(actionRowCell);

					actionRowCell = new HtmlTableCell();
					actionRowCell.ID = CategoryName + separatorValue.ToString()  + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";

					
					nsttbl2 = new HtmlTable();
					nsttr2 = new HtmlTableRow();
					nsttd2 = new HtmlTableCell();

					nsttbl2.CellPadding = 1;
					nsttbl2.CellSpacing = 0;
					nsttbl2.Width = "100%";
					// Swaps between the hovermenu and normalmenu CSS classes as the pointer enters
					// and leaves the action.
					nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
					nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
					nsttbl2.Attributes.Add("class","normalmenu");

					// InnerText is HTML-encoded on render, so the action name shows as plain text.
					nsttd2.InnerText = AppID;
					nsttd2.Width = "200px";
					nsttd2.Attributes.Add("class","smllabelbold");
					nsttd2.ID = CategoryName + separatorValue.ToString()  + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";

					nsttr2.Cells.Add(nsttd2);
					nsttbl2.Rows.Add(nsttr2);

					nsttd2 = new HtmlTableCell();
					nsttr2 = new HtmlTableRow();
					nsttd2.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";
					// The desc attribute must exist. An empty desc leaves the second line of the
					// entry blank.
					if(actionItem.Attributes.GetNamedItem("desc").Value.ToString().Length >0)
					{
						nsttd2.InnerText = actionItem.Attributes.GetNamedItem("desc").Value.ToString();
					}
					nsttd2.Width = "200px";
					nsttd2.Attributes.Add("class","smllabel");
					nsttr2.Cells.Add(nsttd2);
					nsttbl2.Rows.Add(nsttr2);

					actionRowCell.Controls.Add(nsttbl2);
					actionItemRow.Cells.Add(actionRowCell);
					nsttbl.Rows.Add(actionItemRow);


					HtmlInputHidden url = new HtmlInputHidden();
                    System.Xml.XmlNode xWorkSpaceURLNode = actionItem.Attributes.GetNamedItem("url");

                     // Compares the part from the last separator onward with "☺HOME". For example
                     // "A1☺5☺Home" gives "☺Home", which becomes "☺HOME" and matches. CategoryName
                     // must contain the separator, or Substring(-1) throws.
                     if (CategoryName.Substring(CategoryName.LastIndexOf(separatorValue)).ToUpper() == separatorValue.ToString() + "HOME")
                    {
											// In a home category every action's URL input gets the
											// same short ID, "<category>☺ActtblURL".
											url.ID = CategoryName + separatorValue.ToString() + "ActtblURL";
						}
						else
						{
							// Elsewhere the URL input ID is the shared action ID plus
							// "☺ActtblURL", so client code can derive it from the clicked element.
							url.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem" + separatorValue.ToString() + "ActtblURL";
						}
                    // Fallback target when the action has no url attribute: the page designer,
                    // with a page id to be appended.
                    string usurl = "../PageDesigner/PageDesigner.aspx?PageID=";

                    // A non-empty url attribute takes priority over pageid.
                    if (null != xWorkSpaceURLNode && xWorkSpaceURLNode.Value.Length > 0)
                    {
                        usurl = xWorkSpaceURLNode.Value.ToString();

                        if (actionItem.Attributes.GetNamedItem("UseWrapper") != null)
                        {
                            // Only the value "1", matched case-insensitively, sends the url
                            // through RedirectWrapper.FormatRedirectUrl.
                            if (actionItem.Attributes.GetNamedItem("UseWrapper").Value.ToString().ToLower() == "1")
                            {
                                usurl = SourceCode.Security.Web.RedirectWrapper.FormatRedirectUrl(xWorkSpaceURLNode.Value.ToString());
                            }
                        }
                    }
                    else
                    {
                        // Without url or pageid, the stored URL ends at "PageID=".
                        if (actionItem.Attributes.GetNamedItem("pageid") != null) // Old way of finding the page id
                        {
                            usurl += actionItem.Attributes.GetNamedItem("pageid").Value;
                        }
                    }

					// UrlPathEncode escapes characters such as spaces in the path portion before
					// the value reaches the client.
					url.Value = Server.UrlPathEncode(usurl);
					actionRowCell.Controls.Add(url);

					nsttbl.Rows.Add(actionItemRow);

					// The clickable action table ID ends in "☺ActItem☺Acttbl". openPage receives
					// the click event and works from the element IDs.
					nsttbl.ID = CategoryName + separatorValue.ToString()  + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem" + separatorValue.ToString() + "Acttbl";
					//attach a client side script to open the page
                    if (ThemeRender.Length == 0)
                    {
                        nsttbl.Attributes.Add("onclick", "openPage(event)");
                    }
					nsttbl.CellPadding = 0;
					nsttbl.CellSpacing = 0;

					actionRowCell = new HtmlTableCell();
					// Spans both columns so the action table covers the icon and text columns of
					// the inner table.
					actionRowCell.ColSpan = 2;
					actionRowCell.Controls.Add(nsttbl);
					actionRow.Cells.Add(actionRowCell);

					innerTbl.Rows.Add(actionRow);
				}
			}
			// With no action rows the div gets neither a height nor overflow.
			if (innerTbl.Rows.Count  > 0)
			{			
				// More than seven actions fix the height at 185px and scroll. For example eight
				// actions scroll, while three actions use their natural height with overflow auto.
				if(innerTbl.Rows.Count > 7)
				{
					extendDiv.Style.Add("height", "185px");
				}
				extendDiv.Style.Add("overflow", "auto");

			}
			extendDiv.Style.Add("width", "100%");
            extendDiv.Controls.Add(innerTbl);

			actionRow = new HtmlTableRow();
			actionRowCell = new HtmlTableCell();
            // The context_menu_second class styles the submenu body. The cell is fixed at 200px
            // wide.
            actionRowCell.Attributes.Add("class", "context_menu_second");
			actionRowCell.Style.Add("cursor", "hand");
            actionRowCell.Controls.Add(extendDiv);
			actionRowCell.Style.Add("width", "200px");
			actionRowCell.ColSpan = 2;
			actionRow.Cells.Add(actionRowCell);

			// The home category keeps its submenu table, but the whole action row is hidden, so
			// hovering home shows no list. Char plus string concatenation gives "☺HOME" here.
			if(CategoryName.Substring(CategoryName.LastIndexOf(separatorValue)).ToUpper() == separatorValue  + "HOME")
			{
				actionRow.Style.Add("display", "none");
			}

            // CellSpacing 2 replaces the 0 that CreateDefaultActivity set earlier. The submenu
            // ends with this single row.
            mnutbl.Attributes.Add("class", "context_menu_main");
            mnutbl.CellPadding = 0;
            mnutbl.CellSpacing = 2;
            mnutbl.Rows.Add(actionRow);
		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "ListActions", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}

	/// <summary>
	/// Builds the wizard list for a SYSTEM application that is not shown in the dropdown. The list
	/// is an absolutely positioned hidden div under PageContent, opened by hovering wizardMenuTD.
	/// Every category's actions go through ListWizardActions into the one table, tbl, which ends up
	/// inside this div.
	/// </summary>
	private void BuildWizardsList(XmlNodeList CategoryList, string SMID, string ApplicationName, bool DisplayItem, bool DefaultCat, bool ApplicationOwner)
	{		
		try
		{
            //add table container
            HtmlTableRow trParent = new HtmlTableRow();
            HtmlTable tbl = new HtmlTable();

            HtmlGenericControl div = new HtmlGenericControl();
            div.TagName = "Div";
            // Absolute positioning lets the list overlay the page when client script shows it.
            div.Style.Add("position", "absolute");
            div.ID = ApplicationName + separatorValue.ToString() + SMID;
            // Hovering wizardMenuTD passes this div's ID, ApplicationName☺SMID, to the show and
            // hide functions.
            wizardMenuTD.Attributes.Add("onmouseout", "hideWizardList(\"" + div.ID + "\", event);");
            wizardMenuTD.Attributes.Add("onmouseover", "showWizardList(\"" + div.ID + "\", event);");
            div.Style.Add("display", "none");

            HtmlTableCell td = new HtmlTableCell();
            string CatID = "";

            //create the action menus that go under the category nodes and manage the action collapse expand
            foreach (System.Xml.XmlNode xnCategory in CategoryList)
            {
                td = new HtmlTableCell();
                // Same ID scheme as the category cells in ListCategories, spaces in the name
                // turned to '~'.
                td.ID = ApplicationName + separatorValue.ToString() + xnCategory.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + xnCategory.Attributes.Item(0).Value.ToString().Replace(' ', '~');
                td.InnerHtml = xnCategory.Attributes.Item(0).Value.ToString();
                td.Style.Add("padding-left", "4px");
                td.Style.Add("padding-right", "4px");

                td.Style.Add("cursor", "hand");

                td.NoWrap = true;

                if (xnCategory.Attributes.Item(0).Value.ToString().ToLower() == "home")
                {
                    // In the wizard list the home icon always gets the goHome click, whether or
                    // not a theme is rendered.
                    td.InnerHtml = "<IMG SRC='../images/blackhome.gif' onclick='goHome(event);' onmouseover='hoverhome(event);' >";
                    td.Attributes.Add("onmouseover", "hoverhome(event)");
                }
                else
                {
                    // Non-home categories open their submenu on hover, as in the regular menubar.
                    td.Attributes.Add("onmouseover", "opensubmenu(event)");

                    td.Align = "center";
                    if (xnCategory.Attributes.Item(0).Value.ToString().ToLower() == "home")
                    {
                        td.Style.Add("padding-top", "8px");
                    }
                    else
                    {
                        td.Style.Add("padding-top", "6px");
                    }
                    td.VAlign = "top";
                    trParent.Cells.Add(td);
                    trParent = new HtmlTableRow();
                }

                // Every category is handed the same tbl. Each call renames it and appends one row
                // of that category's actions, so tbl collects all categories.
                ListWizardActions(xnCategory.SelectNodes("Action"), td.ID, ApplicationOwner, tbl);

                CatID = xnCategory.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + xnCategory.Attributes.Item(0).Value.ToString() + "|";
            }


            tbl.Height = "100%";
            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            // Leaving the table hides the list, and entering it sets keepShowingWizard so the
            // client script keeps the list open.
            tbl.Attributes.Add("onmouseout", "hideWizardList(\"" + div.ID + "\")");
            tbl.Attributes.Add("onmouseover", "keepShowingWizard = true;");
            // Exposes the list's div ID on wizardMenuTD for client script.
            wizardMenuTD.Attributes.Add("wizardDivID", div.ID);
            
            div.Controls.Add(tbl);
            // Adding tbl to div moves it out of the last submenu div that CreateDefaultActivity
            // put it in, because a control has only one parent.
            PageContent.Controls.Add(div);

		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "ListCategories", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}

    /// <summary>
    /// Works like ListActions, with three differences: it uses the small wizard icon, centres the
    /// icon vertically, and appends its single submenu row to the table passed in instead of
    /// creating one. Repeated calls therefore keep adding rows to the same table.
    /// </summary>
    private void ListWizardActions(XmlNodeList ActionList, string CategoryName, bool ApplicationOwner, HtmlTable mnutbl)
    {
        try
        {
            HtmlGenericControl extendDiv = new HtmlGenericControl();
            HtmlTableRow actionRow = new HtmlTableRow();
            HtmlTableCell actionRowCell = new HtmlTableCell();
            HtmlTableRow actionItemRow = new HtmlTableRow();
            HtmlTable nsttbl = new HtmlTable();
            HtmlImage imgActionIcon = new HtmlImage();
            HtmlTable innerTbl = new HtmlTable();

            innerTbl.CellPadding = 2;
            innerTbl.CellSpacing = 0;
            innerTbl.Width = "100%";

            HtmlTable nsttbl2 = new HtmlTable();
            HtmlTableRow nsttr2 = new HtmlTableRow();
            HtmlTableCell nsttd2 = new HtmlTableCell();

            string CatID = "0";
            string AppID = "";

            CategoryName = CategoryName.Replace(" ", "~");

            // Runs for every category, so the shared table's final ID comes from the last category
            // processed.
            mnutbl.ID = CategoryName + separatorValue.ToString() + "tbl";
            innerTbl.ID = CategoryName + separatorValue.ToString() + "innerTbl";

            // Each call creates a new hidden submenu div in PageContent and moves the shared table
            // into it.
            CreateDefaultActivity(CategoryName, mnutbl);

            foreach (XmlNode actionItem in ActionList)
            {
                AppID = actionItem.Attributes.GetNamedItem("name").Value.ToString();

                if (AppID != "XXX")
                {
                    // As in ListActions, CatID keeps the previous action's value, or "0", when an
                    // action has fewer than five attributes.
                    if (actionItem.Attributes.Count >= 5)//older apps have no id
                    {
                        if (actionItem.Attributes.GetNamedItem("id").Value != null)
                        {
                            CatID = actionItem.Attributes.GetNamedItem("id").Value.ToString();
                        }
                    }

                    actionItemRow = new HtmlTableRow();
                    actionRowCell = new HtmlTableCell();
                    actionRow = new HtmlTableRow();
                    nsttbl = new HtmlTable();

                    //create the default icon
                    imgActionIcon = new HtmlImage();
                    imgActionIcon.Src = "../Images/K2Small.gif";
                    imgActionIcon.Style.Add("cursor", "hand");
                    imgActionIcon.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";
                    actionRowCell.Controls.Add(imgActionIcon);
                    actionRowCell.Width = "22";
                    actionRowCell.Align = "left";
                    actionRowCell.VAlign = "middle";
                    actionRowCell.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";
                    actionItemRow.Cells.Add(actionRowCell);

                    actionRowCell = new HtmlTableCell();
                    actionRowCell.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";


                    nsttbl2 = new HtmlTable();
                    nsttr2 = new HtmlTableRow();
                    nsttd2 = new HtmlTableCell();

                    nsttbl2.CellPadding = 1;
                    nsttbl2.CellSpacing = 0;
                    nsttbl2.Width = "100%";
                    nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
                    nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
                    nsttbl2.Attributes.Add("class", "normalmenu");

                    nsttd2.InnerText = AppID;
                    nsttd2.Width = "200px";
                    nsttd2.Attributes.Add("class", "smllabelbold");
                    nsttd2.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";

                    nsttr2.Cells.Add(nsttd2);
                    nsttbl2.Rows.Add(nsttr2);

                    nsttd2 = new HtmlTableCell();
                    nsttr2 = new HtmlTableRow();
                    nsttd2.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem";
                    if (actionItem.Attributes.GetNamedItem("desc").Value.ToString().Length > 0)
                    {
                        nsttd2.InnerText = actionItem.Attributes.GetNamedItem("desc").Value.ToString();
                    }
                    nsttd2.Width = "200px";
                    nsttd2.Attributes.Add("class", "smllabel");
                    nsttr2.Cells.Add(nsttd2);
                    nsttbl2.Rows.Add(nsttr2);

                    actionRowCell.Controls.Add(nsttbl2);
                    actionItemRow.Cells.Add(actionRowCell);
                    nsttbl.Rows.Add(actionItemRow);


                    HtmlInputHidden url = new HtmlInputHidden();
                    System.Xml.XmlNode xWorkSpaceURLNode = actionItem.Attributes.GetNamedItem("url");

                    // Same home test as ListActions. The category must contain the separator.
                    if (CategoryName.Substring(CategoryName.LastIndexOf(separatorValue)).ToUpper() == separatorValue.ToString() + "HOME")
                    {
                        url.ID = CategoryName + separatorValue.ToString() + "ActtblURL";
                    }
                    else
                    {
                        url.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem" + separatorValue.ToString() + "ActtblURL";
                    }
                    string usurl = "../PageDesigner/PageDesigner.aspx?PageID=";

                    if (null != xWorkSpaceURLNode && xWorkSpaceURLNode.Value.Length > 0)
                    {
                        usurl = xWorkSpaceURLNode.Value.ToString();

                        if (actionItem.Attributes.GetNamedItem("UseWrapper") != null)
                        {
                            if (actionItem.Attributes.GetNamedItem("UseWrapper").Value.ToString().ToLower() == "1")
                            {
                                usurl = SourceCode.Security.Web.RedirectWrapper.FormatRedirectUrl(xWorkSpaceURLNode.Value.ToString());
                            }
                        }
                    }
                    else
                    {
                        if (actionItem.Attributes.GetNamedItem("pageid") != null) // Old way of finding the page id
                        {
                            usurl += actionItem.Attributes.GetNamedItem("pageid").Value;
                        }
                    }

                    // UrlPathEncode escapes the path portion before the URL is stored for client
                    // script.
                    url.Value = Server.UrlPathEncode(usurl);
                    actionRowCell.Controls.Add(url);

                    nsttbl.Rows.Add(actionItemRow);

                    nsttbl.ID = CategoryName + separatorValue.ToString() + CatID + separatorValue.ToString() + AppID + separatorValue.ToString() + "ActItem" + separatorValue.ToString() + "Acttbl";
                    //attach a client side script to open the page
                    if (ThemeRender.Length == 0)
                    {
                        nsttbl.Attributes.Add("onclick", "openPage(event)");
                    }
                    nsttbl.CellPadding = 0;
                    nsttbl.CellSpacing = 0;

                    actionRowCell = new HtmlTableCell();
                    actionRowCell.ColSpan = 2;
                    actionRowCell.Controls.Add(nsttbl);
                    actionRow.Cells.Add(actionRowCell);

                    innerTbl.Rows.Add(actionRow);
                }
            }
            if (innerTbl.Rows.Count > 0)
            {
                if (innerTbl.Rows.Count > 7)
                {
                    extendDiv.Style.Add("height", "185px");
                }
                extendDiv.Style.Add("overflow", "auto");

            }
            extendDiv.Style.Add("width", "100%");
            extendDiv.Controls.Add(innerTbl);

            actionRow = new HtmlTableRow();
            actionRowCell = new HtmlTableCell();
            actionRowCell.Attributes.Add("class", "context_menu_second");
            actionRowCell.Style.Add("cursor", "hand");
            actionRowCell.Controls.Add(extendDiv);
            actionRowCell.Style.Add("width", "200px");
            actionRowCell.ColSpan = 2;
            actionRow.Cells.Add(actionRowCell);

            // The home category's row of actions is added but hidden.
            if (CategoryName.Substring(CategoryName.LastIndexOf(separatorValue)).ToUpper() == separatorValue + "HOME")
            {
                actionRow.Style.Add("display", "none");
            }

            mnutbl.Attributes.Add("class", "context_menu_main");
            mnutbl.CellPadding = 0;
            mnutbl.CellSpacing = 2;
            // Each call adds one row to the shared table, so N categories give N rows.
            mnutbl.Rows.Add(actionRow);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "ListActions", ex.Message, Logging.LogType.Error);
            throw ex;
        }
    }
	
	/// <summary>
	/// Appends a full-width footer row spanning two columns to a menu table. The row holds a
	/// bottom-left image, a stretching middle cell that repeats a background image across 100% of
	/// the width, and a bottom-right image.
	/// </summary>
	private void CreateBottomRow(HtmlTable mnutbl)
	{
		try
		{
			HtmlTable bottomTR = new HtmlTable();
			bottomTR.CellSpacing = 0;
			bottomTR.CellPadding = 0;
			bottomTR.Width = "100%";

			HtmlTableRow tr = new HtmlTableRow();
			HtmlTableCell td = new HtmlTableCell();
			HtmlImage img = new HtmlImage();
			img.Src = "../images/blue_page_bot_left.gif";
			td.Controls.Add(img);
			tr.Cells.Add(td);

			td = new HtmlTableCell();
			// The middle cell takes the leftover width and tiles its background image.
			td.Style.Add("background", "url(../Images/blue_page_bot_rpt.gif) repeat");
			td.Width = "100%";

			tr.Cells.Add(td);

			td = new HtmlTableCell();
			img = new HtmlImage();
			img.Src = "../images/blue_page_bot_rgt.gif";
			td.Controls.Add(img);
			tr.Cells.Add(td);
			bottomTR.Rows.Add(tr);

			HtmlTableRow bottomRow = new HtmlTableRow();
			HtmlTableCell bottomCell = new HtmlTableCell();
			bottomCell.Controls.Add(bottomTR);
			// Spans both columns of the menu table.
			bottomCell.ColSpan = 2;
			bottomRow.Cells.Add(bottomCell);
			mnutbl.Rows.Add(bottomRow);
		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "CreateBottomRow", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}

	/// <summary>
	/// Wraps a menu table in a hidden div with class submnu and ID "&lt;category&gt;☺SubMenu" and
	/// adds it to PageContent. It also resets the table's padding and spacing to 0, which callers
	/// may change afterwards. An empty CategoryName gives the ID "☺SubMenu".
	/// </summary>
	private void CreateDefaultActivity(string CategoryName, HtmlTable mnutbl)
	{
		try
		{
			HtmlGenericControl div = new HtmlGenericControl();
			HtmlTableRow tr = new HtmlTableRow();
			HtmlTableCell dtd = new HtmlTableCell();
			HtmlTableRow dtr = new HtmlTableRow();
			HtmlTable dnsttbl = new HtmlTable();
			HtmlImage dimgActionIcon = new HtmlImage();

			div.TagName = "Div";
			// Repeats the space-to-'~' replacement so the div ID matches the IDs that callers
			// built.
			CategoryName = CategoryName.Replace(" ", "~");
            div.ID = CategoryName + separatorValue.ToString() + "SubMenu";
			div.Style.Add("display", "none");
			// Callers that set CellSpacing after this call override these values.
			mnutbl.CellPadding = 0;
			mnutbl.CellSpacing = 0;

			div.Attributes.Add("class","submnu");
			div.Controls.Add(mnutbl);
			// Every submenu div lands in PageContent in the order the menus are built.
			PageContent.Controls.Add(div);

		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "CreateDefaultActivity", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}

    /// <summary>
    /// Reads the user's preferences and writes them onto PageContent as attributes for client
    /// script. Missing or "null" values fall back to fixed defaults. Action and category
    /// preferences are resolved through ApplicationFramework into a URL and a name. The modeTypes
    /// preference also sets the design-mode label.
    /// </summary>
    private void GetUserPref()
    {
        try
        {
			XmlDocument UserPref = new XmlDocument();
            Generic GenericFunction = new Generic();
			// GetUserPreference supplies the whole preference document; the new XmlDocument
			// created above is replaced.
			UserPref = GenericFunction.GetUserPreference();

            ApplicationFramework appFrame = new ApplicationFramework();

            XmlNodeList UserPreferenceList;
            // Takes the first UserPreference element at any depth. Its children are the individual
            // preferences.
            XmlNode UserPreferenceNode = UserPref.SelectSingleNode("//UserPreference");

            if (null != UserPreferenceNode)
            {
                if (UserPreferenceNode.HasChildNodes == true)
                {
                    UserPreferenceList = UserPreferenceNode.ChildNodes;
                    foreach (XmlNode userPrefItem in UserPreferenceList)
                    {
                        // Each child must have a name attribute, or the indexer returns null and
                        // the access throws, which is logged and rethrown. Names match
                        // case-sensitively.
                        switch (userPrefItem.Attributes["name"].Value)
                        {
                            case "defaultApp":
                                // A missing value attribute and the literal text "null", in any
                                // case, are treated alike.
                                if (userPrefItem.Attributes["value"] != null && userPrefItem.Attributes["value"].Value.ToLower() != "null")
                                {
                                    PageContent.Attributes.Add("defaultApp", userPrefItem.Attributes["value"].Value);
                                }
                                else
                                {
                                    PageContent.Attributes.Add("defaultApp", "00000000-0000-0000-0000-000000000000");
                                }
                                break;
                            case "defaultCategory":
                                if (userPrefItem.Attributes["value"] != null && userPrefItem.Attributes["value"].Value.ToLower() != "null")
                                {
                                    PageContent.Attributes.Add("defaultCategory", userPrefItem.Attributes["value"].Value);
                                    // The category's display name is fetched by id so the client
                                    // does not need a second lookup.
                                    PageContent.Attributes.Add("defaultCategoryName", appFrame.CategorySelectByID(userPrefItem.Attributes["value"].Value));
                                }
                                else
                                {
                                    PageContent.Attributes.Add("defaultCategory", "00000000-0000-0000-0000-000000000000");
                                    PageContent.Attributes.Add("defaultCategoryName", "");
                                }
                                break;
                            case "defaultAction":
                                if (userPrefItem.Attributes["value"] != null && userPrefItem.Attributes["value"].Value.ToLower() != "null")
                                {
                                    PageContent.Attributes.Add("defaultAction", userPrefItem.Attributes["value"].Value);
                                    // The action's URL is resolved by id and exposed next to the
                                    // id.
                                    PageContent.Attributes.Add("defaultActionURL", appFrame.ActionSelectByID(userPrefItem.Attributes["value"].Value));

                                    appActionDirect = userPrefItem.Attributes["value"].Value;
                                }
                                else
                                {
                                    PageContent.Attributes.Add("defaultAction", "00000000-0000-0000-0000-000000000000");
                                    PageContent.Attributes.Add("defaultActionURL", "");

                                    appActionDirect = "00000000-0000-0000-0000-000000000000";
                                }
                                break;
                            case "modeTypes":
                                if (userPrefItem.Attributes["value"] != null && userPrefItem.Attributes["value"].Value.ToLower() != "null")
                                {
                                    PageContent.Attributes.Add("modeTypes", userPrefItem.Attributes["value"].Value);
                                    // Only "designmode", matched case-insensitively, shows the
                                    // label. Any other stored mode clears it.
                                    if (userPrefItem.Attributes["value"].Value.ToLower() == "designmode")
                                    {
                                        // Uses the DesignModeText entry of the Navigation
                                        // resources. A missing entry makes ToString throw.
                                        DesignMode.InnerText = this.GetGlobalResourceObject("Navigation", "DesignModeText").ToString().ToUpper();
                                    }
                                    else
                                    {
                                        DesignMode.InnerText = "";
                                    }
                                }
                                else
                                {
                                    // Without a stored mode the page is marked runMode.
                                    PageContent.Attributes.Add("modeTypes", "runMode");
                                    DesignMode.InnerText = "";
                                }
                                break;
                            // Preferences with other names are ignored.
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // An empty UserPreference element gets the same defaults as a missing one,
                    // plus an empty design-mode label.
                    PageContent.Attributes.Add("defaultApp", "00000000-0000-0000-0000-000000000000");
                    PageContent.Attributes.Add("defaultAction", "00000000-0000-0000-0000-000000000000");
                    appActionDirect = "00000000-0000-0000-0000-000000000000";
                    PageContent.Attributes.Add("modeTypes", "runMode");
                    DesignMode.InnerText = "";
                }
            }
            else
            {
                // No UserPreference element at all: default app, action and mode are written.
                PageContent.Attributes.Add("defaultApp", "00000000-0000-0000-0000-000000000000");
                PageContent.Attributes.Add("defaultAction", "00000000-0000-0000-0000-000000000000");
                appActionDirect = "00000000-0000-0000-0000-000000000000";
                PageContent.Attributes.Add("modeTypes", "runMode");
            }
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "GetUserPref", ex.Message, Logging.LogType.Error);
            throw ex;
        }
    }
    #region Setup Menu
    /// <summary>
	/// The Setup menu is the menu that opens when pressing the
	/// down arrow to the right of the last Category.
	/// This menu holds wizards from the Administration app, which are
	/// 1) Category Wizard, and 2) App Wizard
	/// </summary>
	/// <param name="CategoryName"></param>
	private void AddSetupMenu(string CategoryName, bool ApplicationOwner)
	{		
		// ListCategories calls this with the setup cell's ID, "CatSetup☺SMID", and only when
		// ApplicationOwner is true. The resulting submenu div is "CatSetup☺SMID☺SubMenu".
		try
		{	
			HtmlTable mnutbl = new HtmlTable();
			mnutbl.CellPadding = 0;
			mnutbl.CellSpacing = 0;
			HtmlGenericControl extendDiv = new HtmlGenericControl();
            HtmlTableRow actionRow = new HtmlTableRow();
            HtmlTableCell actionRowCell = new HtmlTableCell();
			HtmlTableRow actionItemRow = new HtmlTableRow();
			HtmlTable nsttbl = new HtmlTable();
			HtmlImage imgActionIcon = new HtmlImage();
			HtmlTable innerTbl = new HtmlTable();

            innerTbl.CellPadding = 2;
            innerTbl.CellSpacing = 0;
            innerTbl.Width = "100%";

			HtmlTable nsttbl2 = new HtmlTable();
			HtmlTableRow nsttr2 = new HtmlTableRow();
			HtmlTableCell nsttd2 = new HtmlTableCell();

			CategoryName = CategoryName.Replace(" ", "~");

            // Submenu and inner table IDs follow the same "☺tbl" and "☺innerTbl" pattern as the
            // category submenus, so the same client code can open them.
            mnutbl.ID = CategoryName + separatorValue.ToString() + "tbl";
            innerTbl.ID = CategoryName + separatorValue.ToString() + "innerTbl";
		
			// Places the table in a hidden submenu div before its rows are filled.
			CreateDefaultActivity(CategoryName, mnutbl);
				
				//------------------
				//ADD CATEGORY LINK
				//------------------
						
				actionItemRow = new HtmlTableRow();
				actionRowCell = new HtmlTableCell();
				actionRow = new HtmlTableRow();
				nsttbl = new HtmlTable();

				//create the default icon
				imgActionIcon = new HtmlImage();
				imgActionIcon.Src = "../Images/categorie_add.gif";
				imgActionIcon.Style.Add("cursor", "hand");
				// The icon, both cells and the text cell all share the ID "<setup id>☺AddItem".
				imgActionIcon.ID = CategoryName + separatorValue.ToString() + "AddItem";
				actionRowCell.Controls.Add(imgActionIcon);
				actionRowCell.Width = "22";
				actionRowCell.Align = "left";
				actionRowCell.VAlign = "top";
				actionRowCell.ID = CategoryName + separatorValue.ToString() + "AddItem";
				actionItemRow.Cells.Add(actionRowCell);

				actionRowCell = new HtmlTableCell();
				actionRowCell.ID = CategoryName + separatorValue.ToString() + "AddItem";
				
				nsttbl2 = new HtmlTable();
				nsttr2 = new HtmlTableRow();
				nsttd2 = new HtmlTableCell();

				nsttbl2.CellPadding = 1;
				nsttbl2.CellSpacing = 0;
				nsttbl2.Width = "100%";
				nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
				nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
				nsttbl2.Attributes.Add("class","normalmenu");

				// Text comes from the CategoryAdd entry of the ApplicationAdmin resources. A
				// missing entry makes ToString throw.
				nsttd2.InnerText = this.GetGlobalResourceObject("ApplicationAdmin","CategoryAdd").ToString();
                nsttd2.Width = "200px";
				nsttd2.Attributes.Add("class","smllabelbold");
				nsttd2.ID = CategoryName + separatorValue.ToString() + "AddItem";
				
				nsttr2.Cells.Add(nsttd2);
				nsttbl2.Rows.Add(nsttr2);

				actionRowCell.Controls.Add(nsttbl2);
				actionItemRow.Cells.Add(actionRowCell);
				nsttbl.Rows.Add(actionItemRow);

				nsttbl.Rows.Add(actionItemRow);
				
				// Clicking anywhere in this table opens the category wizard in add mode.
				nsttbl.ID = CategoryName + separatorValue.ToString() + "AddItem" + separatorValue.ToString() + "Acttbl";
				//attach a client side script to open the page
				nsttbl.Attributes.Add("onclick", "showCategoryWizard('add');");
				
				nsttbl.CellPadding = 0;
				nsttbl.CellSpacing = 0;

				actionRowCell = new HtmlTableCell();
				actionRowCell.ColSpan = 2;
				actionRowCell.Controls.Add(nsttbl);
				actionRow.Cells.Add(actionRowCell);

				innerTbl.Rows.Add(actionRow);
				//-----------------
				//END ADD CATEGORY
				//-----------------				
				
				
				if(ApplicationOwner)
				{	//--------------------
					//Edit APPLICATION
					//--------------------
					actionItemRow = new HtmlTableRow();
					// This second entry appears for owners. Since the only caller already requires
					// ownership, both entries are always present when this menu exists.
					actionRowCell = new HtmlTableCell();
					actionRow = new HtmlTableRow();
					nsttbl = new HtmlTable();

					//create the default icon
					imgActionIcon = new HtmlImage();
					imgActionIcon.Src = "../Images/edit_application.gif";
					imgActionIcon.Style.Add("cursor", "hand");
					imgActionIcon.ID = CategoryName + separatorValue.ToString() + "AddItem";
					actionRowCell.Controls.Add(imgActionIcon);
					actionRowCell.Width = "22";
					actionRowCell.Align = "left";
					actionRowCell.VAlign = "top";
					actionRowCell.ID = CategoryName + separatorValue.ToString() + "AddItem";
					actionItemRow.Cells.Add(actionRowCell);

					actionRowCell = new HtmlTableCell();
					actionRowCell.ID = CategoryName + separatorValue.ToString() + "AddItem";
				
					nsttbl2 = new HtmlTable();
					nsttr2 = new HtmlTableRow();
					nsttd2 = new HtmlTableCell();

					nsttbl2.CellPadding = 1;
					nsttbl2.CellSpacing = 0;
					nsttbl2.Width = "100%";
					nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
					nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
					nsttbl2.Attributes.Add("class","normalmenu");

					// Text comes from the ApplicationConfigure resource entry.
					nsttd2.InnerText = this.GetGlobalResourceObject("ApplicationAdmin","ApplicationConfigure").ToString();
                    nsttd2.Width = "200px";
					nsttd2.Attributes.Add("class","smllabelbold");
					nsttd2.ID = CategoryName + separatorValue.ToString() + "AddItem";
				
					nsttr2.Cells.Add(nsttd2);
					nsttbl2.Rows.Add(nsttr2);

					actionRowCell.Controls.Add(nsttbl2);
					actionItemRow.Cells.Add(actionRowCell);
					nsttbl.Rows.Add(actionItemRow);

					HtmlInputHidden url = new HtmlInputHidden();
					// The hidden input ID follows the "☺ActtblURL" pattern of the action entries
					// and carries the application wizard page's relative URL.
					url.ID = CategoryName + separatorValue.ToString() + "AddItem" + separatorValue.ToString() + "ActtblURL";
					string usurl = "../Administration/ApplicationWizard.aspx";
					url.Value = Server.UrlPathEncode(usurl);

					actionRowCell.Controls.Add(url);

					nsttbl.Rows.Add(actionItemRow);

					// Both setup entries get the same table ID, "<setup id>☺AddItem☺Acttbl".
					// configureApplication receives the click event.
					nsttbl.ID = CategoryName + separatorValue.ToString() + "AddItem" + separatorValue.ToString() + "Acttbl";
					//attach a client side script to open the page
					nsttbl.Attributes.Add("onclick", "configureApplication(event)");
					nsttbl.CellPadding = 0;
					nsttbl.CellSpacing = 0;

					actionRowCell = new HtmlTableCell();
					actionRowCell.ColSpan = 2;
					actionRowCell.Controls.Add(nsttbl);
					actionRow.Cells.Add(actionRowCell);

					innerTbl.Rows.Add(actionRow);
					//--------------------
					//EDIT APPLICATION
					//--------------------
				}	
			
			// Non-standard scrollbar colour properties; browsers that do not support them ignore
			// them.
			extendDiv.Style.Add("scrollbar-base-color", "#dee5ed");
			extendDiv.Style.Add("scrollbar-arrow-color", "#768753");
			extendDiv.Style.Add("scrollbar-DarkShadow-Color","#cdd6e4");
			extendDiv.Style.Add("scrollbar-Track-Color","#f3f6f9");
			extendDiv.Style.Add("width", "100%");
			extendDiv.Controls.Add(innerTbl);

			actionRow = new HtmlTableRow();
			actionRowCell = new HtmlTableCell();
			actionRowCell.Style.Add("cursor", "hand");
			actionRowCell.Controls.Add(extendDiv);
			// Same 200px body width as the category submenus.
			actionRowCell.Style.Add("width", "200px");
			actionRowCell.ColSpan = 2;
			actionRowCell.Attributes.Add("class","context_menu_second");

			mnutbl.Attributes.Add("class","context_menu_main");
			mnutbl.CellPadding = 0;
			mnutbl.CellSpacing = 2;
			actionRow.Cells.Add(actionRowCell);
			// The menu ends with one row whose cell holds the scrolling div of entries.
			mnutbl.Rows.Add(actionRow);
		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "AddSetupMenu", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}
    #endregion
    #region Context Menu
    /// <summary>
	/// The Context menu follows the mouse position.
	/// This context menu holds the actions: add action, edit category, remove category
	/// </summary>
	private void AddContextMenu()
    {		
		// Builds the category context menu once per page: add action, edit category and remove
		// category. Each entry is an icon and a localized label that calls a client function on
		// click. The table is finally placed in menuAdmin and closes itself through closeMenuAdmin
		// when the pointer leaves.
		try
		{
			HtmlTable mnutbl = new HtmlTable();
			mnutbl.CellPadding = 0;
			mnutbl.CellSpacing = 0;
			HtmlGenericControl extendDiv = new HtmlGenericControl();
			HtmlTableRow actionRow = new HtmlTableRow();
			HtmlTableCell actionRowCell = new HtmlTableCell();
			HtmlTableRow actionItemRow = new HtmlTableRow();
			HtmlTable nsttbl = new HtmlTable();
			HtmlImage imgActionIcon = new HtmlImage();
			HtmlTable innerTbl = new HtmlTable();

			innerTbl.CellPadding = 2;
			innerTbl.CellSpacing = 0;
			innerTbl.Width="100%";

			HtmlTable nsttbl2 = new HtmlTable();
			HtmlTableRow nsttr2 = new HtmlTableRow();
			HtmlTableCell nsttd2 = new HtmlTableCell();
				
			// Passing an empty name gives the wrapper div the ID "☺SubMenu". The table leaves that
			// div when it is added to menuAdmin at the end.
			CreateDefaultActivity("", mnutbl);
				
				//------------------
				//ADD ACTION LINK
				//------------------
						
				actionItemRow = new HtmlTableRow();
				actionRowCell = new HtmlTableCell();
				actionRow = new HtmlTableRow();
				nsttbl = new HtmlTable();

				//create the default icon
				imgActionIcon = new HtmlImage();
				// The three entries differ only in icon, resource text and onclick call; each is
				// built as icon cell plus label table plus clickable wrapper table.
				imgActionIcon.Src = "../Images/action_add.gif";
				imgActionIcon.Style.Add("cursor", "hand");
				actionRowCell.Controls.Add(imgActionIcon);
				actionRowCell.Width = "22";
				actionRowCell.Align = "left"; // Text-Align
				actionRowCell.VAlign = "top";
				actionItemRow.Cells.Add(actionRowCell);

				actionRowCell = new HtmlTableCell();
				// Only the label cell of the add-action entry gets an ID, "☺AddItem".
				actionRowCell.ID = separatorValue.ToString() + "AddItem";
				
				nsttbl2 = new HtmlTable();
				nsttr2 = new HtmlTableRow();
				nsttd2 = new HtmlTableCell();

				nsttbl2.CellPadding = 1;
				nsttbl2.CellSpacing = 0;
                nsttbl2.Width = "100%";
				nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
				nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
				nsttbl2.Attributes.Add("class","normalmenu");

				// Label from the ActionAdd resource entry.
				nsttd2.InnerText = this.GetGlobalResourceObject("ApplicationAdmin","ActionAdd").ToString();
				nsttd2.Width = "200px";
				nsttd2.Attributes.Add("class","smllabelbold");
				nsttr2.Cells.Add(nsttd2);
				nsttbl2.Rows.Add(nsttr2);
				nsttbl2.Rows.Add(nsttr2);
				
				actionRowCell.Controls.Add(nsttbl2);
				actionItemRow.Cells.Add(actionRowCell);
				nsttbl.Rows.Add(actionItemRow);

				nsttbl.Rows.Add(actionItemRow);
				
				//attach a client side script to open the page
				nsttbl.Attributes.Add("onclick", "showActionWizard();");
				
				// The wrapper table's onclick, showActionWizard() with no argument, is what the
				// entry does.
				nsttbl.CellPadding = 0;
				nsttbl.CellSpacing = 0;

				actionRowCell = new HtmlTableCell();
				actionRowCell.ColSpan = 2;
				actionRowCell.Controls.Add(nsttbl);
				actionRow.Cells.Add(actionRowCell);
				innerTbl.Rows.Add(actionRow);

				//-----------------
				//END ADD ACTION
				//-----------------
				
				//-----------------
				//EDIT CATEGORY
				//-----------------
						
				actionItemRow = new HtmlTableRow();
				actionRowCell = new HtmlTableCell();
				actionRow = new HtmlTableRow();
				nsttbl = new HtmlTable();

				//create the default icon
				imgActionIcon = new HtmlImage();
				// The edit-category entry opens the category wizard in edit mode.
				imgActionIcon.Src = "../images/categorie_edit.gif";
				imgActionIcon.Style.Add("cursor", "hand");
				actionRowCell.Controls.Add(imgActionIcon);
				actionRowCell.Width = "22";
				actionRowCell.Align = "left";
				actionRowCell.VAlign = "top";
				actionItemRow.Cells.Add(actionRowCell);

				actionRowCell = new HtmlTableCell();
				
				nsttbl2 = new HtmlTable();
				nsttr2 = new HtmlTableRow();
				nsttd2 = new HtmlTableCell();

				nsttbl2.CellPadding = 1;
				nsttbl2.CellSpacing = 0;
                nsttbl2.Width="100%";
				nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
				nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
				nsttbl2.Attributes.Add("class","normalmenu");

				// Label from the CategoryEdit resource entry.
				nsttd2.InnerText = this.GetGlobalResourceObject("ApplicationAdmin","CategoryEdit").ToString();
				nsttd2.Width = "200px";
				nsttd2.Attributes.Add("class","smllabelbold");
				
				nsttr2.Cells.Add(nsttd2);
				nsttbl2.Rows.Add(nsttr2);
				nsttbl2.Rows.Add(nsttr2);
				
				actionRowCell.Controls.Add(nsttbl2);
				actionItemRow.Cells.Add(actionRowCell);
				nsttbl.Rows.Add(actionItemRow);

				nsttbl.Rows.Add(actionItemRow);
				
				//attach a client side script to open the page
				nsttbl.Attributes.Add("onclick", "showCategoryWizard('edit');");
				
				nsttbl.CellPadding = 0;
				nsttbl.CellSpacing = 0;

				actionRowCell = new HtmlTableCell();
				actionRowCell.ColSpan = 2;
				actionRowCell.Controls.Add(nsttbl);
				actionRow.Cells.Add(actionRowCell);
				innerTbl.Rows.Add(actionRow);

				//-----------------
				//END EDIT CATEGORY
				//-----------------
				
				//-----------------
				//REMOVE CATEGORY
				//-----------------
						
				actionItemRow = new HtmlTableRow();
				actionRowCell = new HtmlTableCell();
				actionRow = new HtmlTableRow();
				nsttbl = new HtmlTable();

				//create the default icon
				imgActionIcon = new HtmlImage();
				// The remove-category entry calls deleteCategory_Confirm on click.
				imgActionIcon.Src = "../images/categorie_remove.gif";
				imgActionIcon.Style.Add("cursor", "hand");
				actionRowCell.Controls.Add(imgActionIcon);
				actionRowCell.Width = "22";
				actionRowCell.Align = "left";
				actionRowCell.VAlign = "top";
				actionItemRow.Cells.Add(actionRowCell);

				actionRowCell = new HtmlTableCell();
				
				nsttbl2 = new HtmlTable();
				nsttr2 = new HtmlTableRow();
				nsttd2 = new HtmlTableCell();

				nsttbl2.CellPadding = 1;
				nsttbl2.CellSpacing = 0;
				nsttbl2.Width = "100%";
				nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
				nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
				nsttbl2.Attributes.Add("class","normalmenu");

				// Label from the CategoryRemove resource entry.
				nsttd2.InnerText = this.GetGlobalResourceObject("ApplicationAdmin","CategoryRemove").ToString();
				nsttd2.Width = "200px";
				nsttd2.Attributes.Add("class","smllabelbold");
                nsttd2.ID = separatorValue.ToString() + "AddItem";
				
				nsttr2.Cells.Add(nsttd2);
				nsttbl2.Rows.Add(nsttr2);
				nsttbl2.Rows.Add(nsttr2);
				
				actionRowCell.Controls.Add(nsttbl2);
				actionItemRow.Cells.Add(actionRowCell);
				nsttbl.Rows.Add(actionItemRow);

				nsttbl.Rows.Add(actionItemRow);
				
				//attach a client side script to open the page
				nsttbl.Attributes.Add("onclick", "deleteCategory_Confirm();");
				
				nsttbl.CellPadding = 0;
				nsttbl.CellSpacing = 0;

				actionRowCell = new HtmlTableCell();
				actionRowCell.ColSpan = 2;
				actionRowCell.Controls.Add(nsttbl);
				actionRow.Cells.Add(actionRowCell);
				innerTbl.Rows.Add(actionRow);

				//-----------------
				//END REMOVE CATEGORY
				//-----------------
			
			extendDiv.Style.Add("scrollbar-base-color", "#dee5ed");
			extendDiv.Style.Add("scrollbar-arrow-color", "#768753");
			extendDiv.Style.Add("scrollbar-DarkShadow-Color","#cdd6e4");
			extendDiv.Style.Add("scrollbar-Track-Color","#f3f6f9");
			extendDiv.Style.Add("width", "100%");
			extendDiv.Controls.Add(innerTbl);

			actionRow = new HtmlTableRow();
			actionRowCell = new HtmlTableCell();
			actionRowCell.Style.Add("cursor", "hand");
			actionRowCell.Controls.Add(extendDiv);
			// The context menus are 150px wide, narrower than the 200px submenus.
			actionRowCell.Style.Add("width", "150px");
			actionRowCell.ColSpan = 2;
			actionRowCell.Attributes.Add("class","context_menu_second");

			mnutbl.Attributes.Add("class","context_menu_main");
			mnutbl.CellPadding = 0;
			mnutbl.CellSpacing = 2;

			actionRow.Cells.Add(actionRowCell);
			mnutbl.Rows.Add(actionRow);
			// onmouseleave fires once when the pointer leaves the whole table, not for each child
			// element.
			mnutbl.Attributes.Add("onmouseleave", "closeMenuAdmin()");

            // Moves the finished table into menuAdmin. Until this point CreateDefaultActivity's
            // hidden div held it.
            menuAdmin.Controls.Add(mnutbl);
		}
		catch(Exception ex)
		{
			Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "AddContextMenu", ex.Message, Logging.LogType.Error);
			throw ex;
		}
	}
	
	#endregion
    #region  Context Menu Item
    private void AddContextMenuItem()
    {
        try
        {
            // Builds the action context menu once per page: edit action and remove action, placed
            // in menuItemAdmin and closed by closeMenuItemAdmin when the pointer leaves.
            HtmlTable mnutbl = new HtmlTable();
            mnutbl.CellPadding = 0;
            mnutbl.CellSpacing = 0;
            HtmlGenericControl extendDiv = new HtmlGenericControl();
            HtmlTableRow actionRow = new HtmlTableRow();
            HtmlTableCell actionRowCell = new HtmlTableCell();
            HtmlTableRow actionItemRow = new HtmlTableRow();
            HtmlTable nsttbl = new HtmlTable();
            HtmlImage imgActionIcon = new HtmlImage();
            HtmlTable innerTbl = new HtmlTable();

            innerTbl.CellPadding = 2;
            innerTbl.CellSpacing = 0;
            innerTbl.Width = "100%";

            HtmlTable nsttbl2 = new HtmlTable();
            HtmlTableRow nsttr2 = new HtmlTableRow();
            HtmlTableCell nsttd2 = new HtmlTableCell();

            // As in AddContextMenu, the wrapper div gets the ID "☺SubMenu", and the table later
            // moves to menuItemAdmin.
            CreateDefaultActivity("", mnutbl);

            //-----------------
            //EDIT Action
            //-----------------
            actionRow = new HtmlTableRow();
            actionRowCell = new HtmlTableCell();
            actionItemRow = new HtmlTableRow();
            nsttbl = new HtmlTable();

            //create the default icon
            imgActionIcon = new HtmlImage();
            imgActionIcon.Src = "../images/categorie_edit.gif";
            imgActionIcon.Style.Add("cursor", "hand");
            actionRowCell.Controls.Add(imgActionIcon);
            // Icon cells here are 17px wide, centred and grey-backed, unlike the 22px left-aligned
            // icon cells of the other menus.
            actionRowCell.Width = "17";
            actionRowCell.Align = "center";
            actionRowCell.BgColor = "#E1E1E1";
            actionItemRow.Cells.Add(actionRowCell);

            actionRowCell = new HtmlTableCell();

            nsttbl2 = new HtmlTable();
            nsttr2 = new HtmlTableRow();
            nsttd2 = new HtmlTableCell();

            nsttbl2.CellPadding = 1;
            nsttbl2.CellSpacing = 0;
            nsttbl2.Width = "100%";
            nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
            nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
            nsttbl2.Attributes.Add("class", "normalmenu");

            // Label from the ActionEdit resource entry.
            nsttd2.InnerText = this.GetGlobalResourceObject("ApplicationAdmin", "ActionEdit").ToString();
            nsttd2.Width = "200px";
            nsttd2.Attributes.Add("class", "smllabelbold");

            nsttr2.Cells.Add(nsttd2);
            nsttbl2.Rows.Add(nsttr2);
            nsttbl2.Rows.Add(nsttr2);

            actionRowCell.Controls.Add(nsttbl2);
            actionItemRow.Cells.Add(actionRowCell);
            nsttbl.Rows.Add(actionItemRow);

            nsttbl.Rows.Add(actionItemRow);

            //attach a client side script to open the page
            nsttbl.Attributes.Add("onclick", "showActionWizard('edit');");

            nsttbl.CellPadding = 0;
            nsttbl.CellSpacing = 0;

            actionRowCell = new HtmlTableCell();
            actionRowCell.ColSpan = 2;
            actionRowCell.Controls.Add(nsttbl);
            actionRow.Cells.Add(actionRowCell);
            innerTbl.Rows.Add(actionRow);

            //-----------------
            //END EDIT Action
            //-----------------

            //-----------------
            //REMOVE Action
            //-----------------
            actionRow = new HtmlTableRow();
            actionRowCell = new HtmlTableCell();
            actionItemRow = new HtmlTableRow();
            nsttbl = new HtmlTable();

            //create the default icon
            imgActionIcon = new HtmlImage();
            // The remove-action entry reuses the category remove icon.
            imgActionIcon.Src = "../images/categorie_remove.gif";
            imgActionIcon.Style.Add("cursor", "hand");
            actionRowCell.Controls.Add(imgActionIcon);
            actionRowCell.Width = "17";
            actionRowCell.Align = "center";
            actionRowCell.BgColor = "#E1E1E1";
            actionItemRow.Cells.Add(actionRowCell);

            actionRowCell = new HtmlTableCell();

            nsttbl2 = new HtmlTable();
            nsttr2 = new HtmlTableRow();
            nsttd2 = new HtmlTableCell();

            nsttbl2.CellPadding = 1;
            nsttbl2.CellSpacing = 0;
            nsttbl2.Width = "100%";
            nsttbl2.Attributes.Add("onmouseover", "this.className = 'hovermenu';");
            nsttbl2.Attributes.Add("onmouseout", "this.className = 'normalmenu';");
            nsttbl2.Attributes.Add("class", "normalmenu");

            // Label from the ActionRemove resource entry.
            nsttd2.InnerText = this.GetGlobalResourceObject("ApplicationAdmin", "ActionRemove").ToString();
            nsttd2.Width = "200px";
            nsttd2.Attributes.Add("class", "smllabelbold");
            nsttd2.ID = separatorValue.ToString() + "AddItem";

            nsttr2.Cells.Add(nsttd2);
            nsttbl2.Rows.Add(nsttr2);
            nsttbl2.Rows.Add(nsttr2);

            actionRowCell.Controls.Add(nsttbl2);
            actionItemRow.Cells.Add(actionRowCell);
            nsttbl.Rows.Add(actionItemRow);

            nsttbl.Rows.Add(actionItemRow);

            // Clicking calls deleteAction_Confirm.
            nsttbl.Attributes.Add("onclick", "deleteAction_Confirm();");

            nsttbl.CellPadding = 0;
            nsttbl.CellSpacing = 0;

            actionRowCell = new HtmlTableCell();
            actionRowCell.ColSpan = 2;
            actionRowCell.Controls.Add(nsttbl);
            actionRow.Cells.Add(actionRowCell);
            innerTbl.Rows.Add(actionRow);

            //-----------------
            //END REMOVE Action
            //-----------------

            extendDiv.Style.Add("scrollbar-base-color", "#dee5ed");
            extendDiv.Style.Add("scrollbar-arrow-color", "#768753");
            extendDiv.Style.Add("scrollbar-DarkShadow-Color", "#cdd6e4");
            extendDiv.Style.Add("scrollbar-Track-Color", "#f3f6f9");
            extendDiv.Style.Add("width", "100%");
            extendDiv.Controls.Add(innerTbl);

            actionRow = new HtmlTableRow();
            actionRowCell = new HtmlTableCell();
            actionRowCell.Style.Add("cursor", "hand");
            actionRowCell.Controls.Add(extendDiv);
            actionRowCell.Style.Add("width", "150px");
            actionRowCell.ColSpan = 2;
            actionRow.Cells.Add(actionRowCell);
            mnutbl.Rows.Add(actionRow);
            // The class is set after the row is added, which still takes effect because the cell
            // is the same object in the tree.
            actionRowCell.Attributes.Add("class", "context_menu_second");

            mnutbl.Attributes.Add("class", "context_menu_main");
            mnutbl.CellPadding = 0;
            mnutbl.CellSpacing = 2;
            // Closes this menu when the pointer leaves the table.
            mnutbl.Attributes.Add("onmouseleave", "closeMenuItemAdmin()");

            // Moves the table out of its wrapper div into menuItemAdmin.
            menuItemAdmin.Controls.Add(mnutbl);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "AddContextMenuItem", ex.Message, Logging.LogType.Error);
            throw ex;
        }
    }
	#endregion
	#endregion
	#region Page Render

	/// <summary>
	/// Verify that the user is valid, get the list of applications
	/// for this user, get the list of categories for this application
	/// and get the list of actions for this category
	/// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
		// Any exception that escapes the steps below ends in the outer catch, which logs it and
		// writes an HTML error page.
		try
		{
			// Headers that stop browsers and proxies from caching the page, so every visit
			// rebuilds the menus from current data.
			Response.CacheControl = "no-cache";
			Response.AddHeader("Pragma", "no-cache");
			Response.Expires = -1;
			// Everything is built only on the first request. A postback recreates none of the
			// dynamic menus.
			if(!IsPostBack)
            {
				ApplicationFramework appFrame = new ApplicationFramework();
                PageFramework renderFrame = new PageFramework();
				
				// Steps that set ErrMsg before failing make the inner catch rethrow a new
				// exception with that text. Otherwise the inner catch only logs and the theme step
				// still runs.
				string ErrMsg = "";

				try
				{
                    //Verify the user permissions when not using forms authentication
                    if (ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
                    {
                        // The session user must be loaded first, because the verification call
                        // reads Session["_globalUser"] and ToString on a null entry would throw.
                        if (HttpContext.Current.Session["_globalUser"] == null)
                            SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
                        // Runs only when authenticationMode is not "Forms". It needs the
                        // DefaultSecurityLabel app setting, or ToString on null throws.
                        appFrame.ActionPermissionsUserVerification(Session["_globalUser"].ToString(), User.Identity.Name, ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString());
                    }

                    // Boolean.Parse accepts only "true" or "false" in any case, so another value
                    // or a missing setting throws here, before any menu is built.
                    showSystemApp = Boolean.Parse(ConfigurationManager.AppSettings["StandardEdition"].ToString());

                    // With showSystemApp on, the wizard menu cell and its image, the design-mode
                    // label, the user context image, the side cells and the advanced home icon are
                    // hidden.
                    if (showSystemApp == true)
                    {
                        tdWizardMenuLeft.Style.Add("display", "none");
                        imgWizardMenuLeft.Style.Add("display", "none");
                        wizardMenuTD.InnerHtml = "";
                        wizardMenuTD.Style.Add("display", "none");
                        wizardMenuTD.Style.Add("visibility", "hidden");

                        DesignMode.Style.Add("display", "none");
                        DesignMode.InnerHtml = "";
                        imgUserContextMenu.Style.Add("display", "none");

                        tdLeft.Style.Add("display", "none");
                        tdRight.Style.Add("display", "none");
                        homeIconAdvanced.Style.Add("display", "none");
                    }


                    // Called before any menus are built.
                    TransformResourceToJSVar("Generic");
                    //Check for theme render
                    if(Request.QueryString["ThemeRender"] != null)
                        ThemeRender = Request.QueryString["ThemeRender"].ToString();
                    
					if(!IsPostBack)
					{
						// Becomes true only after a non-anonymous user's name was bound without
						// error. Only then are the menus built.
						bool greenCheckLogon = false;

                        bool isAnonymous = false;

                        try
                        {
                            // A failure reading the profile sets an app-pool permission message,
                            // so the inner catch rethrows it and the outer page shows it.
                            isAnonymous = HttpContext.Current.Profile.IsAnonymous;
                        }
                        catch (Exception ex)
                        {
                            ErrMsg += "<b>Error:</b><br>Please verify permissions for the AppPool user: " + HttpUtility.HtmlEncode(ex.Message);
                            greenCheckLogon = false;
                            throw ex;
                        }
                    
                        // Anonymous users skip this block and reach the sign-out or configuration
                        // error branch below.
                        if (!isAnonymous)
						{
                            try
                            {
                                // The session user is needed by the site-map call further down.
                                if (HttpContext.Current.Session["_globalUser"] == null)
                                    SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();

								//Bind the current logged on user
								if (HttpContext.Current.Profile["CurrentUser"] != null && HttpContext.Current.Profile["CurrentUser"].ToString().Length > 0)
								{
									// Prefers the CurrentUser profile value when it is non-empty
									// and falls back to the identity name.
									loginNameLabel.InnerText = HttpContext.Current.Profile["CurrentUser"].ToString();
								}
								else
								{
									loginNameLabel.InnerText = User.Identity.Name;
								}
                            }
                            catch (Exception ex)
                            {
                                // This prefix is later matched by the outer catch to suggest
                                // app-pool and database causes.
                                ErrMsg = "Membership could not be verified: " + HttpUtility.HtmlEncode(ex.Message);
                                greenCheckLogon = false;
                                throw ex;
                            }
							greenCheckLogon = true;

							
							// Login and logout texts come from the Navigation resources; missing
							// entries make ToString throw.
							LoginStatus1.LoginText = this.GetGlobalResourceObject("Navigation","LoginText").ToString();
							LoginStatus1.LogoutText = this.GetGlobalResourceObject("Navigation","LogoutText").ToString();
						}
						//Only show Logout for forms authentication
                        if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
                        {
                            // Under any mode other than Forms the login status control is hidden.
                            LoginStatus1.Style.Add("display", "none");
                        }
                        // The separator is hidden in every case.
                        loginSeparator.Style.Add("display", "none");

                        if (greenCheckLogon)
                        {
                            //Get the User Preferences
                            GetUserPref();

                            XmlDocument CatItems = new XmlDocument();
                            try
                            {
                                // Loads the application site map for the session user and lists
                                // its Application elements at any depth.
                                CatItems.LoadXml(appFrame.GetApplicationSiteMap(Session["_globalUser"].ToString()));
                                ListApplications(CatItems.GetElementsByTagName("Application"));
                            }
                            catch (Exception ex)
                            {
                                // Any failure while listing applications becomes a message asking
                                // to check the install scripts and logs.
                                ErrMsg = "<b>Error:</b><br>Please verify that all necessary scripts were run and review the error logs";
                                throw ex;
                            }

                            ClientScriptManager cs = this.Page.ClientScript;
                            // Each include carries the file version value as a query string, so a
                            // new value makes browsers fetch the new script.
                            cs.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
                            cs.RegisterClientScriptInclude("Navigation", "../Script/Navigation.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
                            cs.RegisterClientScriptInclude("NavigationSetup", "../Script/NavigationSetup.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
                            cs.RegisterClientScriptInclude("NavigationScroll", "../Script/NavigationScroll.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);

                            if (ThemeRender.Length > 0)
                            {
                                // Expects three '|'-separated parts: app id, theme key and logo
                                // file name. For example "A1|Blue|logo.gif" gives themeApp "A1"
                                // and logo "../Images/Logos/A1/logo.gif".
                                string[] ThemeInfo = ThemeRender.Split('|');
                                if (ThemeInfo.Length > 0)
                                {
                                    PageContent.Attributes.Add("themeApp", ThemeInfo[0]);
                                    // Indexing the third part needs at least three parts; fewer
                                    // makes this throw.
                                    if (ThemeInfo[2].Length > 0)
                                    {
                                        imgLogo.Src = "../Images/Logos/" + ThemeInfo[0] + "/" + ThemeInfo[2];

                                    }
                                    // The dropdown is disabled while a theme is rendered, so the
                                    // application cannot change.
                                    SelectApp.Disabled = true;
                                }
                                //Theme Rendering load themerender page
                                ContentFrame.Attributes.Add("src", "../Administration/ThemeRender.aspx?forceReload=" + DateTime.Now.Ticks.ToString());
                            }
                            else
                            {
                                // Outside theme rendering the original query string is handed to
                                // client script.
                                BBQuerystring.Value = this.Page.ClientQueryString;
                            }
                        }
                        else
                        {
                            // Anonymous users under Forms are signed out and sent to the login
                            // page with bLogout=true added to its query string.
                            if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
                            {
                                //Log the user off
                                FormsAuthentication.SignOut();
                                FormsAuthentication.RedirectToLoginPage("bLogout=true");
                            }
                            else
                            {
                                // Under other modes anonymous access is refused. ErrMsg carries
                                // the text to the page, since the thrown exception has none.
                                ErrMsg = "Wrong workspace configuration: Can not use anonymous logon with Windows security configuration in Workspace";
                                throw new Exception();
                            }
                        }
					}
				}
				catch(Exception ex)
				{
				    // Logs the stack trace when there is one. Only a non-empty ErrMsg turns the
				    // failure into the outer error page.
				    if(ex.StackTrace != null)
					    Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "Page_Load", ex.Message + " " + ex.StackTrace, Logging.LogType.Error);
				    else
					    Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "Page_Load", ex.Message, Logging.LogType.Error);

                    if (ErrMsg.Length > 0)
                        throw new Exception(ErrMsg);
				}				
				// The theme step runs even when the block above only logged an error, and handles
				// its own failures.
				try
				{
                    try
                    {
						//Check for theme render
						if(Request.QueryString["ThemeRender"] != null)
							ThemeRender = Request.QueryString["ThemeRender"].ToString();

                        // tmpAppID, themeName and themeLogo decide which logo image is shown and
                        // which theme the page uses.
                        string tmpAppID = "", themeName = "", themeLogo = "";
                        if (ThemeRender.Length > 0)
                        {
							//from the url theme render querystring
							tmpAppID = ThemeRender.Split('|')[0];
							// A non-empty theme key is resolved through ThemeLinkSelect, and the
							// part before ':' is the theme name.
							if (ThemeRender.Split('|')[1].Length > 0)
							{
								themeName = appFrame.ThemeLinkSelect("", ThemeRender.Split('|')[1]).Split(':')[0];
							}
							else if (tmpAppID.Length > 0)
							{
								// Without a key, the application's current theme is used, again
								// taking the part before ':'.
								themeName = renderFrame.ThemeCurrent(tmpAppID).Split(':')[0];
							}
							
							// Page.Theme can only be assigned up to PreInit, which is why this
							// step lives in Page_PreInit and not in Page_Load.
							Theme = themeName;
							themeLogo = ThemeRender.Split('|')[2];
						}
						else
						{
							//get the theme from the apps list - based off drop down selection
                            string[] appList = SelectApp.Items[0].Value.Split(separatorValue);

                            //we now include the template id in the value, so we need to split the two values out and only pass the appid down
							tmpAppID = appList[0];

							
							// tmpAppID is the part of the first dropdown value before the
							// separator. The dropdown needs at least one item, or Items[0] throws
							// and the catch below writes the initialization error.
							if (tmpAppID.Length > 0)
							{
							
									// ThemeCurrent returns "name:logo". For example
									// "Blue:logo.gif" gives theme "Blue" and logo "logo.gif". A
									// result with no ':' makes the [1] index throw.
									themeName = renderFrame.ThemeCurrent(tmpAppID);
									if (themeName.Length > 0)
									{
										themeLogo = themeName.Split(':')[1];
										themeName = themeName.Split(':')[0];
										Theme = themeName;
									}
									
								
							}
						}
						// A logo file wins and is looked up under the application's logo folder;
						// otherwise the theme's own logo.gif is used. With neither, the markup's
						// logo stays.
						if(themeLogo.Length > 0)
						{
							imgLogo.Src = "..\\Images\\Logos\\" + tmpAppID + "\\" + themeLogo;
						}
						else if(themeName.Length > 0)
						{
							imgLogo.Src = "..\\App_Themes\\" + themeName + "\\Images\\logo.gif";
						}

                        //store the currently used theme
                        renderFrame.UserPreferenceUpdateSpecific("currentTheme", themeName);

                    }
                    catch (Exception except)
                    {
                        // Logs the inner exception's message when there is one, otherwise the
                        // exception's own message, together with the stack trace.
                        if (except.StackTrace != null && except.InnerException != null)
                            Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "Page_PreInit", except.InnerException.Message + " " + except.StackTrace, Logging.LogType.Error);
                        else
                            Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "Page_PreInit", except.Message + " " + except.StackTrace, Logging.LogType.Error);

                        // The message is HTML-encoded before it is written into the response.
                        ErrMsg = "<b>Error:</b><br>Initialization failed: " + HttpUtility.HtmlEncode(except.Message);

                        if (ErrMsg.Length > 0)
                        {
                            // Writes the message as the whole response and ends the request.
                            Response.Write(ErrMsg);
                            Response.End();
                        }
                    }
				}
				finally
				{
					// Drops the reference on every path out of the theme step.
					renderFrame = null;
				}

            }
        }
        catch (Exception ex)
        {

            // Last-resort handler: logs the error, then writes a page listing the message and
            // possible causes.
            if (ex.StackTrace != null)
                Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "Page_PreInit", ex.Message + " " + ex.StackTrace, Logging.LogType.Error);
            else
                Logging.WriteToLog(Logging.CategoryType.Navigation, "Navigation", "Page_PreInit", ex.Message, Logging.LogType.Error);

            // Starts from the raw message and replaces it with friendlier text for the recognised
            // directory server errors below.
            string innerMsg = ex.Message;
            string msgPossibleCause = String.Empty;


            // Only configuration errors are checked for the two known directory connection
            // messages.
            if (ex is System.Configuration.ConfigurationErrorsException)
            {

                if (innerMsg.Contains("Unable to establish secure connection with the server"))
                {
                    // A failed secure connection points to a wrong LDAP path in the connection
                    // string or an unreachable server.
                    innerMsg = "Unable to establish a secure connection with the Active Directory server.";

                    msgPossibleCause += "- the ADConnectionString in the K2 Workspace web.config may have an incorrect LDAP path.<br>";
                    msgPossibleCause += "- the physical connection to the Active Directory Server might be down.<br>";
                }
                else if (innerMsg.Contains("The server cannot handle directory requests"))
                {
                    // Refused directory requests point to the LDAP path or its port.
                    innerMsg = "The Active Directory server cannot handle directory requests.";
                    msgPossibleCause = "- the ADConnectionString in the K2 Workspace web.config may have an incorrect LDAP path or the LDAP path might need the port (389) appended to it.<br>";

                }


            }

            // Matches this exact text, final period included. In that case the system.web
            // authentication mode is compared with the authenticationMode app setting.
            if (ex.Message == "Wrong workspace configuration: Can not use anonymous logon with Windows security configuration in Workspace.")
            {
                // Reads the authentication section from the configuration to compare it with the
                // app setting.
                System.Web.Configuration.AuthenticationSection authenticationConfig = (System.Web.Configuration.AuthenticationSection)ConfigurationManager.GetSection("system.web/authentication");
                string appSetAuthentication = ConfigurationManager.AppSettings["authenticationMode"];

                // A mismatch names both values in the hint; when they agree, the hint points to
                // anonymous authentication being enabled in IIS.
                if (authenticationConfig.Mode.ToString() != appSetAuthentication)
                {
                    msgPossibleCause = String.Format("- Authentication setup mismatch in the web.config ({0} under application settings and {1} under authentication mode).<br>", appSetAuthentication, authenticationConfig.Mode.ToString());

                }
                else
                {
                    msgPossibleCause = String.Format("- using anonymous authentication in IIS while Windows authentication is specified in Workspace configuration.<br>");
                }
            }
            else
            {

                // The "Membership could not be verified:" prefix set while binding the user
                // survives the inner rethrow, so it is recognised here and app-pool and database
                // hints are added.
                if (ex.Message.Contains("Membership could not be verified:"))
                {
                    msgPossibleCause = String.Format("- the application pool that workspace is running under may be incorrect. <br>");
                    msgPossibleCause += String.Format("- the application pool user may not have sufficient rights to access the SQL Server that the K2Workspace database is running on. <br>");
                }

            }

            string retVal = String.Empty;

            // Assembles the error page: a generic notice, the message, then the cause hints.
            retVal += "An error has occurred.<br>Please contact your administrator.<br>";
            retVal += "<b>Error:</b><br>Initialization failed before PreInit: " + innerMsg + "<br>";
            retVal += "<b>Possible causes</b><br>" + msgPossibleCause;


            // When no specific cause was found, two general authentication hints are listed
            // instead.
            if (String.IsNullOrEmpty(msgPossibleCause))
            {
                retVal += "- using anonymous logon in IIS while Windows security is specified in Workspace configuration.<br>";
                retVal += "- current logged on user can not be verified against the Active Directory Membership provider.<br>";
            }
            // The pointer to the log files is always added last.
            retVal += "- please review log files for more information.<br>";


            // Writes the page and ends the response, so no further page processing runs.
            Response.Write(retVal);
            Response.End();
        }
	}
	#endregion
}
