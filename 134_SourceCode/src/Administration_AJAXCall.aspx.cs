/*
 * Acts as one AJAX endpoint for the administration screens. Each POST carries a "Task" or
 * "Request" form field, and Page_Load tests it in a series of independent if-blocks. A matching
 * block calls the application framework and writes a plain-text or HTML reply, joining IDs and
 * names with the two separator fields. Most tasks reply "0" on failure, while the permission tasks
 * reply with a string built by packException. Saving permissions expands groups into their member
 * users through the user role manager, passes every entry through ActionPermissionInsertWrapper,
 * and then rebuilds the permission table.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web.ApplicationFramework;
using SourceCode.WorkSpace.Web.PageFramework;
using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Hosting.Server.Interfaces;
using System.Collections.Generic;


using System.Web.Services;
using SourceCode.Categories.Client;
using SourceCode.Workflow.Management;
using System.IO;

public class Administration_AJAXCall : System.Web.UI.Page
{
    /// <summary>
    /// Main separator character. It joins the parts of IDs in replies and splits incoming IDs and
    /// permission lists, so the client script must use the same character.
    /// </summary>
    private char separatorValue = Convert.ToChar("☺");
    /// <summary>
    /// Inner separator within one permission entry. It sits between the name part and the entry
    /// type, where the type is checked against "Group".
    /// </summary>
    private char secondSeparator = Convert.ToChar("☻");

    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {        
        // A single framework instance serves every task below and is also handed to
        // ActionPermissionInsertWrapper.
        SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework AppFramework = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();

        string UniqueID = string.Empty;
        // The session must already hold "_globalUser", or ToString throws before any task runs.
        // Username is passed as the owner to inserts and publishes, while User.Identity.Name is
        // passed separately as the acting identity.
        string Username = Session["_globalUser"].ToString();

        // Every block tests the field on its own rather than through else-if. A request therefore
        // runs whichever blocks match its Task value, and the later blocks keyed on "Request" are
        // checked as well.
        if (Request.Form["Task"] == "SaveApp")
        {
            try
            {
                string ApplicationID = "";
                string strApplication = Request.Form["Application"].ToString();
                string strDescription = Request.Form["Description"].ToString();

                // When ID is present the application is updated; when it is absent a new one is
                // inserted.
                if (Request.Form["ID"] != null)
                {
                    ApplicationID = Request.Form["ID"].ToString();
                    // The update reply echoes the full client ID plus "|" and the new name, so the
                    // client can relabel its entry.
                    UniqueID = ApplicationID + "|" + strApplication;

                    // Uses the second separator-delimited part as the key. For example, parts App,
                    // 42 and 7 give 42. An ID with no separator throws here, and the catch replies
                    // "0".
                    ApplicationID = ApplicationID.Split(separatorValue)[1];

                    string strChange = AppFramework.ApplicationUpdate(ApplicationID, strApplication, strDescription, User.Identity.Name);
                    // The framework returns "0" on failure, and that replaces the echoed ID as the
                    // reply.
                    if (strChange == "0")
                    {
                        UniqueID = strChange;
                    }

                }
                else
                {
                    // The insert returns "0" on failure, otherwise a key whose parts are joined by
                    // underscores.
                    UniqueID = AppFramework.ApplicationInsert(strApplication, Username, strDescription,User.Identity.Name);

                    if (UniqueID != "0")
                    {
                        // Rebuilds the client-format ID from "App", the insert result with each
                        // "_" turned into separatorValue, then "|" and the name. For example,
                        // "12_3" for "Sales" gives App, 12 and 3 joined by the separator, followed
                        // by "|Sales".
                        UniqueID = "App" + separatorValue + UniqueID.Replace(Convert.ToChar("_"), separatorValue) + "|" + strApplication;
                    }
                }

                Response.Write(UniqueID);

            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "SaveApp", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "SaveAppConfig")
        {
            try
            {
                string ApplicationID = "";
                string strApplication = Request.Form["Application"].ToString();
                string strDescription = Request.Form["Description"].ToString();

                if (Request.Form["ID"] != null)
                {
                    ApplicationID = Request.Form["ID"].ToString();
                    UniqueID = ApplicationID + "|" + strApplication;

                    // Unlike SaveApp, this task takes the first part of the ID as the application
                    // key.
                    ApplicationID = ApplicationID.Split(separatorValue)[0];

                    string strChange = AppFramework.ApplicationUpdate(ApplicationID, strApplication, strDescription, User.Identity.Name);
                    if (strChange == "0")
                    {
                        UniqueID = strChange;
                    }

                }
                else
                {
                    UniqueID = AppFramework.ApplicationInsert(strApplication, Username, strDescription,User.Identity.Name);

                    if (UniqueID != "0")
                    {
                        UniqueID = "App" + separatorValue + UniqueID.Replace(Convert.ToChar("_"), separatorValue) + "|" + strApplication;
                    }
                }

                Response.Write(UniqueID);

            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "SaveAppConfig", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "DeleteApp")
        {
            try
            {
                string strID = Request.Form["ID"].ToString();
                // bool.Parse accepts only true or false text in any case. Any other value throws
                // and produces a "0" reply.
                bool blnDel = bool.Parse(Request.Form["Deleted"].ToString());

                AppFramework.ApplicationDelete(strID, blnDel, User.Identity.Name);

                // A deleted application is also published with false, after the delete call has
                // run.
                if (blnDel)
                {
                    AppFramework.ApplicationPublish(strID, false, Username, User.Identity.Name);
                }

                Response.Write(strID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "DeleteApp", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "ShareApp")
        {
            try
            {
                string strID = Request.Form["ID"].ToString();
                bool blnPub = bool.Parse(Request.Form["Published"].ToString());

                AppFramework.ApplicationPublish(strID, blnPub, Username, User.Identity.Name);

                // The reply is the ID, the separator, then "True" or "False" from bool's string
                // form.
                Response.Write(strID + separatorValue + blnPub);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "ShareApp", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "ChangeApp")
        {
            try
            {
                // Only the first separator-delimited part of ApplicationID is used.
                string strAppID = Request.Form["ApplicationID"].Split(separatorValue)[0];

                // The theme lookup result is written to the client first and then used to set the
                // user's current theme.
                UniqueID = AppFramework.ThemeLinkSelect(strAppID, "");

                Response.Write(UniqueID);

                SourceCode.WorkSpace.Web.PageFramework.PageFramework PageFrameworkUpdateTheme = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
                // Stores the text before the first ':', or the whole result if there is none.
                // Because the reply is already written, a failure here appends "0" after it.
                PageFrameworkUpdateTheme.UserPreferenceUpdateSpecific("currentTheme", UniqueID.Split(':')[0]);
                PageFrameworkUpdateTheme = null;
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "ChangeApp", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "SaveCat")
        {
            try
            {
                string strCatID = "";
                string strSMID = Request.Form["SMID"].ToString();
                string strCategory = Request.Form["Category"].ToString();

                // A present ID renames an existing category; a missing one creates a category.
                if (Request.Form["ID"] != null)
                {
                    strCatID = Request.Form["ID"].ToString();

                    UniqueID = AppFramework.CategoryUpdate(strCatID, strSMID, strCategory);

                    if (UniqueID != "0")
                    {
                        // The success reply is SMID, category ID and name, joined by
                        // separatorValue.
                        UniqueID = strSMID + separatorValue + strCatID + separatorValue + strCategory;
                    }
                }
                else
                {
                    UniqueID = AppFramework.CategoryInsert(strCategory, strSMID);

                    if (UniqueID != "0")
                    {
                        // Commas in the insert result become separatorValue, and SMID is prefixed.
                        // For example, "5,Reports" with SMID "2" gives 2, 5 and Reports joined by
                        // the separator.
                        UniqueID = strSMID + separatorValue + UniqueID.Replace(Convert.ToChar(","), separatorValue);
                    }
                }

                Response.Write(UniqueID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "SaveCat", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "DeleteCat")
        {
            try
            {
                string strCatID = Request.Form["ID"].ToString();
                string strSMID = Request.Form["SMID"].ToString();

                UniqueID = AppFramework.CategoryDelete(strCatID, strSMID);

                Response.Write(UniqueID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "DeleteCat", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "SaveAct")
        {
            try
            {
                // ActID is read without ToString, so a missing field stays null. Only the edit and
                // addexist branches use it.
                string strActID = Request.Form["ActID"];
                string strCatID = Request.Form["CatID"].ToString();
                string strSMID = Request.Form["SMID"].ToString();
                string strAction = Request.Form["ActName"].ToString();
                string strDesc = Request.Form["ActDesc"].ToString();
                string strActionURL = Request.Form["ActURL"].ToString();
                string strType = Request.Form["Type"].ToString();
                string strPageID = Request.Form["PageID"].ToString();
                string strIsCustom = Request.Form["Custom"].ToString();
                // Custom and CreatedPage must be true or false text. They are parsed inside the
                // branches, so a bad value throws into the outer catch and the reply is "0".
                string strCreatedPage = Request.Form["CreatedPage"].ToString();
                string strPageName = "";
                string strFolderCategoryID = "";
                string strCategoryURL = "";

                // PageName, FolderCategoryID and CategoryURL are optional and default to empty
                // strings.
                if (Request.Form["PageName"] != null)
                {
                    strPageName = Request.Form["PageName"].ToString();

                }
                if (Request.Form["FolderCategoryID"] != null)
                {
                    strFolderCategoryID = Request.Form["FolderCategoryID"].ToString();

                }

                if (Request.Form["CategoryURL"] != null)
                {
                    strCategoryURL = Request.Form["CategoryURL"].ToString();
                }

                // Type selects edit, add, addexist or addexistpage. Any other value leaves
                // UniqueID empty, so an empty reply is written.
                if (strType == "edit")
                {
                    UniqueID = AppFramework.ActionUpdate(strAction, 
                                                            strDesc, 
                                                            strActionURL, 
                                                            "", 
                                                            strCatID, 
                                                            strSMID, 
                                                            bool.Parse(strCreatedPage), 
                                                            bool.Parse(strIsCustom), 
                                                            strActID, strPageID, Username,
                                                            strPageName,
                                                            strCategoryURL);
                }
                else if (strType == "add")
                {
                    // The insert result may contain "PageID=" followed by the new page's key,
                    // which is used below to file the page in a category.
                    UniqueID = AppFramework.ActionInsert(strAction, 
                                                            strDesc, 
                                                            strActionURL, 
                                                            "", 
                                                            strCatID, 
                                                            strSMID, 
                                                            bool.Parse(strCreatedPage), 
                                                            bool.Parse(strIsCustom), 
                                                            Username,
                                                            strPageName,
                                                            strCategoryURL);

                    #region Category System
                    //Add new page to category.
                    try
                    {
                        // The test is greater than zero, so a "PageID=" at position 0 is not
                        // matched and no category filing happens.
                        if (UniqueID.IndexOf("PageID=") > 0)
                        {
                            // Takes the 36 characters just before the first '|' that follows
                            // "PageID=". If no '|' follows, IndexOf returns -1 and Substring
                            // throws. The inner catch only logs that, so the action reply is still
                            // written.
                            string strFilterID = UniqueID.Substring(UniqueID.IndexOf('|', UniqueID.IndexOf("PageID=")) - 36, 36);

                            CategoryServer categorySvr = null;
                            try
                            {

                                categorySvr = new CategoryServer();
                                categorySvr.CreateConnection();
                                // The connection must be opened before the category manager is
                                // requested from the server.
                                categorySvr.Connection.Open(ConnectionClass.GetConnectionString());




                                // This instance is immediately replaced by the manager the server
                                // returns on the next line.
                                CategoryManager smCategoryManager = new CategoryManager();

                                smCategoryManager = categorySvr.GetCategoryManager(1, false);

                                SourceCode.Categories.Client.Category category = null;
                                // A folder ID of "0" or empty files the page under the root
                                // category. Any other value must parse as an int, or the filing is
                                // skipped with a log entry.
                                if (strFolderCategoryID == "0" || strFolderCategoryID== "")
                                {
                                    category = smCategoryManager.RootCategory;
                                }
                                else
                                {
                                    category = smCategoryManager.Categories.GetCategoryById(int.Parse(strFolderCategoryID));
                                }

                                // Adds the page key and page name as data of the chosen category.
                                categorySvr.AddCategoryData(category, strFilterID.ToString(), CategoryServer.dataType.PageID, strPageName);
                            }
                            finally
                            {
                                // Runs even when a step above throws, so the category server
                                // connection is always released.
                                ConnectionClass.DisposeOfBaseApi(categorySvr);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Category filing errors are logged under their own name and do not change
                        // the reply, because the action insert has already completed.
                        Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "SaveAct (CategorySystem)", ex.Message, Logging.LogType.Error);
                    }
                    #endregion
                }
                else if (strType == "addexist")
                {
                    UniqueID = AppFramework.ActionAddExisting(strActID, strCatID, strSMID);
                }
                else if (strType == "addexistpage")
                {
                    // Same insert as "add" but with the existing PageID passed in. No category
                    // filing follows in this branch.
                    UniqueID = AppFramework.ActionInsert(strAction, 
                                                            strDesc, 
                                                            strActionURL, 
                                                            "", 
                                                            strCatID, 
                                                            strSMID, 
                                                            bool.Parse(strCreatedPage), 
                                                            bool.Parse(strIsCustom), 
                                                            Username, 
                                                            strPageName,
                                                            strPageID,
                                                            strCategoryURL);
                }

                Response.Write(UniqueID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "SaveAct", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "GetAct")
        {
            try
            {
                // Lists the actions of the given category for the session user, and the framework
                // result is written unchanged.
                UniqueID = AppFramework.ActionSelect(Username, Request.Form["CategoryID"].ToString());

                Response.Write(UniqueID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "GetAct", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "RemoveAct")
        {
            try
            {
                string strActionID = Request.Form["ActionID"].ToString();
                string strCategoryID = Request.Form["CategoryID"].ToString();
                string strSMID = Request.Form["SMID"].ToString();

                UniqueID = AppFramework.ActionRemove(strActionID, strCategoryID, strSMID);

                Response.Write(UniqueID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "RemoveAct", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "MoveAction")
        {
            try
            {
                
                // These fields skip ToString, so missing values reach the framework as null
                // instead of throwing here.
                string strCategoryID = (string)Request.Form["CategoryID"];
                string strActionID = Request.Form["ActionID"];
                string strSMID = Request.Form["SMID"];
                string strOldCategoryID = Request.Form["OldCategoryID"];

                UniqueID = AppFramework.ActionMoveBetweenCategories(strCategoryID, strActionID, strSMID, strOldCategoryID);

                Response.Write(UniqueID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "MoveAction", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "MovePos")
        {
            try
            {
                string strCategoryID = (string)Request.Form["CategoryID"];
                string strActionID = (string)Request.Form["ActionID"];
                string strSMID = (string)Request.Form["SMID"];
                string strOrder = (string)Request.Form["Order"];

                // Type "action" reorders an action inside its category; any other value reorders
                // the category itself. Order must parse as an int, or the reply is "0".
                if (Request.Form["Type"] == "action")
                {
                    UniqueID = AppFramework.ActionChangeOrder(int.Parse(strOrder), strActionID, strCategoryID, strSMID);
                }
                else
                {
                    UniqueID = AppFramework.CategoryChangeOrder(int.Parse(strOrder), strCategoryID, strSMID);
                }

                Response.Write(UniqueID);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "MovePos", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "ThemeSaveLink")
        {
            try
            {
                string strAppID = Request.Form["ApplicationID"];
                string strThemeID = Request.Form["ThemeID"];
                string strLogo = Request.Form["Logo"];

                // Theme "0" with an empty logo removes the link entirely. A missing Logo field
                // makes Length throw, and the reply is "0".
                if (strThemeID == "0" && strLogo.Length == 0)
                {
                    UniqueID = AppFramework.ThemeUnlink(strAppID);
                }
                else
                {
                    if (strThemeID == "0")
                    {
                        // When a logo is given with theme "0", the theme ID is sent in GUID form
                        // instead of "0" so the link can still be saved.
                        strThemeID = "00000000-0000-0000-0000-000000000000";
                    }

                    UniqueID = AppFramework.ThemeLink(strAppID, strThemeID, strLogo);
                }

                Response.Write(UniqueID);

            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "ThemeSaveLink", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        if (Request.Form["Task"] == "LoadImages")
        {
            try
            {
                // An empty ApplicationID, or a folder that fails the check below, writes nothing.
                // Errors here are only logged, so this task never replies "0".
                if (Request.Form["ApplicationID"].Length > 0)
                {

                    // The logo root is resolved as a full path ending in exactly one directory
                    // separator, so the prefix test below cannot match a sibling folder with a
                    // longer name.
                    string strLogoRoot = Path.GetFullPath(Server.MapPath(@"..\Images\Logos\")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // GetFullPath collapses any ".." parts before the prefix test.
                    string strPath = Path.GetFullPath(Path.Combine(strLogoRoot, Request.Form["ApplicationID"].ToString()));
                    string strClientPath = Path.Combine(@"..\Images\Logos\", Request.Form["ApplicationID"].ToString() + @"\");

                    // Lists images only when the resolved folder lies under the logo root and
                    // exists. For example, an ApplicationID of "..\x" resolves outside the root
                    // and nothing is written.
                    if (strPath.StartsWith(strLogoRoot, StringComparison.OrdinalIgnoreCase) && Directory.Exists(strPath))
                    {
                        string[] files = Directory.GetFiles(strPath);

                        Response.Write("<table>");

                        // Lays out twelve images per row. A row opens at index 0, closes and
                        // reopens at 12, 24 and so on, and closes after the last file. For
                        // example, 13 files give one row of 12 and one of 1, and no files give
                        // only the button row.
                        for (int i = 0; i < files.Length; i++)
                        {
                            if (i == 0)
                            {
                                Response.Write("<tr>");
                            }
                            else if (i % 12 == 0)
                            {
                                Response.Write("</tr><tr>");
                            }

                            // Removes the folder prefix and backslash to leave the bare file name.
                            string strFile = files[i].ToString().Replace(strPath + "\\", "");
                            string strFileAttr = HttpUtility.HtmlAttributeEncode(strFile);
                            // The name is encoded for a JavaScript string first and then for the
                            // HTML attribute that holds the script.
                            string strFileScript = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(strFile));
                            Response.Write("<td><img id='" + strFileAttr + "' src='" + HttpUtility.HtmlAttributeEncode(strClientPath + strFile) + "' style='width:18px; height:18px' onclick='selectThisImage(\"" + strFileScript + "\"); alt=\"" + strFileScript + "\"'/></td>");
                            if (i == files.Length - 1)
                            {
                                Response.Write("</tr>");
                            }
                        }
                        // Clear calls selectThisImage with an empty name; Close calls
                        // closeSimplePopupDiv.
                        Response.Write("<tr><td colspan=12 align=right><input type=button class=button onclick='selectThisImage(\"\");' value='Clear' />&nbsp;<input type=button class=button onclick='closeSimplePopupDiv();' value='Close' /></td></tr>");
                        Response.Write("</table>");
                    }

                }

            }
            catch (Exception ex)
            {
                // Logged under the Application category and "PageAJAX", unlike the other tasks.
                Logging.WriteToLog(Logging.CategoryType.Application, "PageAJAX", "LoadImages", ex.Message, Logging.LogType.Error);
            }
        }

        if (Request.Form["Task"] == "UserPref")
        {
            try
            {
                string strName = Request.Form["UserPrefName"];
                string strValue = Request.Form["UserPrefValue"];

                SourceCode.WorkSpace.Web.PageFramework.PageFramework pageFW = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();

                pageFW.UserPreferenceUpdateSpecific(strName, strValue);

                pageFW = null;

                // Echoes the stored value HTML-encoded, not the raw form text.
                Response.Write(HttpUtility.HtmlEncode(strValue));
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "UserPref", ex.Message, Logging.LogType.Error);

                Response.Write("0");
            }
        }

        // Keyed on the "Request" field, not "Task", as is the removal block below.
        if (Request.Form["Request"] == "SaveActionPermissions")
        {
            try
            {
                string strPermissionValues;
                string strCurrentPermissionValue;
                string CollectiveName = "";

                strPermissionValues = Request.Form["Values"];
                strCurrentPermissionValue = "";

                string strActionID = Request.Form["ActionID"];
                string strCategoryID = Request.Form["CategoryID"];
                string strApplicationID = Request.Form["ApplicationID"];
                string strLabel = Request.Form["Label"];

                // Values holds entries separated by separatorValue. Each entry is a name part,
                // secondSeparator, then a type. Empty entries, such as those from a trailing
                // separator, are skipped.
                if (strPermissionValues.Length > 0)
                {
                    string[] strSplitValue = strPermissionValues.Split(separatorValue);

                    for (int x = 0; x < strSplitValue.Length; x++)
                    {
                        strCurrentPermissionValue = strSplitValue[x].ToString();

                        if (strCurrentPermissionValue.Length > 0)
                        {

                            // An entry without secondSeparator throws here and aborts the
                            // remaining entries, while entries already inserted stay saved.
                            if (strCurrentPermissionValue.Split(secondSeparator)[1] == "Group")
                            {
                                UserRoleManagerServer urmServer = null;
                                try
                                {
                                    urmServer = new UserRoleManagerServer();
                                    urmServer.CreateConnection();
                                    urmServer.Connection.Open(ConnectionClass.GetConnectionString());

                                    
                                    // Every user property for the label is added with a null
                                    // value, and this dictionary is passed to FindUsers for each
                                    // group.
                                    Dictionary<string, object> findUsersParams = new Dictionary<string, object>();
                                    Dictionary<string, object> findGroupsParams = new Dictionary<string, object>();

                                    //Generate Find Users dictionary.
                                    foreach (KeyValuePair<string, string> kvpair in urmServer.QueryUserProperties(strLabel))
                                    {
                                        findUsersParams.Add(kvpair.Key, null);
                                    }

                                    //Generate Find Groups dictionary.
                                    foreach (KeyValuePair<string, string> kvpair in urmServer.QueryGroupProperties(strLabel))
                                    {
                                        if (kvpair.Key == "Name")
                                        {
                                            // The group name is the text before '¥'. When ':'
                                            // appears after the first character, only the second
                                            // ':' segment is kept. For example, "LBL:Sales¥1"
                                            // gives "Sales", and "a:b:c" gives "b".
                                            string role = strCurrentPermissionValue.Split(secondSeparator)[0].Split('¥')[0];
                                            string roleFinal = string.Empty;

                                            if (role.IndexOf(':') > 0)
                                                roleFinal = role.Split(':')[1];
                                            else
                                                roleFinal = role;

                                            findGroupsParams.Add("Name", roleFinal);
                                        }
                                        else
                                            findGroupsParams.Add(kvpair.Key, null);
                                    }

                                    // Each matching group becomes one permission per member user,
                                    // with the group name as the collective name. A group with no
                                    // users, or with a null collection, gets a single entry with
                                    // empty user fields.
                                    IGroupCollection groupCollection = urmServer.FindGroups(null, findGroupsParams, strLabel);
                                    foreach (IGroup group in groupCollection)
                                    {
                                        IUserCollection uc = urmServer.FindUsers(group.GroupName, findUsersParams, strLabel);
                                        
                                        if (uc != null)
                                        {
                                            bool hasUsers = false;
                                            foreach (IUser user in uc)
                                            {
                                                hasUsers = true;
                                                string objectSID = String.Empty;
                                                try
                                                {
                                                    // A null ObjectSID gives an empty string, and a
                                                    // lookup that throws is ignored, leaving it empty.
                                                    objectSID = (user.Properties["ObjectSID"]==null)?string.Empty:user.Properties["ObjectSID"].ToString();
                                                }
                                                catch
                                                {
                                                    //do nothing, property probably doesn't exist
                                                }

                                                
                                                // The SID goes into the wrapper's UserID slot and
                                                // the user's ID into its Username slot.
                                                ActionPermissionInsertWrapper(strActionID, objectSID, user.UserID, group.GroupName, strApplicationID, strCategoryID, AppFramework);
                                            }
                                            if (!hasUsers) ActionPermissionInsertWrapper(strActionID, "", "", group.GroupName, strApplicationID, strCategoryID, AppFramework);
                                        }
                                        else
                                        {
                                            ActionPermissionInsertWrapper(strActionID, "", "", group.GroupName, strApplicationID, strCategoryID, AppFramework);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Rethrows with only the message, so the outer catch logs it
                                    // and replies with a packed exception.
                                    throw new Exception(ex.Message);
                                }
                                finally
                                {
                                    ConnectionClass.DisposeOfBaseApi(urmServer);
                                }
                            }
                            else
                            {
                                // A non-group entry's name part is the user name, '¥', then the
                                // user ID. A missing '¥' throws at index 1, and CollectiveName
                                // stays empty for direct users.
                                strCurrentPermissionValue = strSplitValue[x].ToString().Split(secondSeparator)[0];
                                string strUserName = strCurrentPermissionValue.Split('¥')[0];
                                string strUserID = strCurrentPermissionValue.Split('¥')[1];
                                ActionPermissionInsertWrapper(strActionID, strUserID, strUserName, CollectiveName, strApplicationID, strCategoryID, AppFramework);
                            }
                        }

                    }

                    // Runs only after every entry was inserted. The table is added as a page
                    // control, so it renders into the reply as the page output.
                    buildActionPermissionTable(Request.Form["ActionID"]);
                }

            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "SaveActionPermissions", ex.Message, Logging.LogType.Error);
                // The client can recognise a failure by the "[pageexceptionthrown]" prefix that
                // packException adds.
                Response.Write(packException("Exception", "SaveActionPermissions", ex.Message));
            }
        }

        if (Request.Form["Request"] == "RemoveActionPermissions")
        {
            try
            {
                string strUserName = Request.Form["CurrentUserName"];
                string collectiveName = Request.Form["CollectiveName"];
                string strUserID = Request.Form["CurrentUserID"];
                string strActionID = Request.Form["ActionID"];
                string strCategoryID = Request.Form["CategoryID"];
                string strApplicationID = Request.Form["ApplicationID"];

                // The delete is matched on the user ID, user name and collective name. The reply
                // is "1" on success.
                AppFramework.ActionPermissionsDelete(strActionID, strUserID, strUserName, collectiveName, strApplicationID);

                Response.Write("1");
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "AJAXCall", "RemoveActionPermissions", ex.Message, Logging.LogType.Error);
                Response.Write(packException("Exception", "RemoveActionPermissions", ex.Message));
            }
        }
    }

    /// <summary>
    /// Ensures the permission refers to a membership user when the authenticationMode setting is
    /// "Forms", and substitutes that user's provider key for UserID; in other modes UserID is
    /// passed through unchanged. A failed creation throws, which aborts the rest of the permission
    /// save.
    /// </summary>
    private void ActionPermissionInsertWrapper(string ActionID, string UserID, string Username, string CollectiveName, string ApplicationID, string CategoryID, SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework AppFramework)
    {
        //create a 'dummy' user if they don't exist. 
        //helps with workspace permissioning level atm.
        if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            //if user doesn't exists.
            MembershipUser mUser = Membership.GetUser(Username, true);

            if (mUser == null)
            {
                //create it
                MembershipCreateStatus status;
                // The length is the provider minimum or 14, whichever is larger, and the
                // non-alphanumeric count is the provider minimum capped at 14. This keeps the
                // count at or below the length; for example, a minimum of 8 and 1 gives a length
                // of 14 with 1 symbol.
                string dummyPassword = Membership.GeneratePassword(Math.Max(Membership.MinRequiredPasswordLength, 14), Math.Min(Membership.MinRequiredNonAlphanumericCharacters, 14));
                // Creates an approved user with a generated password, Username plus "@mail" as the
                // email, a fixed question and answer, and a fresh GUID key.
                mUser = Membership.CreateUser(Username, dummyPassword, Username + "@mail", "Dummy", "Data", true, Guid.NewGuid(), out status);

                if (status != MembershipCreateStatus.Success)
                {
                    throw new Exception("Membership could not be created: " + status.ToString());
                }
            }

            // The provider key replaces whatever UserID the caller passed.
            UserID = mUser.ProviderUserKey.ToString();
        }

        AppFramework.ActionPermissionsInsert(ActionID, UserID, Username, CollectiveName, ApplicationID, CategoryID);
    }

    /// <summary>
    /// Builds one row per child of the permission document's first node, with the Name, ID and Type
    /// attributes in two cells. A child missing any of these attributes throws. The table is
    /// appended to the page's controls, so it renders as this request's output.
    /// </summary>
    private void buildActionPermissionTable(string ActionID)
    {
        SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework AppFramework = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();

        XmlDocument xdPermissions = AppFramework.ActionPermissionsGet(ActionID);

        HtmlTable PermissionsTable = new HtmlTable();
        PermissionsTable.ID = "ActionPermissionsTable";
        PermissionsTable.Style.Add("width", "100%");

        // A document with no nodes still adds an empty table with the same ID.
        if (xdPermissions.ChildNodes.Count > 0)
        {
            for (int x = 0; x < xdPermissions.ChildNodes[0].ChildNodes.Count; x++)
            {
                HtmlTableRow permissionRow = new HtmlTableRow();
                // The row ID is "Permission_" plus the Name attribute, and the cell below carries
                // the ID attribute used by highlightPermission.
                permissionRow.ID = "Permission_" + xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["Name"].Value.ToString();
                
                HtmlTableCell userCell = new HtmlTableCell();
                userCell.InnerText = xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["Name"].Value.ToString();
                userCell.Attributes.Add("onclick", "highlightPermission(event)");
                userCell.Attributes.Add("ID", xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["ID"].Value.ToString());
                userCell.Style.Add("width", "51%");
                
                permissionRow.Cells.Add(userCell);

                userCell = new HtmlTableCell();
                userCell.InnerText = xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["Type"].Value.ToString();

                permissionRow.Cells.Add(userCell);

                PermissionsTable.Rows.Add(permissionRow);
            }
        }
        
        this.Controls.Add(PermissionsTable);
    }

    /// <summary>
    /// Joins a fixed marker and three fields with "~|~". For example, ("Exception",
    /// "RemoveActionPermissions", "x") gives
    /// "[pageexceptionthrown]~|~Exception~|~RemoveActionPermissions~|~x". The message is not
    /// escaped, so text containing "~|~" splits into extra fields.
    /// </summary>
    private string packException(string exTitle, string exType, string exMessage)
    {
        string Output = "";

        Output = "[pageexceptionthrown]";
        Output += "~|~" + exTitle;
        Output += "~|~" + exType;
        Output += "~|~" + exMessage;

        return Output;
    }
}
