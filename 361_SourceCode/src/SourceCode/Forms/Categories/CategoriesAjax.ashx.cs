/*
 * Serves an XML endpoint for a category tree. It reads its inputs from the form body on POST or
 * from the query string otherwise, then works out which category system to use and gets a category
 * manager for it. It then runs one action chosen by the "action" parameter: new, rename, delete,
 * contextmenu, getpath, or a tree load by default. Each action leaves its result in one
 * XmlDocument, which is checked, given a subtype attribute on View objects, sorted through an XSLT
 * file and written out as text/xml. Any exception replaces the content with an error document and
 * is logged, and the service clients are cleaned up in the finally block, which also writes the
 * response.
 */
using SourceCode.Categories.Client;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.Claims.Web;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Categories
{
    /// <summary>
    /// The handler reports itself as not reusable, so each request gets a new instance and the
    /// fields below never carry state from one request into the next.
    /// </summary>
    [ValidateAntiXSRFToken]
    public class CategoriesAjax : IHttpHandler
    {
        /// <summary>
        /// Category service client, created in ProcessRequest and handed to cleanup in its finally
        /// block. Both RemoveObject overloads use it, so they only work once ProcessRequest has set
        /// it.
        /// </summary>
        private CategoryServer _catService;
        /// <summary>
        /// Manager for the resolved category system; every lookup of a category by id in this class
        /// goes through it.
        /// </summary>
        private CategoryManager _catManager;
        /// <summary>
        /// Forms manager, created only after an action has produced a document, to look up View
        /// details; it is still null if an earlier step throws.
        /// </summary>
        private FormsManager _wsManager;

        public void ProcessRequest(HttpContext context)
        {
            // Defaults used when a parameter is absent: system 0, category 0, no data type filter,
            // and neither children nor objects loaded.
            var systemID = 0;
            var catID = 0;
            var dataType = "";
            var dataTypes = new string[0];
            var loadchildren = false;
            var loadobjects = false;
            var resourceDoc = new XmlDocument();

            try
            {
                // POST reads the form body and any other method reads the query string, the same
                // split GetHttpParameter makes.
                if (context.Request.HttpMethod == "POST")
                {
                    // int.Parse and bool.Parse throw on a malformed value, and such a throw ends
                    // in the catch block as an error document. For catid an empty string also
                    // counts as 0, while for systemid only a missing value does.
                    systemID = context.Request.Form["systemid"] != null ? int.Parse(context.Request.Form["systemid"]) : 0;
                    catID = context.Request.Form["catid"] != null
                        && context.Request.Form["catid"] != ""
                            ? int.Parse(context.Request.Form["catid"])
                            : 0;
                    dataType = context.Request.Form["datatype"] != null ? context.Request.Form["datatype"] : "";
                    loadchildren = context.Request.Form["loadchildren"] != null ? bool.Parse(context.Request.Form["loadchildren"]) : false;
                    loadobjects = context.Request.Form["loadobjects"] != null ? bool.Parse(context.Request.Form["loadobjects"]) : false;
                }
                else
                {
                    // Same reads as the POST branch, taken from the query string.
                    systemID = context.Request.QueryString["systemid"] != null ? int.Parse(context.Request.QueryString["systemid"]) : 0;
                    catID = context.Request.QueryString["catid"] != null
                        && context.Request.QueryString["catid"] != ""
                            ? int.Parse(context.Request.QueryString["catid"])
                            : 0;
                    dataType = context.Request.QueryString["datatype"] != null ? context.Request.QueryString["datatype"] : "";
                    loadchildren = context.Request.QueryString["loadchildren"] != null ? bool.Parse(context.Request.QueryString["loadchildren"]) : false;
                    loadobjects = context.Request.QueryString["loadobjects"] != null ? bool.Parse(context.Request.QueryString["loadobjects"]) : false;
                }

                //set ObjectType Filter
                if (GetHttpParameter(context, "datatype").Trim() != "")
                {
                    // A comma list becomes the filter set. For example, "View,Form" gives two
                    // entries and clears dataType, while "View" gives one entry and sets dataType
                    // to it. Empty entries are dropped, so "View," still counts as one.
                    dataTypes = GetHttpParameter(context, "datatype").Trim().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    if (dataTypes.Length == 1)
                    {
                        dataType = dataTypes[0];
                    }

                    if (dataTypes.Length > 1)
                    {
                        dataType = "";
                    }
                }



                //check for system condition - if /0/ try looking it up
                _catService = ConnectionClass.GetCategoryClient();

                // A private request from a signed-in user replaces any supplied systemid with the
                // system tied to the current user.
                if (GetHttpParameter(context, "private").Trim().ToLower() == "true" && context.User.Identity.IsAuthenticated)
                {
                    systemID = _catService.GetCategorySystemId(ConnectionClass.GetCurrentUser());
                }

                // The system name is used only when no system id has been found so far, so an
                // explicit systemid or a private lookup takes precedence over it.
                if (systemID == 0 && GetHttpParameter(context, "systemname").Trim() != "")
                {
                    systemID = _catService.GetCategorySystemId(GetHttpParameter(context, "systemname").Trim());
                }

                //get new Manager instance based on system id
                if (loadobjects)
                {
                    // The manager's second argument follows the loadobjects flag.
                    _catManager = _catService.GetCategoryManager(systemID, true);
                }
                else
                {
                    _catManager = _catService.GetCategoryManager(systemID, false);
                }

                //perform the action supplied
                var action = GetHttpParameter(context, "action").Trim();

                // Every branch must leave resourceDoc with a root element. A branch that leaves it
                // empty reaches the check after the switch and ends as an error document.
                switch (action)
                {
                    // Here catid is parsed from the raw parameter, so a missing or empty value
                    // throws and yields an error document. The new category's internal name is its
                    // display name with spaces turned into underscores, so "Sales Forms" becomes
                    // "Sales_Forms".
                    case "new":
                        //create a new category
                        var parent = _catManager.Categories.GetCategoryById(int.Parse(GetHttpParameter(context, "catid")));
                        var newCat = _catManager.NewCategory();

                        newCat.Metadata.DisplayName = GetHttpParameter(context, "name").Trim();
                        newCat.Metadata.Description = GetHttpParameter(context, "desc").Trim();
                        newCat.SetParentCategory(parent);
                        newCat.Name = newCat.Metadata.DisplayName.Replace(" ", "_");

                        // A true result is treated as a name clash, in which case nothing is
                        // added.
                        if (_catService.ValidateCategory(newCat, newCat.Metadata.DisplayName))
                        {
                            //category with that name already exists
                            XmlHelper.LoadXmlDocument(resourceDoc, "<Error><Title>" + Resources.CommonActions.ErrorText + "</Title><Message>" + Resources.Categories.CategoryCreationErrorText + Resources.Categories.DuplicateNameErrorText + "</Message></Error>");
                        }
                        else
                        {
                            // After adding, the parent's data is returned so the client can redraw
                            // the list that now holds the new category. The type filter applies
                            // only when objects are loaded.
                            _catService.AddCategory(newCat);

                            //return the parent category data, filtered by data type when loading objects
                            if (!loadobjects)
                            {
                                resourceDoc = _catService.GetCategoryData(parent, "");
                            }
                            else
                            {
                                resourceDoc = _catService.GetCategoryData(parent, dataType);
                            }
                        }
                        break;
                    case "rename":
                        //rename an existing category
                        var rename = _catManager.Categories.GetCategoryById(int.Parse(GetHttpParameter(context, "catid")));
                        // The root category can be neither renamed nor deleted, matching the menu
                        // built in the contextmenu case.
                        if (rename.IsRoot)
                        {
                            XmlHelper.LoadXmlDocument(resourceDoc, "<Error><Title>" + Resources.CommonActions.ErrorText + "</Title><Message>" + Resources.Categories.RootCategoryErrorText + "</Message></Error>");
                        }
                        else
                        {
                            // The name is changed on the loaded object before validation. When
                            // validation reports a clash, no update is sent and the response is an
                            // error.
                            rename.Metadata.DisplayName = GetHttpParameter(context, "name").Trim();
                            rename.Name = rename.Metadata.DisplayName.Replace(" ", "_");

                            if (!_catService.ValidateCategory(rename, rename.Metadata.DisplayName))
                            {
                                _catService.UpdateCategory(rename);
                                // Unlike new and delete, rename returns the renamed category
                                // itself rather than its parent.
                                resourceDoc = rename.ToXmlDocument(true);

                            }
                            else
                            {
                                //category with that name already exists
                                XmlHelper.LoadXmlDocument(resourceDoc, "<Error><Title>" + Resources.CommonActions.ErrorText + "</Title><Message>" + Resources.Categories.RenameErrorText + Resources.Categories.DuplicateNameErrorText + "</Message></Error>");
                            }
                        }
                        break;
                    case "delete":
                        //determine if a data type is also supplied, and remove that data, otherwise remove the category
                        if (GetHttpParameter(context, "data") != "" && GetHttpParameter(context, "catid") != "")
                        {
                            var categoryObject = _catManager.Categories.GetCategoryById(int.Parse(GetHttpParameter(context, "catid")));
                            _catService.DeleteCategoryData(categoryObject.DataList[GetHttpParameter(context, "data")]);
                            resourceDoc = _catService.GetCategoryData(categoryObject, GetHttpParameter(context, "datatype"));
                        }
                        else
                        {
                            if (GetHttpParameter(context, "catid") != "" && GetHttpParameter(context, "data") == "")
                            {
                                var deleteCategory = _catManager.Categories.GetCategoryById(int.Parse(GetHttpParameter(context, "catid")));
                                // The parent is read before the delete so its refreshed listing
                                // can be returned afterwards.
                                var deleteCategoryParent = deleteCategory.ParentCategory;

                                if (deleteCategory.IsRoot)
                                {
                                    XmlHelper.LoadXmlDocument(resourceDoc, "<Error><Title>" + Resources.CommonActions.ErrorText + "</Title><Message>" + Resources.Categories.RootCategoryErrorText + "</Message></Error>");
                                }
                                else
                                {
                                    // The root category id is passed along with the category being
                                    // deleted.
                                    _catService.DeleteCategory(deleteCategory, _catManager.RootCategory.Id);
                                    if (!loadobjects)
                                    {
                                        resourceDoc = _catService.GetCategoryData(deleteCategoryParent, "");
                                    }
                                    else
                                    {
                                        resourceDoc = _catService.GetCategoryData(deleteCategoryParent, dataType);
                                    }
                                }
                            }
                        }
                        break;
                    case "contextmenu":
                        //display the context menu depending on where it was called
                        var selectedCategory = _catManager.Categories.GetCategoryById(catID);
                        var sb = new StringBuilder();
                        using (XmlWriter xw = XmlHelper.CreateXmlWriter(sb))
                        {
                            xw.WriteStartElement("contextmenu");
                            xw.WriteStartElement("item");
                            xw.WriteAttributeString("action", "new");
                            xw.WriteAttributeString("icon", "add");
                            xw.WriteAttributeString("text", Resources.CommonActions.NewObjectTextCategorySingular);
                            xw.WriteEndElement();
                            // New and refresh are always offered; rename and delete are offered
                            // only for a non-root category.
                            if (!selectedCategory.IsRoot)
                            {
                                xw.WriteStartElement("item");
                                xw.WriteAttributeString("action", "rename");
                                xw.WriteAttributeString("icon", "rename");
                                xw.WriteAttributeString("text", Resources.CommonActions.RenameObjectTextCategorySingular);
                                xw.WriteEndElement();
                                xw.WriteStartElement("item");
                                xw.WriteAttributeString("action", "delete");
                                xw.WriteAttributeString("icon", "delete");
                                xw.WriteAttributeString("text", Resources.CommonActions.DeleteObjectTextCategorySingular);
                                xw.WriteEndElement();
                            }
                            xw.WriteStartElement("item");
                            xw.WriteAttributeString("action", "refresh");
                            xw.WriteAttributeString("icon", "refresh");
                            xw.WriteAttributeString("text", Resources.CommonActions.RefreshObjectTextCategorySingular);
                            xw.WriteEndElement();
                            xw.WriteEndElement();
                        }

                        // The menu is written as a string and then loaded into resourceDoc, so it
                        // goes through the same post-processing as every other result.
                        XmlHelper.LoadXmlDocument(resourceDoc, sb.ToString());
                        break;
                    case "getpath":
                        //pass back the path to the category
                        XmlHelper.LoadXmlDocument(resourceDoc, GetPathXml(_catManager, int.Parse(GetHttpParameter(context, "catid"))));
                        break;
                    default:
                        //assume no action is provided and force a category load
                        var requestedCategory = _catManager.RootCategory;

                        // With persisted state, the tree is rebuilt from the root down to one
                        // target category, and every category on the way is marked open. The
                        // target is chosen in this order: catid, then the category holding objid,
                        // then the category found at a slash-separated path, and otherwise the
                        // root.
                        if (GetHttpParameter(context, "persisted") == "true")
                        {
                            //state has been persisted - load tree with expanded nodes and selected value if applicable
                            var pathingArray = new List<int>(0);
                            XmlNode prevNode = null;
                            XmlNodeList nodeset = null;

                            if (GetHttpParameter(context, "catid") != "")
                            {
                                requestedCategory = _catManager.Categories.GetCategoryById(int.Parse(GetHttpParameter(context, "catid")));
                            }
                            else
                            {
                                if (GetHttpParameter(context, "objid") != "")
                                {
                                    //find category containing provided data id
                                    var objectCatId = _catService.GetCategoryDataById(GetHttpParameter(context, "objid"), dataType);
                                    requestedCategory = _catManager.Categories.GetCategoryById(objectCatId);
                                }
                                else
                                {
                                    if (GetHttpParameter(context, "path") != "")
                                    {
                                        //find category at requested path
                                        var path = GetHttpParameter(context, "path");
                                        var objectCatId = _catService.FindCategoryIdByPathName(_catManager, path, "/", false);
                                        requestedCategory = _catManager.Categories.GetCategoryById(objectCatId);
                                    }
                                }
                            }


                            //add requested category to the path array
                            pathingArray.Add(requestedCategory.Id);

                            //continue to add parent to the array (until root)
                            while (requestedCategory.ParentCategory != null)
                            {
                                // Walks upward collecting ids; for a category 7 under 3 under root
                                // 1, the list becomes [7, 3, 1].
                                pathingArray.Add(requestedCategory.ParentCategory.Id);
                                requestedCategory = _catManager.Categories.GetCategoryById(requestedCategory.ParentCategory.Id);
                            }

                            //reverse the pathing array to get it in correct order
                            pathingArray.Reverse();

                            //loop through path to find children for each node
                            for (var i = 0; i < pathingArray.Count; i++)
                            {
                                // After reversing, the list runs root first, [1, 3, 7], so each
                                // node is already in the document when it is reached. The root's
                                // document is created in the first round, and each later id was
                                // inserted as a child in the round before.
                                requestedCategory = _catManager.Categories.GetCategoryById(pathingArray[i]);

                                //determine if root and load resource data
                                if (requestedCategory.IsRoot)
                                {
                                    // For the root, its own XML becomes the result document, and
                                    // the node to open is the first child of that document's root
                                    // element.
                                    resourceDoc = requestedCategory.ToXmlDocument(true);
                                    prevNode = resourceDoc.DocumentElement.FirstChild;
                                }
                                else
                                {
                                    // Found anywhere in the document by id, since it was inserted
                                    // as a child during the previous iteration.
                                    prevNode = resourceDoc.SelectSingleNode("//category[@id='" + pathingArray[i] + "']");
                                }

                                //add open attribute
                                prevNode.Attributes.Append(resourceDoc.CreateAttribute("open"));
                                prevNode.Attributes["open"].Value = "true";

                                //highlight node
                                if ((GetHttpParameter(context, "catid") != "" && GetHttpParameter(context, "catid") == requestedCategory.Id.ToString())
                                    || (GetHttpParameter(context, "path") != "" && i == pathingArray.Count - 1))
                                {
                                    // A node is marked selected when its id equals catid, or, for
                                    // a path request, when it is the last entry in the list, which
                                    // is the target.
                                    prevNode.Attributes.Append(resourceDoc.CreateAttribute("selected"));
                                    prevNode.Attributes["selected"].Value = "true";
                                }

                                //load children for node
                                nodeset = _catService.GetCategoryData(requestedCategory, "").DocumentElement.SelectNodes("category");
                                if (nodeset != null && nodeset.Count > 0 && prevNode != null)
                                {
                                    for (var ctr = 0; ctr < nodeset.Count; ctr++)
                                    {
                                        prevNode.InnerXml = prevNode.InnerXml + nodeset[ctr].OuterXml;
                                    }
                                }

                                //load objects for category
                                if (loadobjects)
                                {
                                    // Objects are added only when a type filter was given; with no
                                    // datatype, loadobjects adds nothing here.
                                    if (dataType != "" || dataTypes.Length != 0)
                                    {
                                        var objectListNode = prevNode.SelectSingleNode("objects");
                                        if (objectListNode == null)
                                        {
                                            // An existing objects element is reused; otherwise one
                                            // is created under the current node.
                                            objectListNode = prevNode.AppendChild(resourceDoc.CreateElement("objects"));
                                        }

                                        // This iterates the category's own DataList from the
                                        // manager, not the service data fetched above.
                                        foreach (CategoryData categoryData in requestedCategory.DataList)
                                        {
                                            // && binds tighter than ||, so an item is kept when it
                                            // equals the single dataType or appears in dataTypes.
                                            // With datatype "View,Form", dataType is empty, so the
                                            // list alone decides.
                                            if (dataType != "" && dataType == categoryData.DataType.ToString() || dataTypes.Length != 0 && new List<string>(dataTypes).Contains(categoryData.DataType.ToString()))
                                            {
                                                AppendObjectNode(objectListNode, categoryData);
                                            }
                                        }
                                    }
                                }
                            }

                            //select node by id
                            if (GetHttpParameter(context, "objid") != "")
                            {
                                // The objid is encoded as an XPath literal before going into the
                                // query. The comparison is against the lowercased dataId values
                                // written by AppendObjectNode, and only the first match is flagged
                                // as selected.
                                var selectedNode = resourceDoc.SelectSingleNode("//object[@dataId=" + XmlHelper.XPathParameterEncode(GetHttpParameter(context, "objid")) + "]");
                                if (selectedNode != null)
                                {
                                    selectedNode.Attributes.Append(resourceDoc.CreateAttribute("selected"));
                                    selectedNode.Attributes["selected"].Value = "true";
                                }
                            }
                        }
                        else
                        {
                            //non-persisted, only grab requested category as well as objects if applicable
                            if (catID != 0)
                            {
                                // A non-persisted request with a catid returns only that
                                // category's data from the service. Objects are appended under its
                                // document element when a type filter is given.
                                var categoryRequested = _catManager.Categories.GetCategoryById(catID);
                                resourceDoc = _catService.GetCategoryData(categoryRequested, "");

                                //add objects if data type(s) has been provided to narrow list down
                                if (loadobjects && (dataType != "" || dataTypes.Length != 0))
                                {
                                    var objectListNode = resourceDoc.DocumentElement.SelectSingleNode("objects");
                                    if (objectListNode == null)
                                    {
                                        // An objects element already present in the service's data
                                        // is reused rather than duplicated.
                                        objectListNode = resourceDoc.DocumentElement.AppendChild(resourceDoc.CreateElement("objects"));
                                    }

                                    foreach (CategoryData categoryData in categoryRequested.DataList)
                                    {
                                        if (dataType != "" && dataType == categoryData.DataType.ToString() || dataTypes.Length != 0 && new List<string>(dataTypes).Contains(categoryData.DataType.ToString()))
                                        {
                                            AppendObjectNode(objectListNode, categoryData);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //Load the entire folder structure as requested
                                resourceDoc = requestedCategory.ToXmlDocument(true);

                                if (loadobjects || loadchildren)
                                {
                                    // Children and objects are attached to the root's own node,
                                    // found by its id, rather than to the document element.
                                    var resourceNode = resourceDoc.SelectSingleNode("//category[@id='" + requestedCategory.Id + "']");
                                    // Children come from the service's data for the root, copied
                                    // in by appending markup as in the persisted branch.
                                    var nodeset = _catService.GetCategoryData(requestedCategory, "").DocumentElement.SelectNodes("category");
                                    if (nodeset != null && nodeset.Count > 0 && resourceNode != null)
                                    {
                                        for (var ctr = 0; ctr < nodeset.Count; ctr++)
                                        {
                                            resourceNode.InnerXml = resourceNode.InnerXml + nodeset[ctr].OuterXml;
                                        }
                                    }

                                    if (loadobjects)
                                    {
                                        if (dataType != "" || dataTypes.Length != 0)
                                        {
                                            var objectListNode = resourceNode.SelectSingleNode("objects");
                                            if (objectListNode == null)
                                            {
                                                objectListNode = resourceNode.AppendChild(resourceDoc.CreateElement("objects"));
                                            }

                                            foreach (CategoryData categoryData in requestedCategory.DataList)
                                            {
                                                if (dataType != "" && dataType == categoryData.DataType.ToString() || dataTypes.Length != 0 && new List<string>(dataTypes).Contains(categoryData.DataType.ToString()))
                                                {
                                                    AppendObjectNode(objectListNode, categoryData);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }


                // Throwing here sends an empty result, such as the delete case without a catid,
                // into the catch, so the client gets an error document rather than nothing.
                if (resourceDoc == null || resourceDoc.DocumentElement == null || resourceDoc.DocumentElement.OuterXml == null)
                    throw new NullReferenceException();

                //add subtype for all capable view objects
                _wsManager = ConnectionClass.GetFormsManager();

                // The dataId of each View object must parse as a Guid, or the whole request turns
                // into an error. The view's type is added as subtype, and an object whose view is
                // not found is left without one.
                foreach (XmlNode n in resourceDoc.SelectNodes("//object[@datatype='View']"))
                {
                    var viewInfo = _wsManager.GetView(new Guid(n.Attributes["dataId"].Value));
                    if (viewInfo != null)
                    {
                        var subtypeAttr = resourceDoc.CreateAttribute("subtype");
                        subtypeAttr.Value = viewInfo.Type.ToString();
                        n.Attributes.Append(subtypeAttr);
                    }
                }

                //sort the result doc
                resourceDoc = TransformXmlDocument(resourceDoc, HttpContext.Current.Server.MapPath("XSLT/CatObjectsSort.xslt"));
            }
            catch (Exception ex)
            {
                // Loads the error markup into whichever document resourceDoc currently holds, so
                // the finally block has a root element to write, and logs the full exception.
                XmlHelper.LoadXmlDocument(resourceDoc, ExceptionHandler.BuildError(ex, null));
                Logging.Instance.WriteToLog(LoggingCategoryType.Categories, ex.ToString(), LogType.Error);
            }
            finally
            {
                // Both clients are handed to Cleanup even when the failure happened before either
                // was created.
                ConnectionClass.Cleanup((BaseAPI)_catService);
                ConnectionClass.Cleanup((BaseAPI)_wsManager);

                context.Response.ContentType = "text/xml";
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                // Only the root element's markup is written, with no XML declaration. Caching is
                // turned off so each tree state is fetched fresh.
                context.Response.Write(resourceDoc.DocumentElement.OuterXml);
            }
        }

        /// <summary>
        /// Removes an object from the selected category
        /// </summary>
        public void RemoveObject(int systemID, string dataID, string dataType, int catID)
        {
            //remove an object from the current category
            _catManager.Categories.GetCategoryById(catID);
            // The category is found by id, and its DataList is indexed by dataID to get the item
            // to delete.
            CategoryData catData = _catManager.Categories.GetCategoryById(catID).DataList[dataID];
            _catService.DeleteCategoryData(catData);
        }

        /// <summary>
        /// Removes an object from the category it was discovered in
        /// </summary>
        public void RemoveObject(int systemID, string dataID, string dataType)
        {
            // Finds which category holds the data item, then delegates to the four-argument
            // overload with that category's id.
            int catID = _catService.GetCategoryDataById(dataID, dataType);
            Category cat = _catManager.Categories.GetCategoryById(catID);
            RemoveObject(systemID, dataID, dataType, cat.Id);
        }

        /// <summary>
        /// Creates an XMLDocument from the supplied category manager to the supplied categoryID
        /// </summary>
        /// <param name="manager">Category Manager to use</param>
        /// <param name="categoryID">Where the path should end</param>
        /// <returns>Path in Xml format to categoryID</returns>
        public string GetPathXml(CategoryManager manager, int categoryID)
        {
            // Walks from categoryID up to the root, then reverses so the output reads root first.
            // For 7 under 3 under root 1, the result is a path element holding categories 1, 3 and
            // 7 in that order, each with its id, displayname and name.
            var catArray = new List<Category>(0);
            var currentCategory = manager.Categories.GetCategoryById(categoryID);
            catArray.Add(currentCategory);

            //continue to add parent to the array (until root)
            while (currentCategory.ParentCategory != null)
            {
                catArray.Add(currentCategory.ParentCategory);
                currentCategory = currentCategory.ParentCategory;
            }

            //reverse the array to get proper order
            catArray.Reverse();

            var sb = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("path");

                foreach (var cat in catArray)
                {
                    writer.WriteStartElement("category");
                    writer.WriteAttributeString("id", cat.Id.ToString());
                    writer.WriteElementString("displayname", cat.Metadata.DisplayName);
                    writer.WriteElementString("name", cat.Name);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Performs an xslt transform on the provided xml based on the provided xslt location
        /// </summary>
        /// <param name="input">Xml document to be transformed</param>
        /// <param name="xsltFile">File to apply</param>
        /// <returns>Transformed Xml document</returns>
        public XmlDocument TransformXmlDocument(XmlDocument input, string xsltFile)
        {
            // Delegates to the shared helper; ProcessRequest uses it for the final sort step.
            return XmlHelper.TransformToXmlDocument(input, xsltFile);
        }

        private static void AppendObjectNode(XmlNode objectListNode, CategoryData categoryData)
        {
            // The element is created from the list node's own document so that it can be appended
            // there. dataId is lowercased, and the objid selection in ProcessRequest matches
            // against that form.
            var objectNode = objectListNode.OwnerDocument.CreateElement("object");
            objectNode.SetAttribute("dataId", categoryData.Data.ToLower());
            objectNode.SetAttribute("objectname", categoryData.Name);
            objectNode.SetAttribute("datatype", categoryData.DataType.ToString());
            objectListNode.AppendChild(objectNode);
        }

        /// <summary>
        /// Essentially a generic method of retrieving a httpRequest value from QueryString or Post (supplied is a check conducted)
        /// </summary>
        /// <param name="context">Http context to check for request</param>
        /// <param name="param">The value being sought</param>
        /// <returns>String with the value of the parameter (if found, otherwise returns empty string)</returns>
        public string GetHttpParameter(HttpContext context, string param)
        {
            // The method is compared case-insensitively, and only one collection is searched: form
            // fields for POST, and the query string for any other method, so a query-string value
            // on a POST request is not seen. A missing parameter yields an empty string, which
            // callers test for instead of null.
            if (context.Request.HttpMethod.ToLower() == "post")
            {
                if (context.Request.Form[param] != null)
                {
                    return context.Request.Form[param];
                }
            }
            else
            {
                if (context.Request.QueryString[param] != null)
                {
                    return context.Request.QueryString[param];
                }
            }

            return "";
        }

        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET create a new handler for each request, which the per-request
                // instance fields rely on.
                return false;
            }
        }
    }
}
