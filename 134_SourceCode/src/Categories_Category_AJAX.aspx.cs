/*
 * Serves the AJAX calls of a category tree, which show, create, rename, delete and move categories
 * and the objects filed under them. Page_Load reads the posted form into instance fields and
 * dispatches on the soRequest value. Most handlers open a CategoryServer connection, build an
 * XmlDocument of categories and their data, and render it to markup with WriteXslToString. Those
 * handlers return "id|markup"; the others return a short status string. Any failure becomes a
 * string from packException, which Page_Load always writes to the response. The fields are per
 * request and shared by the handlers, so Page_Load must fill them before any handler runs.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Web.UI;
using System.Xml;

using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;

using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.SmartObjects.Management;

/// <summary>
/// A new instance serves each request, so the fields below only carry values from Page_Load to the
/// handler methods within that one request.
/// </summary>
public class Categories_Category_AJAX : System.Web.UI.Page
{
	#region Var's

	/// <summary>
	/// Created in Page_Load. GetSmartObjectViews uses its own local of the same name, not this
	/// field.
	/// </summary>
	private SourceCode.WorkSpace.Web.SmartObjectFramework.SmartObjectFramework SOfrm;
	private SourceCode.WorkSpace.Web.PageFramework.PageFramework PageFrm;
	/// <summary>
	/// Indent sent by the client for the node being expanded, kept as text; handlers parse it with
	/// int.Parse, so a non-numeric value raises an exception and produces a packed error response.
	/// </summary>
	private string treeIndent;
    private string treeID;
	/// <summary>
	/// Passed to the stylesheet as imgIncrement and nameIncrement, the step added per tree level;
	/// numberIndent is the node indent plus this value, e.g. 40 + 30 = 70.
	/// </summary>
	private int imageIndent = 30;
	private int increaseIndent = 30;
	/// <summary>
	/// "privateTree" switches the category system to the session user's name; any other value uses
	/// catSystem. Defaults to "publicTree" when the form omits it.
	/// </summary>
	private string treeType;
	/// <summary>
	/// Name of the shared category system used for non-private trees, taken from the form.
	/// </summary>
	private string catSystem;
	/// <summary>
	/// Passed as is to the category server to select which kinds of category data are returned or
	/// looked up.
	/// </summary>
	private string dataTypes;
    /// <summary>
    /// Zero means nothing was persisted. Together with persistedTreeType and persisted, these
    /// decide whether GetCatGenericRootLoad rebuilds the tree down to a saved node.
    /// </summary>
    private int persistedCatId = 0;
    private int persistedObjId = 0;
    private string persistedTreeType = null;
    /// <summary>
    /// Subtracted from the posted indent in the updateCategoryView case.
    /// </summary>
    private int treeIndentPersist = 10;
    /// <summary>
    /// Prefix for image URLs handed to the stylesheet; the form value pagePath replaces it.
    /// </summary>
    private string imagePath = "../";
	private string treeStyle = null;
	/// <summary>
	/// Stays false when the request carries a comma path, because Page_Load skips reading it in
	/// that case.
	/// </summary>
	private bool persisted;
	/// <summary>
	/// Set by ChangeSOCategory to whether the object was already in the target category; only read
	/// again when it is logged on failure.
	/// </summary>
	private bool _objectExists = false;
    /// <summary>
    /// Only set by GetCatGenericRootLoad; GetPersistedTreeXml passes it to
    /// RemoveStudioOwnedMailEvents, so it must be set before that call.
    /// </summary>
    private string _pageType = "";

    /// <summary>
    /// Defaults to true, but every tree-rendering case overwrites it with Boolean.Parse, which
    /// throws when the form value is missing.
    /// </summary>
    private bool loadViews = true;
    private bool lowerLevelLoad = false;
    private bool loadObjects = false;
    /// <summary>
    /// Action name from the form; kept in a field so the catch block can log it.
    /// </summary>
    private string soRequest = "";
	#endregion

    protected void Page_Load(object sender, System.EventArgs e)
    {
        string retStr = "";
        try
        {
            // A request with no form fields does nothing and writes an empty response from the
            // finally block.
            if (Request.Form.Count > 0)
            {
                PageFrm = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
                SOfrm = new SourceCode.WorkSpace.Web.SmartObjectFramework.SmartObjectFramework();
                // If soRequest is absent, the Contains call below throws and the catch turns it
                // into a packed error.
                soRequest = Request.Form["soRequest"];

                string parentID, catIDText, catNameText, soGuid, categoryViewDT, oldCatIDText;
                bool isCatWithPath = false;

                // Only the text after the last comma is used as the action, e.g.
                // "A,B,getCatTreeClick" becomes "getCatTreeClick"; the flag then makes the
                // treeIndent and parentID values below go through the same trimming.
                if (soRequest.Contains(","))
                {
                    soRequest = soRequest.Substring(soRequest.LastIndexOf(",") + 1);
                    isCatWithPath = true;           // If a category has ',' character in its name, it means the request came from Element's tree where the category should be passed with its full path
                }

                if (Request.Form["pagePath"] != null)
                    imagePath = Request.Form["pagePath"].ToString();

                // bool.Parse accepts only "True" or "False" in any letter case; other text throws
                // and is reported as a packed error.
                if (Request.Form["lowerLevelLoad"] != null)
                    lowerLevelLoad = bool.Parse(Request.Form["lowerLevelLoad"]);

                if (Request.Form["loadObjects"] != null)
                    loadObjects = bool.Parse(Request.Form["loadObjects"]);

                if (Request.Form["catSystem"] != null)
                    catSystem = Request.Form["catSystem"].ToString();

                if (Request.Form["dataTypes"] != null)
                    dataTypes = Request.Form["dataTypes"].ToString();

                // Requests with a comma path never restore a persisted tree, since persisted keeps
                // its false default.
                if (Request.Form["persisted"] != null)
                {
                    if (!isCatWithPath)
                        persisted = bool.Parse(Request.Form["persisted"]);
                }

                if (Request.Form["treeType"] != null)
                    treeType = Request.Form["treeType"].ToString();
                else
                    treeType = "publicTree";

                // Int32.Parse throws on non-numeric text, which ends the request with a packed
                // error before any handler runs.
                if (Request.Form["persistedCatId"] != null)
                    persistedCatId = Int32.Parse(Request.Form["persistedCatId"]);

                if (Request.Form["persistedObjId"] != null)
                    persistedObjId = Int32.Parse(Request.Form["persistedObjId"]);

                if (Request.Form["persistedTreeType"] != null)
                    persistedTreeType = Request.Form["persistedTreeType"].ToString();

                // Each case copies its own form fields into locals or the shared fields and calls
                // one handler; that handler's string becomes the response body.
                switch (soRequest)
                {
                    // Private tree root: rendered from the session user's own category system.
                    case "getCatPrivateTreeRoot":
                        categoryViewDT = Request.Form["pageType"];
                        treeID = Request.Form["treeID"];
                        loadViews = Boolean.Parse(Request.Form["loadViews"]);
                        retStr = GetCatPrivateTreeRoot(categoryViewDT);
                        break;

                    // Public tree root: rendered from catSystem, possibly expanded down to a
                    // persisted node.
                    case "getCatGenericRoot":
                        treeID = Request.Form["treeID"];
                        loadViews = Boolean.Parse(Request.Form["loadViews"]);
                        categoryViewDT = Request.Form["pageType"];
                        retStr = GetCatGenericRootLoad(categoryViewDT);
                        break;

                    // Expand a category node: renders the children and data of parentID.
                    case "getCatTreeClick":
                        treeIndent = Request.Form["treeIndent"];
                        parentID = Request.Form["parentID"];
                        categoryViewDT = Request.Form["pageType"];
                        treeID = Request.Form["treeID"];
                        loadViews = Boolean.Parse(Request.Form["loadViews"]);

                        //for handling cat with ','
                        if (isCatWithPath)
                        {
                            // Keeps only the last comma-separated part, e.g. "10,20,40" becomes
                            // "40", so Int32.Parse later receives a plain number.
                            treeIndent = treeIndent.Substring(treeIndent.LastIndexOf(",") + 1);
                            parentID = parentID.Substring(parentID.LastIndexOf(",") + 1);
                        }
                        retStr = GetCatChildren(treeIndent, parentID, categoryViewDT, treeID);
                        break;

                    // Expand an object node to list its views.
                    case "getCatSmartObjectClick":
                        treeIndent = Request.Form["treeIndent"];
                        parentID = Request.Form["parentID"];
                        string soId = Request.Form["smartObjectID"];
                        categoryViewDT = Request.Form["pageType"];
                        treeID = Request.Form["treeID"];

                        //for handling cat with ','
                        if (isCatWithPath)
                        {
                            treeIndent = treeIndent.Substring(treeIndent.LastIndexOf(",") + 1);
                            parentID = parentID.Substring(parentID.LastIndexOf(",") + 1);
                        }
                        retStr = GetSmartObjectViews(treeIndent, parentID, soId, categoryViewDT);
                        break;

                    // The new category is always created with an empty description.
                    case "createNewCategory":
                        catIDText = Request.Form["catName"];
                        parentID = Request.Form["parentID"];
                        treeIndent = Request.Form["indent"];
                        string catdesc = Request.Form["catDesc"];
                        // Returns "True" or "False" from the duplicate check, or a packed error.
                        retStr = CreateCategory(catIDText, "", parentID, treeIndent);
                        break;

                    case "deleteCategory":
                        catIDText = Request.Form["catID"];
                        treeID = Request.Form["treeID"];
                        // Returns "RootCat" for the root, "id-parentId" on success, or a packed
                        // error.
                        retStr = DeleteCategory(catIDText);
                        break;

                    case "updateCategoryName":
                        catIDText = Request.Form["catID"];
                        catNameText = Request.Form["catValue"];
                        treeID = Request.Form["treeID"];
                        // Returns "" on success, "Error" for the root, "Error2" when the name is
                        // rejected, or a packed error.
                        retStr = UpdateCategoryDisplayName(catIDText, catNameText, treeID);
                        break;

                    // Deletes the SmartObject itself and then its category entry.
                    case "deleteSO":
                        soGuid = Request.Form["soguid"];
                        retStr = deleteSO(soGuid);
                        break;

                    // Removes only the category data entry; the object itself is left in place.
                    case "deleteObject":
                        string soid = Request.Form["objectID"];
                        string catId = Request.Form["catID"];
                        retStr = deleteObject(soid, catId);
                        break;

                    case "updateCategoryView":
                        soGuid = Request.Form["soGuid"];
                        catIDText = Request.Form["soNewCat"];
                        oldCatIDText = Request.Form["soOldCat"];
                        treeIndent = Request.Form["treeIndent"];
                        treeID = Request.Form["treeID"];
                        // int.Parse here also rejects a non-numeric indent before the move is
                        // attempted.
                        int int_treeIndent = int.Parse(Request.Form["treeIndent"]) - treeIndentPersist;
                        categoryViewDT = Request.Form["pageType"];
                        // ChangeSOCategory logs its own errors and returns nothing, so the new
                        // category is rendered below whether or not the move succeeded.
                        ChangeSOCategory(soGuid, catIDText, oldCatIDText);
                        // Renders the target category so the client can redraw the node the object
                        // was moved into.
                        retStr = GetCatChildren(treeIndent, catIDText, categoryViewDT, treeID);
                        break;

                    // Always files into the session user's own categories, whatever treeType says.
                    case "addFavoritesToTree":
                        catId = Request.Form["catId"];
                        string objectID = Request.Form["objectID"];
                        string objectName = Request.Form["objectName"];
                        retStr = AddObjectDataToFavorites(catId, objectID, objectName);
                        break;

                    // Int32.Parse throws on a bad reportId, which ends up as a packed error.
                    case "editReport":
                        int reportId = Int32.Parse(Request.Form["reportId"]);
                        retStr = EditReportValidate(reportId);
                        break;

                    // The unknown action is HTML-encoded before it goes into the message, because
                    // that message is written back into the response.
                    default:
                        throw new Exception("Parameter: soRequest ('" + Server.HtmlEncode(soRequest) + "') is invalid.");

                }
            }//end if
        }//end try

        //catch any uncaught exceptions
        catch (Exception ex)
        {
            // The client receives the packed message while the log gets the message plus a dump of
            // every request field, including values still at their defaults when the failure came
            // before they were read.
            retStr = packException("System exception", "Categories", ex.Message.ToString());
            string stackTrace = " - Arguments [";
            stackTrace = stackTrace + "imageIndent => " + imageIndent + ", ";
            stackTrace = stackTrace + "increaseIndent => " + increaseIndent + ", ";
            stackTrace = stackTrace + "persistedCatId => " + persistedCatId + ", ";
            stackTrace = stackTrace + "persistedObjId => " + persistedObjId + ", ";
            stackTrace = stackTrace + "treeIndentPersist => " + treeIndentPersist + ", ";
            stackTrace = stackTrace + "treeIndent => " + treeIndent + ", ";
            stackTrace = stackTrace + "treeID => " + treeID + ", ";
            stackTrace = stackTrace + "imagePath => " + imagePath + ", ";
            stackTrace = stackTrace + "treeType => " + treeType + ", ";
            stackTrace = stackTrace + "catSystem => " + catSystem + ", ";
            stackTrace = stackTrace + "dataTypes => " + dataTypes + ", ";
            stackTrace = stackTrace + "treeStyle => " + treeStyle + ", ";
            stackTrace = stackTrace + "persistedTreeType => " + persistedTreeType + ", ";
            stackTrace = stackTrace + "_pageType => " + _pageType + ", ";
            stackTrace = stackTrace + "loadViews => " + loadViews + ", ";
            stackTrace = stackTrace + "persisted => " + persisted + ", ";

            stackTrace = stackTrace + "lowerLevelLoad => " + lowerLevelLoad + ", ";
            stackTrace = stackTrace + "loadObjects => " + loadObjects + ", ";

            stackTrace = stackTrace + "_objectExists => " + _objectExists + ", ";
            stackTrace = stackTrace + "soRequest => " + soRequest;
            stackTrace += "]";
            // The page type and action name go into the log entry; either can still be empty or
            // null if parsing failed early.
            Logging.WriteToLog(Logging.CategoryType.CategoryServer, _pageType, soRequest, String.Concat(ex.Message, stackTrace), Logging.LogType.Error);
        }
        finally
        {
            // Runs on every path, so the response holds either the handler result, a packed error,
            // or an empty string.
            Response.Write(retStr);
        }
    }

    #region Get Category Methods

    /// <summary>
    /// Method for getting the root categories and objects 
    /// </summary>
    private string GetCatPrivateTreeRoot(string pageType)
    {
        // Response is "rootId|markup". If the call fails before the root is read, rootCatID stays
        // 0, giving "0|[pageexceptionthrown]~|~...".
        string retStr = "";
        int rootCatID = 0;
        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            SourceCode.WorkSpace.Web.PageFramework.PageFramework PageFrm = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            SourceCode.Categories.Client.CategoryManager catMan = null;
            SourceCode.Categories.Client.Category cat = null;
            XmlDocument catObjDoc = null;

            // The category system for a private tree is named after the session user; a missing
            // session value throws NullReferenceException here.
            catMan = cs.GetCategoryManager(Session["_globalUser"].ToString(), false);
            cat = catMan.RootCategory;
            // Root plus all its children in one document, unlike the public root, which can load
            // lazily.
            catObjDoc = cat.ToXmlDocumentWithChildren();

            //get the root cat ID
            rootCatID = catMan.RootCategory.Id;
            // The connection can close here because the XML was already copied out; the finally
            // block still disposes the server object.
            cs.Connection.Close();

            int numberIndent = 0 + increaseIndent;
            XsltArgumentList arguments = new XsltArgumentList();
            // These parameters must match the names declared in the RenderCatTree stylesheet;
            // callType "root" selects the root rendering branch.
            arguments.AddParam("imgIncrement", "", imageIndent);
            arguments.AddParam("nameIncrement", "", increaseIndent);
            arguments.AddParam("nameWidth", "", 87);
            arguments.AddParam("childNameWidth", "", 83);
            arguments.AddParam("callType", "", "root");
            arguments.AddParam("PageType", "", pageType);
            arguments.AddParam("treeID", "", treeID);
            arguments.AddParam("treeType", "", treeType);
            arguments.AddParam("loc_expandCat", "", Resources.SmartObjects.expandCatAlt);
            arguments.AddParam("loc_collapseCat", "", Resources.SmartObjects.collapseCatAlt);
            arguments.AddParam("loc_selectSO", "", Resources.SmartObjects.selectSOAlt);
            arguments.AddParam("imagePath", "", imagePath);
            arguments.AddParam("loadViews", "", loadViews);
            arguments.AddParam("loadObjects", "", loadObjects);
            arguments.AddParam("lowerLevelLoad", "", lowerLevelLoad);

            retStr = WriteXslToString(catObjDoc, arguments);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "GetCatPrivateTreeRoot", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            // Runs even after an exception, so the server object is released on every path.
            ConnectionClass.DisposeOfBaseApi(cs);
        }

        return rootCatID + "|" + retStr;

    }//end GetCatPrivateTreeRoot

    /// <summary>
    /// Method for getting the root categories and objects 
    /// </summary>
    private string GetCatGenericRootLoad(string pageType)
    {
        string retStr = "";
        // Public trees use the catSystem posted by the client.
        string newCategorySystem = catSystem;
        int rootCatID = 0;
        // Stored for GetPersistedTreeXml, which reads _pageType instead of taking a parameter.
        _pageType = pageType;
        
        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            SourceCode.Categories.Client.CategoryManager catMan = null;
            SourceCode.Categories.Client.Category cat = null;
            // Unlike the private root, this passes true as the second argument, the same value
            // BuildNewCategoryTreeXml and GetPersistedTreeXml use.
            catMan = cs.GetCategoryManager(newCategorySystem, true);
            cat = catMan.RootCategory;
            rootCatID = catMan.RootCategory.Id;

            XmlDocument catObjDoc = null;
            // With P meaning persistedTreeType is not "privateTree" and a persisted id is
            // non-zero, this branch runs when lowerLevelLoad is true and not (P and persisted).
            // The persisted restore below therefore wins over a lower-level load, e.g.
            // lowerLevelLoad true with persisted false loads the root and its data here.
            if (lowerLevelLoad && (!(persistedTreeType != "privateTree" && (persistedCatId != 0 || persistedObjId != 0)) || !persisted))
            {

                    // catRoot true returns the root marked open with its direct data appended.
                    catObjDoc = BuildNewCategoryTreeXml(rootCatID.ToString(), pageType, true, newCategorySystem);
            }
            //build the tree to the persisted state
            else if (persistedTreeType != "privateTree" && (persistedCatId != 0 || persistedObjId != 0) && persisted)
            {
                // An object id takes priority: its category is looked up and replaces
                // persistedCatId.
                if (persistedObjId != 0)
                {
                    persistedCatId = cs.GetCategoryDataById(persistedObjId.ToString(), dataTypes);
                    // -1 means no category holds the object; the saved tree preference is tried
                    // next, and then category id 1.
                    if (persistedCatId == -1)
                    {
                        string prefCatId = PageFrm.UserPreferenceGetTree();
                        if (prefCatId != "")
                            persistedCatId = int.Parse(prefCatId);
                        else
                            persistedCatId = 1;
                    }
                }
                // A persisted category that no longer exists in this system also falls back to id
                // 1, so GetPersistedTreeXml always gets an id it can resolve.
                if (persistedCatId != 1)
                    if (catMan.Categories.GetCategoryById(persistedCatId) == null) persistedCatId = 1;
                catObjDoc = GetPersistedTreeXml(persistedCatId.ToString());
            }
            else
            {
                // Default case: only the root node, without its data.
                catObjDoc = cat.ToXmlDocumentWithRoot();
            }
            cs.Connection.Close();
            cs.Connection.Dispose();
            int numberIndent = 0 + increaseIndent;
            XsltArgumentList arguments = new XsltArgumentList();
            // Root-level indents are fixed here, where GetCatChildren derives them from the posted
            // indent.
            arguments.AddParam("imgIndent", "", 10);
            arguments.AddParam("catIndent", "", 40);
            arguments.AddParam("imgIncrement", "", imageIndent);
            arguments.AddParam("nameIncrement", "", increaseIndent);
            arguments.AddParam("nameWidth", "", 87);
            arguments.AddParam("childNameWidth", "", 83);
            arguments.AddParam("callType", "", "root");
            arguments.AddParam("PageType", "", pageType);
            arguments.AddParam("treeID", "", treeID);
            arguments.AddParam("treeType", "", treeType);
            arguments.AddParam("loc_expandCat", "", Resources.SmartObjects.expandCatAlt);
            arguments.AddParam("loc_collapseCat", "", Resources.SmartObjects.collapseCatAlt);
            arguments.AddParam("loc_selectSO", "", Resources.SmartObjects.selectSOAlt);
            arguments.AddParam("imagePath", "", imagePath);
            arguments.AddParam("loadViews", "", loadViews);
            arguments.AddParam("lowerLevelLoad", "", lowerLevelLoad);
            arguments.AddParam("loadObjects", "", loadObjects);
            retStr = WriteXslToString(catObjDoc, arguments);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "GetCatGenericRoot", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }

        // When the tree was restored, the response id is the persisted category, after any
        // fallback above, so the client knows which node to select; otherwise it is the root id.
        if (persistedTreeType != "privateTree" && (persistedCatId != 0 || persistedObjId != 0) && persisted)
        {
            return persistedCatId + "|" + retStr;
        }
        else
        {
            return rootCatID + "|" + retStr;
        }

    }//end GetCatGenericRoot

    /// <summary>
    /// method used to get the child nodes of a parent category
    /// </summary>
    private string GetCatChildren(string treeIndent, string parentID, string pageType, string treeID)
    {
        string retStr = "";
        // Chosen below: session user's system for private trees, catSystem otherwise.
        string catSystems = null;

        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            if (treeType != "privateTree")
            {
                catSystems = catSystem;
            }
            else
            {
                catSystems = Session["_globalUser"].ToString();
            }

            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());

            // Int32.Parse makes a non-numeric parentID fail here, before any XML is built.
            int catID = Int32.Parse(parentID);

            int int_treeIndent = int.Parse(treeIndent);
            // Integer division drops the last digit: indent 40 gives 20 + 4*4 + 4 = 40, and indent
            // 45 gives the same 40, so childNameWidth below is 100 - 40 = 60.
            decimal objectWidth = 20 + int.Parse(treeIndent) / 10 * 4 + int.Parse(treeIndent) / 10;

            // Passing false loads the category's data (child categories and objects) rather than
            // the category with itself marked open.
            XmlDocument catObjDoc = BuildNewCategoryTreeXml(parentID, pageType, false, catSystems);
            cs.Connection.Close();
            cs.Connection.Dispose();

            // Children are drawn one step further in: posted indent 40 gives catIndent 70.
            int numberIndent = int_treeIndent + imageIndent;
            XsltArgumentList arguments = new XsltArgumentList();
            arguments.AddParam("imgIndent", "", treeIndent);
            arguments.AddParam("catIndent", "", numberIndent);
            arguments.AddParam("imgIncrement", "", imageIndent);
            arguments.AddParam("nameIncrement", "", increaseIndent);
            arguments.AddParam("callType", "", "children");
            arguments.AddParam("PageType", "", pageType);
            arguments.AddParam("childNameWidth", "", 100 - objectWidth);
            arguments.AddParam("parentCat", "", parentID);
            arguments.AddParam("treeID", "", treeID);

            arguments.AddParam("loc_expandCat", "", Resources.SmartObjects.expandCatAlt);
            arguments.AddParam("loc_collapseCat", "", Resources.SmartObjects.collapseCatAlt);
            arguments.AddParam("loc_selectSO", "", Resources.SmartObjects.selectSOAlt);
            arguments.AddParam("imagePath", "", imagePath);
            arguments.AddParam("loadViews", "", loadViews);
            arguments.AddParam("loadObjects", "", loadObjects);
            arguments.AddParam("treeType", "", treeType);

            // Only shared-tree expansions are recorded as a user preference; private-tree clicks
            // are not saved.
            if (treeType != "privateTree")
            {
                PageFrm.UserPreferenceTreeInsert(parentID.ToString());
            }

            retStr = WriteXslToString(catObjDoc, arguments);
            // Cleared after the transform because the same parameter names would otherwise be
            // rejected if the list were reused.
            arguments.Clear();
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "GetCatChildren", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }
        // Prefixes the parent id so the client can match the markup to the node that was clicked.
        return parentID + "|" + retStr;
    }//end GetCatChildren

    /// <summary>
    /// method used to get the views of a parent smartobject
    /// </summary>
    private string GetSmartObjectViews(string treeIndent, string parentID, string smartObjectID, string pageType)
    {
        string retStr = "";
        try
        {
            SourceCode.WorkSpace.Web.PageFramework.PageFramework PageFrm = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
            SourceCode.WorkSpace.Web.SmartObjectFramework.SmartObjectFramework SOfrm = new SourceCode.WorkSpace.Web.SmartObjectFramework.SmartObjectFramework();
            XmlDocument catObjDoc = new XmlDocument();
            // The views document comes from the SmartObject framework, not the category server, so
            // no connection is opened here.
            catObjDoc = SOfrm.GetCategoryViews(smartObjectID);
            string soID = smartObjectID;

            int int_treeIndent = int.Parse(treeIndent);
            // Unlike categories, this drops the extra indent/10 term: indent 40 gives 22 + 16 =
            // 38, so childNameWidth is 62.
            decimal objectWidth = 22 + int.Parse(treeIndent) / 10 * 4;

            int numberIndent = int_treeIndent + imageIndent;
            XsltArgumentList arguments = new XsltArgumentList();
            arguments.AddParam("imgIndent", "", treeIndent);
            arguments.AddParam("catIndent", "", numberIndent);
            arguments.AddParam("imgIncrement", "", imageIndent);
            arguments.AddParam("nameIncrement", "", increaseIndent);
            arguments.AddParam("callType", "", "views");
            arguments.AddParam("childNameWidth", "", 100 - objectWidth);
            // parentCat carries the object id, so the stylesheet ties the views to the object
            // node.
            arguments.AddParam("parentCat", "", smartObjectID);
            arguments.AddParam("PageType", "", pageType);
            arguments.AddParam("imagePath", "", imagePath);
            arguments.AddParam("treeID", "", treeID);
            arguments.AddParam("loadViews", "", loadViews);
            arguments.AddParam("loadObjects", "", loadObjects);
            arguments.AddParam("treeType", "", treeType);
            retStr = WriteXslToString(catObjDoc, arguments);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "GetSmartObjectViews", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        // Response is "objectId|markup", or the object id followed by a packed error.
        return smartObjectID + "|" + retStr;
    }//end GetSmartObjectViews

    #endregion

    #region Create/Delete/Update Category Methods

    /// <summary>
    /// method for creating a category
    /// </summary>
    private string CreateCategory(string catDisplayName, string catDescription, string parentID, string treeIndent)
    {
        string retStr = "";
        string retBool = "";
        string catSystems = "";

        // Same system choice as the other handlers: the session user for private trees, catSystem
        // otherwise.
        if (treeType != "privateTree")
        {
            catSystems = catSystem;
        }
        else
        {
            catSystems = Session["_globalUser"].ToString();
        }
        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            SourceCode.WorkSpace.Web.PageFramework.PageFramework PageFrm = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();

            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            // Parsed before any category is built, so a bad parent id fails without touching the
            // server.
            int catID = int.Parse(parentID);
            SourceCode.Categories.Client.CategoryManager catMan = null;
            SourceCode.Categories.Client.Category cat = null;
            catMan = cs.GetCategoryManager(catSystems, false);
            cat = catMan.NewCategory();
            cat.Metadata.DisplayName = catDisplayName;
            cat.Metadata.Description = catDescription;
            // The internal name is the display name with spaces replaced, e.g. "Sales Reports"
            // becomes "Sales_Reports".
            cat.Name = createNameFromDisplay(catDisplayName);
            // A parent id that is not found passes null to SetParentCategory.
            cat.SetParentCategory(catMan.Categories.GetCategoryById(catID));

            // Only a false result leads to AddCategory; a true result skips the insert, and that
            // value goes back to the client.
            bool valExists = cs.ValidateCategory(cat, catDisplayName);
            if (!valExists)
            {
                cs.AddCategory(cat);
            }

            XmlDocument populateTreeXml = new XmlDocument();
            // Wraps the first child of the category XML in a <categories> element, the document
            // shape the stylesheet is also given elsewhere.
            populateTreeXml.AppendChild(populateTreeXml.CreateElement("categories"));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(cat.ToXml(true));
            populateTreeXml.DocumentElement.AppendChild(populateTreeXml.ImportNode(xmlDoc.DocumentElement.FirstChild, true));
            cs.Connection.Close();
            cs.Connection.Dispose();

            int int_treeIndent = int.Parse(treeIndent);
            // Same width formula as GetCatChildren: indent 20 gives 20 + 8 + 2 = 30.
            decimal objectWidth = 20 + int.Parse(treeIndent) / 10 * 4 + int.Parse(treeIndent) / 10;

            int numberIndent = int_treeIndent + imageIndent;
            XsltArgumentList arguments = new XsltArgumentList();
            arguments.AddParam("imgIndent", "", treeIndent);
            arguments.AddParam("catIndent", "", numberIndent);
            arguments.AddParam("imgIncrement", "", imageIndent);
            arguments.AddParam("nameIncrement", "", increaseIndent);
            arguments.AddParam("callType", "", "children");
            arguments.AddParam("childNameWidth", "", 100 - objectWidth);
            arguments.AddParam("parentCat", "", parentID);
            arguments.AddParam("loc_expandCat", "", Resources.SmartObjects.expandCatAlt);
            arguments.AddParam("loc_collapseCat", "", Resources.SmartObjects.collapseCatAlt);
            arguments.AddParam("loc_selectSO", "", Resources.SmartObjects.selectSOAlt);
            arguments.AddParam("imagePath", "", imagePath);
            retStr = WriteXslToString(populateTreeXml, arguments);

            // Sent as "True" or "False" via bool.ToString.
            retBool = valExists.ToString();

        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "CreateCategory", ex.Message, Logging.LogType.Error);
            retBool = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }
        return retBool;
    }//end CreateCategory

    /// <summary>
    /// method for deleting a category
    /// </summary>
    private string DeleteCategory(string catID)
    {
        string retStr = "";
        string catSystems = "";

        if (treeType != "privateTree")
        {
            catSystems = catSystem;
        }
        else
        {
            catSystems = Session["_globalUser"].ToString();
        }

        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            int int_catID = int.Parse(catID);
            SourceCode.Categories.Client.CategoryManager catMan = null;
            SourceCode.Categories.Client.Category cat = null;
            SourceCode.Categories.Client.Category parentCat = null;
            catMan = cs.GetCategoryManager(catSystems, false);
            // An unknown id leaves cat null, so cat.IsRoot throws and the caller gets a packed
            // error.
            cat = catMan.Categories.GetCategoryById(int_catID);
            parentCat = catMan.RootCategory;
            if (!cat.IsRoot)
            {
                // The root's id is passed along with the category being deleted.
                cs.DeleteCategory(cat, parentCat.Id);
            }
            else
            {
                // Returning from inside try still runs the finally block, so the server object is
                // disposed.
                return "RootCat";
            }
            cs.Connection.Close();
            cs.Connection.Dispose();
            // Format is "id-parentId", e.g. "12-5", so the client can remove the node and refresh
            // its parent.
            retStr = cat.Id + "-" + cat.ParentCatId;
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageCategory_Ajax", "DeleteCategory", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }
        return retStr;
    }//end DeleteCategory

    /// <summary>
    /// method for updating a categories display name
    /// </summary>
    private string UpdateCategoryDisplayName(string catID, string catDisplayName, string treeID)
    {
        string retStr = "";

        string catSystems = "";

        if (treeType != "privateTree")
        {
            catSystems = catSystem;
        }
        else
        {
            catSystems = Session["_globalUser"].ToString();
        }

        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            int int_catID = int.Parse(catID);
            SourceCode.Categories.Client.CategoryManager catMan = null;
            SourceCode.Categories.Client.Category cat = null;
            catMan = cs.GetCategoryManager(catSystems, false);
            cat = catMan.Categories.GetCategoryById(int_catID);

            // The root cannot be renamed; this check runs before any change is made.
            if (cat.IsRoot)
            {
                return "Error";
            }
            // The new name is set on the in-memory copy first so ValidateCategory can check it;
            // nothing is saved when the check fails.
            cat.Metadata.DisplayName = catDisplayName;

            bool valExists = cs.ValidateCategory(cat, catDisplayName);
            if (!valExists)
            {
                cs.UpdateCategory(cat);
            }
            else
            {
                return "Error2";
            }

            cs.Connection.Close();
            cs.Connection.Dispose();
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "DeleteCategory", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }

        // Stays "" on success; the client tells success apart from the "Error" strings and packed
        // errors returned on other paths.
        return retStr;
    }//end UpdateCategoryDisplayName

    /// <summary>
    /// method for deleting a smartObject
    /// </summary>
    private string deleteSO(string soGuid)
    {
        string retStr = "";
        string catSystems;
        SourceCode.SmartObjects.Management.SmartObjectManagementServer sm = null;
        SourceCode.Categories.Client.CategoryServer cs = null;

        try
        {
            sm = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            sm.CreateConnection();
            sm.Connection.Open(ConnectionClass.GetConnectionString());
            // The Guid constructor throws FormatException on malformed text, before anything is
            // deleted.
            Guid soGuids = new Guid(soGuid);
            // Deleting the object comes first; if it throws, the category entry below is left
            // untouched.
            sm.DeleteSmartObject(soGuids, true);
            sm.Connection.Close();

            if (treeType != "privateTree")
            {
                catSystems = catSystem;
            }
            else
            {
                catSystems = Session["_globalUser"].ToString();
            }

            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            // Category entries are removed by the object's guid and the SmartObject data type, not
            // through a category manager.
            cs.DeleteCategoryData(soGuid, SourceCode.Categories.Client.CategoryServer.dataType.SmartObject);
            cs.Connection.Close();
            cs.Connection.Dispose();
            // Echoes the guid so the client can remove the matching node.
            retStr = soGuid;
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "deleteSO", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(sm);
            ConnectionClass.DisposeOfBaseApi(cs);
        }
        return retStr;
    }//end deleteSO

    private string deleteObject(string objID, string categoryID)
    {
        string retStr = "";
        string catSystems = "";

        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            if (treeType != "privateTree")
            {
                catSystems = catSystem;
            }
            else
            {
                catSystems = Session["_globalUser"].ToString();
            }
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            SourceCode.Categories.Client.CategoryManager catMan = null;
            catMan = cs.GetCategoryManager(catSystems, true);

            SourceCode.Categories.Client.Category category = null;
            category = catMan.Categories.GetCategoryById(Int32.Parse(categoryID));
            // DataList is looked up by the object id as a key within the given category only.
            SourceCode.Categories.Client.CategoryData categoryData = category.DataList[objID.ToString()];

            cs.DeleteCategoryData(categoryData);
            cs.Connection.Close();
            cs.Connection.Dispose();
            // Returns the category id so the client can refresh that node.
            retStr = categoryID;
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "deleteObject", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }
        return retStr;
    }//end deleteObject

    #endregion

    #region Move SO Methods

    /// <summary>
    /// method for moving a SmartObject to a Different Category
    /// </summary>
    private void ChangeSOCategory(string soGuid, string catIDText, string oldCatIDText)
    {
        string catSystems;
        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            if (treeType != "privateTree")
            {
                catSystems = catSystem;
            }
            else
            {
                catSystems = Session["_globalUser"].ToString();
            }
            SourceCode.WorkSpace.Web.PageFramework.PageFramework PageFrm = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
            // Both ids are parsed before connecting; a parse failure is logged and the move is
            // skipped.
            int new_catID = int.Parse(catIDText);
            int old_catID = int.Parse(oldCatIDText);
            cs = new SourceCode.Categories.Client.CategoryServer();

            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            SourceCode.Categories.Client.CategoryManager catMan;
            catMan = cs.GetCategoryManager(catSystems, true);

            SourceCode.Categories.Client.Category catNew;
            catNew = catMan.Categories.GetCategoryById(new_catID);

            SourceCode.Categories.Client.Category catOld;
            catOld = catMan.Categories.GetCategoryById(old_catID);

            // Guards against filing the same object twice in the target category.
            _objectExists = cs.FindCategoryData(catNew, soGuid);

            if (!_objectExists)
            {
                // Moves the entry: the target category is updated with the data item taken from
                // the old category's list.
                cs.UpdateCategoryData(catNew, catOld.DataList[soGuid]);
            }

            cs.Connection.Close();
            cs.Connection.Dispose();
        }
        catch (Exception ex)
        {
            // Failures are only logged; the caller receives no error and still renders the target
            // category.
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageCategory_Ajax", "ChangeSOCategory", ex.Message, Logging.LogType.Error);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }
    }//end ChangeSOCategory

    #endregion

    #region Add To Favorites Methods

    /// <summary>
    /// method for adding an object to a category of the user's favorites
    /// </summary>
    private string AddObjectDataToFavorites(string catId, string objectID, string objectName)
    {
        string retStr = "";
        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            SourceCode.Categories.Client.CategoryManager catMan = new SourceCode.Categories.Client.CategoryManager();
            // Favorites always live in the session user's own category system.
            catMan = cs.GetCategoryManager(Session["_globalUser"].ToString(), false);

            SourceCode.Categories.Client.Category category = null;
            category = catMan.Categories.GetCategoryById(Int32.Parse(catId));

            // The returned flag goes back to the client as "catId|True" or "catId|False".
            bool exists = cs.AddCategoryDataToSystem(Int32.Parse(catId), objectID, objectName, true);

            retStr = catId + "|" + exists.ToString();
            cs.Connection.Close();
            cs.Connection.Dispose();
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "GetCatPrivateTreeRoot", ex.Message, Logging.LogType.Error);
            retStr = packException("System exception", "Categories", ex.Message.ToString());
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }
        return retStr;

    }//AddObjectDataToFavorites

    #endregion

    #region Utilities

    /// <summary>
    /// method for building the right category xml
    /// </summary>
    private XmlDocument BuildNewCategoryTreeXml(string catId, string pageType, bool catRoot, string catSystems)
    {
        // Returned even if loading fails, so callers may get an empty document instead of an
        // exception.
        XmlDocument catObjDoc = new XmlDocument();

        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            SourceCode.Categories.Client.CategoryManager catMan = null;
            SourceCode.Categories.Client.Category cat = null;
            catMan = cs.GetCategoryManager(catSystems, true);
            //used to handle the retrieval of the root cat
            if (catId == null || catId == "")
            {
                cat = catMan.RootCategory;
            }
            else
            {
                cat = catMan.Categories.GetCategoryById(Int32.Parse(catId));
            }
            if (!catRoot)
            {
                // Child view: the category's data document, with Event entries filtered by
                // RemoveStudioOwnedMailEvents for EventBusLandingPage.
                catObjDoc = cs.GetCategoryData(cat, dataTypes);
                RemoveStudioOwnedMailEvents(pageType, ref catObjDoc, cat);
            }
            else
            {
                catObjDoc = cat.ToXmlDocument(true);
                // Finds the requested category node by its id attribute and marks it open so the
                // stylesheet renders it expanded.
                XmlNode rootNode = catObjDoc.SelectSingleNode("//category[@id='" + catId + "']");
                rootNode.Attributes.Append(catObjDoc.CreateAttribute("open"));
                rootNode.Attributes["open"].Value = "true";
                // Every direct child element of the data document is appended, in order, as a
                // child of the opened node.
                XmlNodeList nodelstCatObjDoc = cs.GetCategoryData(cat, dataTypes).DocumentElement.SelectNodes("*");
                for (int x = 0; x < nodelstCatObjDoc.Count; x++)
                {
                    // Appending through InnerXml reparses the node's content on each pass, which
                    // keeps the children in their original order.
                    rootNode.InnerXml = rootNode.InnerXml + nodelstCatObjDoc[x].OuterXml;
                }
            }
            cs.Connection.Close();
            cs.Connection.Dispose();
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed; the caller renders whatever document was built
            // before the failure.
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "BuildNewCategoryTreeXml", ex.Message, Logging.LogType.Error);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(cs);
        }

        return catObjDoc;

    }//end BuildNewCategoryTreeXml

    /// <summary>
    /// Only changes the document when pageType is "EventBusLandingPage"; any other page type
    /// returns it unchanged. Exceptions are not caught here and pass to the caller.
    /// </summary>
    private void RemoveStudioOwnedMailEvents(string pageType, ref XmlDocument catObjDoc, SourceCode.Categories.Client.Category cat)
    {
        if (pageType == "EventBusLandingPage")
        {
            string eventBusIds = EventBusUtils.BuildEventBusIds(cat);
            SourceCode.EventBus.ClientAPI.Client client = new SourceCode.EventBus.ClientAPI.Client();
            
            try
            {
                client.CreateConnection();
                // Server and port come from the EventBusServer and EventBusServerPort app
                // settings; uint.Parse throws if the port setting is missing or not a number.
                client.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));
                
                string result = client.GetCustomEventsWithIDs(eventBusIds, "");
                XmlDocument eventsDoc = new XmlDocument();
                eventsDoc.LoadXml(result);
                // Count is read once before any removal, and nodes are taken by index from that
                // list, so removing nodes does not change the iteration.
                XmlNodeList dataNodes = catObjDoc.SelectNodes("/categories/objects/object");
                int dataNodeCount = dataNodes.Count;
                for (int i = 0; i < dataNodeCount; i++)
                {
                    XmlNode dataNode = dataNodes[i];
                    // Only entries whose datatype attribute matches the Event data type are
                    // checked; every other object is kept.
                    if (dataNode.Attributes["datatype"] != null && dataNode.Attributes["datatype"].Value == SourceCode.Categories.Client.CategoryServer.dataType.Event.ToString())
                    {
                        bool found = false;
                        foreach (XmlNode eventNode in eventsDoc.SelectNodes("data/item"))
                        {
                            // Compares the entry's dataId with each returned item id; an Event
                            // entry is kept only when some id matches.
                            if (dataNode.Attributes["dataId"].Value == eventNode.Attributes["id"].Value)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            dataNode.ParentNode.RemoveChild(dataNode);
                    }
                }
            }
            finally
            {
                // Disposes the client even when the request or XML parsing fails.
                ConnectionClass.DisposeOfBaseApi(client);
            }
        }
    }

    #endregion

    #region XML and XSL Methods

    /// <summary>
    /// method for taking an xmldoc which contains category info and
    ///	performs the necessary transformation as well as managing the parameters passed into it
    /// </summary>
    private string WriteXslToString(XmlDocument xdoc, XsltArgumentList arguments)
    {
        StringBuilder sb = new StringBuilder();
        XslCompiledTransform xtCatObj = new XslCompiledTransform();
        try
        {
            // Loads the precompiled stylesheet type RenderCatTree on every call; the parameters in
            // the argument list must match the names it declares.
            xtCatObj.Load(typeof(SourceCode.WorkSpace.Web.Xslt.RenderCatTree));
            StringWriter writer = new StringWriter(sb);
            xtCatObj.Transform(xdoc, arguments, writer);
            writer.Flush();
        }
        catch (Exception ex)
        {
            // Only logged, so a failed transform returns whatever output was written before the
            // failure, possibly an empty string.
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Category_Ajax", "WriteXslToString", ex.Message, Logging.LogType.Error);
        }

        // The output is cleaned before returning so the client receives markup on one line.
        return CleanUpXMLString(sb.ToString());
    }//end WriteXslToString

    /// <summary>
    /// method for taking exception information and nicely packs it into a code readable string
    /// if you need to add anymore pieces to this string you must add them to the 
    /// strings built into the xsl stylesheets as well.
    /// </summary>
    private string packException(string exTitle, string exType, string exMessage)
    {
        string retStr = "";
        //first element needs to be the [pageexceptionthrown] string
        retStr = "[pageexceptionthrown]";
        // Fields are joined with "~|~", e.g. "[pageexceptionthrown]~|~System
        // exception~|~Categories~|~Input string was not in a correct format.".
        retStr = retStr + "~|~" + exTitle;
        retStr = retStr + "~|~" + exType;
        retStr = retStr + "~|~" + exMessage;
        return retStr;
    }//end packException
    private string createNameFromDisplay(string displayName)
    {
        // Only spaces are replaced; other characters pass through unchanged.
        return displayName.Replace(' ', '_');

    }

    private string EditReportValidate(int reportId)
    {
        // Has no try block, so failures reach the catch in Page_Load and come back as a packed
        // error.
        Reporting.ReportWizard RWiz = new Reporting.ReportWizard();
        string retStr = RWiz.getReportPath(reportId);
        return retStr;
    }

    private string CleanUpXMLString(string input)
    {
        // Removes raw carriage returns, line feeds and tabs, then the msxsl namespace declaration,
        // and then their character-reference forms.
        input = input.Replace("\r", "").Replace("\n", "").Replace("\t", "");
        input = input.Replace("xmlns:msxsl=\"urn:schemas-microsoft-com:xslt\"", "");
        input = input.Replace("&#x9;", "").Replace("&#xA;", "").Replace("&#xD;", "");
        return input;
    }

    #endregion XML and XSL Methods

    #region User Preference Methods
    /// <summary>
    /// method for building the right category xml
    /// </summary>
    private XmlDocument GetPersistedTreeXml(string objID)
    {
        SourceCode.Categories.Client.CategoryServer cs = null;
        try
        {
            cs = new SourceCode.Categories.Client.CategoryServer();
            cs.CreateConnection();
            cs.Connection.Open(ConnectionClass.GetConnectionString());
            // Always reads catSystem, so this only rebuilds shared trees, matching the check that
            // the persisted tree is not "privateTree".
            SourceCode.Categories.Client.CategoryManager catMan = cs.GetCategoryManager(catSystem, true);
            SourceCode.Categories.Client.Category cat = catMan.Categories.GetCategoryById(Int32.Parse(objID));
            System.Collections.Generic.List<string> catIDList = new System.Collections.Generic.List<string>(0);
            catIDList.Add(objID);
            SourceCode.Categories.Client.Category tempCat = cat;
            // Walks up through ParentCategory, collecting ids from the target to the root, e.g.
            // target 7 under 3 under root 1 gives [7, 3, 1].
            while (tempCat.ParentCategory != null)
            {
                catIDList.Add(tempCat.ParentCategory.Id.ToString());
                tempCat = catMan.Categories.GetCategoryById(tempCat.ParentCategory.Id);
            }
            // Reversed to root first, e.g. [1, 3, 7], so each parent node is in the document
            // before its child is searched for.
            catIDList.Reverse();

            XmlDocument xdoc = new XmlDocument();
            XmlNode xRootNode = null;
            XmlDocument xNewCats = null;
            XmlNodeList catDataList = null;

            for (int count = 0; count < catIDList.Count; count++)
            {
                cat = catMan.Categories.GetCategoryById(Int32.Parse(catIDList[count]));
                if (cat.IsRoot)
                {
                    // The root iteration creates the document; later ids are found inside it
                    // because the previous iteration appended their parent's child categories.
                    xdoc = cat.ToXmlDocument(true);
                    xRootNode = xdoc.DocumentElement.FirstChild;
                }
                else
                {
                    // If an id on the path is not in the document, this returns null and the next
                    // line throws; the exception reaches the catch in GetCatGenericRootLoad.
                    xRootNode = xdoc.SelectSingleNode("//category[@id='" + catIDList[count] + "']");
                }

                xRootNode.Attributes.Append(xdoc.CreateAttribute("open"));
                xRootNode.Attributes["open"].Value = "true";
                // Each category on the path gets its data filtered by RemoveStudioOwnedMailEvents
                // using the page type stored in _pageType.
                xNewCats = cs.GetCategoryData(cat, dataTypes);

                RemoveStudioOwnedMailEvents(_pageType, ref xNewCats, cat);

                // With loadObjects set, every child element is added; otherwise only category
                // elements, so objects appear on the path only when requested.
                if (loadObjects)
                    catDataList = xNewCats.DocumentElement.SelectNodes("*");
                else
                    catDataList = xNewCats.DocumentElement.SelectNodes("category");

                if (catDataList.Count > 0)
                {
                    for (int i = 0; i < catDataList.Count; i++)
                    {
                        // Appended after the existing content, which keeps the previous
                        // iterations' nodes in place for the next SelectSingleNode lookup.
                        xRootNode.InnerXml = xRootNode.InnerXml + catDataList[i].OuterXml;
                    }                    
                }
            }
            cs.Connection.Close();
            cs.Connection.Dispose();
            return xdoc;
        }
        finally
        {
            // There is no catch here, so errors go to the caller after the server object is
            // disposed.
            ConnectionClass.DisposeOfBaseApi(cs);
        }

    }//end GetPersistedTreeXml

    #endregion

}//end Categories_Category_AJAX
