/*
 * Runs SharePoint queries against a web and returns each matching item as a KeyValueCollection
 * holding SiteURL, ListURL, Item, FileName, URL, ID and Folder. The public overloads turn a base
 * type, a template type or list names into a Lists element and hand it, with a Webs scope, to one
 * private core. That core runs an SPSiteDataQuery, or an SPQuery on spObject.SPList when the CAML
 * filters on a BDC field, with BusinessData values retyped as Text; external lists take a separate
 * SPQuery path. Every path builds a DataTable, tags each row with a Type of Records, Pages,
 * ListItems or Documents, and FromDataTable keeps only rows whose Type equals the requested
 * processFieldType. spObject.SPList is shared state: the list-name overload and the external path
 * set it, and the BDC check and the SPQuery helpers read it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Hosting;
using System.Web.Services.Protocols;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Web.Security;

using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// All members are static and the class holds no fields; the only state carried between calls
    /// lives on the SPObject passed in, mainly its SPWeb and SPList.
    /// </summary>
    public static class K2SPQueryFunctions
    {
        /// <summary>
        /// Get a Site Data, returning the information identifying each item.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="scope"></param>
        /// <param name="listBaseType"></param>
        /// <param name="processFieldType"></param>
        /// <param name="camlQuery"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <returns></returns>
        public static List<KeyValueCollection> GetSiteData(SPObject spObject, SiteDataQueryScope scope, K2SPBaseType listBaseType, string processFieldType, string camlQuery, uint rowLimit, string viewFields)
        {
            // An empty string leaves siteDataQuery.Lists unset in processSiteDataQuery.
            string _lists = "";

            // Survey and None both add no list filter; any other value is written as its integer
            // enum value in a BaseType attribute.
            if (listBaseType != K2SPBaseType.Survey && listBaseType != K2SPBaseType.None)
            {
                _lists = "<Lists BaseType=\"" + ((int)listBaseType).ToString() + "\" />";
            }

            // Passes the built Lists fragment to the private string overload, which does the
            // validation and the query.
            return GetSiteData(spObject, scope, _lists, processFieldType, camlQuery, rowLimit, viewFields);
        }

        /// <summary>
        /// Get a Site Data, returning the information identifying each item; searches by list template id.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="scope"></param>
        /// <param name="listTemplateType"></param>
        /// <param name="processFieldType"></param>
        /// <param name="camlQuery"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <returns></returns>
        public static List<KeyValueCollection> GetSiteData(SPObject spObject, SiteDataQueryScope scope, K2SPListTemplateType listTemplateType, string processFieldType, string camlQuery, uint rowLimit, string viewFields)
        {
            string _lists = "";

            // The none member adds no filter; other values are written as their integer enum value
            // in a ServerTemplate attribute.
            if (listTemplateType != K2SPListTemplateType.none)
            {
                _lists = "<Lists ServerTemplate=\"" + ((int)listTemplateType).ToString() + "\" />";
            }

            return GetSiteData(spObject, scope, _lists, processFieldType, camlQuery, rowLimit, viewFields);
        }

        /// <summary>
        /// Get a Site Data, returning the information identifying each item.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="scope"></param>
        /// <param name="listNames"></param>
        /// <param name="processFieldType"></param>
        /// <param name="camlQuery"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <returns></returns>
        public static List<KeyValueCollection> GetSiteDataUsingListNames(SPObject spObject, SiteDataQueryScope scope, string[] listNames,
                                            string processFieldType, string camlQuery, uint rowLimit, string viewFields)
        {
            bool externalList = false;

            // Only a single-name request is checked for an external list; with zero or several
            // names the query always runs elevated.
            if (listNames.Length == 1)
            {
                // Shared.GetList resolves the name, and the list's BaseTemplate alone decides
                // which branch runs.
                externalList = Shared.GetList(spObject, listNames.GetValue(0).ToString()).BaseTemplate == Microsoft.SharePoint.SPListTemplateType.ExternalList;
            }

            if (externalList)
            {
                // External lists are queried under the caller's own identity, with no elevation.
                return GetSiteData(spObject, scope, listNames, processFieldType, camlQuery, rowLimit, viewFields);
            }
            else
            {
                // Declared outside the delegate so the result the elevated block produces can be
                // returned after it.
                List<KeyValueCollection> returnValues = null;
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                           {
                               returnValues = GetSiteData(spObject, scope, listNames, processFieldType, camlQuery, rowLimit, viewFields);
                           });

                return returnValues;
            }
        }


        /// <summary>
        /// Get a Site Data, returning list names.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="scope"></param>
        /// <param name="listNames"></param>
        /// <param name="processFieldType"></param>
        /// <param name="camlQuery"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <returns></returns>
        public static List<KeyValueCollection> GetSiteData(SPObject spObject, SiteDataQueryScope scope, string[] listNames,
                                            string processFieldType, string camlQuery, uint rowLimit, string viewFields)
        {
            // Stays empty when the array is empty, so no Lists element is sent and scope alone
            // limits the query.
            string _lists = "";

            if (spObject == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (spObject.SPWeb == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPWebNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (listNames == null)
                throw new ArgumentNullException(Resources.K2SPQueryFunctionsResources.errorListnamesNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            bool externalList = false;

            // GetLength(0) is the element count of the one-dimensional array; zero skips list
            // resolution entirely.
            if (listNames.GetLength(0) > 0)
            {
                _lists = "<Lists>";

                // Each name is resolved to its list GUID. After the loop spObject.SPList holds the
                // last list resolved, and externalList reflects only that last list.
                foreach (string list in listNames)
                {
                    SPList TheList = Shared.GetList(spObject, list);
                    // Storing the list on spObject is what lets the core overload run its BDC
                    // field check against this list's fields.
                    spObject.SPList = TheList;
                    externalList = TheList.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.ExternalList;

                    // Lists are sent by ID; for two names this yields <Lists><List ID="..."
                    // /><List ID="..." /></Lists>.
                    _lists += "<List ID=\"" + TheList.ID + "\" />";
                }
                _lists += "</Lists>";
            }

            if (externalList)
            {
                // The external path uses only the first name and ignores both the built Lists
                // fragment and the scope.
                return GetExternaListData(spObject, listNames.GetValue(0).ToString(), processFieldType, camlQuery, rowLimit, viewFields);
            }
            else
            {
                return GetSiteData(spObject, scope, _lists, processFieldType, camlQuery, rowLimit, viewFields);
            }
        }

        /// <summary>
        /// Get a Site Data, passing the lists and webs attributes as a string.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="scope"></param>
        /// <param name="_lists"></param>
        /// <param name="processFieldType"></param>
        /// <param name="camlQuery"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <returns></returns>
        private static List<KeyValueCollection> GetSiteData(SPObject spObject, SiteDataQueryScope scope, string _lists,
                                            string processFieldType, string camlQuery, uint rowLimit, string viewFields)
        {
            //Conducts a SiteData query based on the passed parameters

            if (spObject == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (spObject.SPWeb == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPWebNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            // processFieldType must be one of the four Type values that GetListItemDetail writes;
            // anything else, including null, throws before any query runs.
            if (processFieldType != "Pages" && processFieldType != "ListItems" && processFieldType != "Documents" && processFieldType != "Records")
                throw new Exception(Resources.K2SPQueryFunctionsResources.errorInvalidProcessfield.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (camlQuery == null)
                throw new ArgumentNullException(Resources.K2SPQueryFunctionsResources.errorCamlQueryNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            string _webs = "";

            // Default adds no Webs element; any other member is written by its enum name as the
            // Scope attribute value.
            if (scope != SiteDataQueryScope.Default)
            {
                _webs = "<Webs Scope=\"" + Enum.GetName(typeof(SiteDataQueryScope), scope) + "\" />";
            }

            // Replaced by whichever query path runs; the table finally in this variable is
            // disposed in the finally block.
            DataTable siteDataTable = new DataTable();

            bool isBdcColumn = false;
            // Starts true and is cleared only by the BDC branch, so exactly one of the two query
            // paths runs.
            bool useSPQuery = true;
            try
            {
                // The BDC check needs a list's field schema, so it runs only when spObject.SPList
                // was set beforehand, as the list-name overload does, and the query is non-empty.
                if (spObject.SPList != null && camlQuery != string.Empty)
                {
                    XmlNodeList fieldRefCollection = GetColumnNamesFromCamlQuery(camlQuery);
                    if (fieldRefCollection != null)
                    {
                        foreach (XmlNode node in fieldRefCollection)
                        {
                            // Each FieldRef Name in the CAML is looked up as an internal field
                            // name on the list.
                            SPField field = spObject.SPList.Fields.GetFieldByInternalName(node.Attributes["Name"].Value);

                            if (field != null)
                            {
                                XmlDocument xmldoc = new XmlDocument();
                                xmldoc.LoadXml(field.SchemaXml);
                                // A field counts as BDC when the root Field element of its schema
                                // carries a BdcField attribute; the first such field ends the
                                // scan.
                                if (xmldoc.SelectSingleNode("Field").Attributes["BdcField"] != null)
                                {
                                    isBdcColumn = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (isBdcColumn)
                {
                    useSPQuery = false;
                    // Value elements typed BusinessData are retyped Text, then an SPQuery runs on
                    // spObject.SPList with an empty folder, so no Folder is set.
                    camlQuery = UpdateCamlQuery(camlQuery);
                    SPListItemCollection listItemCollection = processSPQuery(spObject, camlQuery, rowLimit, viewFields, "");
                    // This overload builds a fresh table from the items, so scope and the Lists
                    // fragment play no part on the BDC path.
                    siteDataTable = GetListItemDetail(listItemCollection);
                }

                if (useSPQuery)
                {
                    // Results are grouped by the Lists and Webs fragments; the next call reads
                    // each row's WebID, ListID and ID to add link and Type columns.
                    siteDataTable = processSiteDataQuery(spObject, _lists, camlQuery, rowLimit, viewFields, _webs);
                    siteDataTable = GetListItemDetail(spObject, siteDataTable);
                }

                // FromDataTable copies every value into new collections before the finally block
                // disposes the table.
                return FromDataTable(siteDataTable, processFieldType);
            }
            finally
            {
                if (siteDataTable != null)
                    siteDataTable.Dispose();
            }
        }

        /// <summary>
        /// Get a Site Data, returning the information identifying each item.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="listName"></param>
        /// <param name="folder"></param>
        /// <param name="processFieldType"></param>
        /// <param name="camlQuery"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <returns></returns>
        public static List<KeyValueCollection> GetSiteData(SPObject spObject, string listName, string folder,
                                            string processFieldType, string camlQuery, uint rowLimit, string viewFields)
        {
            //Conducts a SPQuery based on the passed parameters

            if (spObject == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (spObject.SPWeb == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPWebNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            // Unlike the multi-list overload, this one takes a single list name and an optional
            // folder and never uses SPSiteDataQuery.
            if (listName == null)
                throw new ArgumentNullException(Resources.K2SPQueryFunctionsResources.errorListnamesNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (processFieldType != "Pages" && processFieldType != "ListItems" && processFieldType != "Documents" && processFieldType != "Records")
                throw new Exception(Resources.K2SPQueryFunctionsResources.errorInvalidProcessfield.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (camlQuery == null)
                throw new ArgumentNullException(Resources.K2SPQueryFunctionsResources.errorCamlQueryNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            DataTable siteDataTable = new DataTable();

            bool isBdcColumn = false;
            bool useSPQuery = true;
            try
            {
                // Check for BDC columns in query
                XmlNodeList fieldRefCollection = GetColumnNamesFromCamlQuery(camlQuery);
                // This check always reads spObject.SPList, so the caller must have set it; an
                // empty query returns null here and the scan is skipped.
                if (fieldRefCollection != null)
                {
                    foreach (XmlNode node in fieldRefCollection)
                    {
                        SPField field = spObject.SPList.Fields.GetFieldByInternalName(node.Attributes["Name"].Value);

                        if (field != null)
                        {
                            XmlDocument xmldoc = new XmlDocument();
                            xmldoc.LoadXml(field.SchemaXml);
                            if (xmldoc.SelectSingleNode("Field").Attributes["BdcField"] != null)
                            {
                                isBdcColumn = true;
                                break;
                            }
                        }
                    }
                }

                //Check if the query contains bdc columns then change them to text columns.
                if (isBdcColumn)
                {
                    useSPQuery = false;
                    // Retypes BusinessData values to Text, as the core overload does.
                    camlQuery = UpdateCamlQuery(camlQuery);
                    // The BDC path queries spObject.SPList and treats folder as relative to that
                    // list's root folder.
                    SPListItemCollection listItemCollection = processSPQuery(spObject, camlQuery, rowLimit, viewFields, folder);
                    siteDataTable = GetListItemDetail(listItemCollection);
                }

                //Process the SPQuery when the query does not contain BDC columns
                if (useSPQuery)
                {
                    // The non-BDC path resolves the list by listName and builds the folder path
                    // from that name.
                    siteDataTable = GetListItemDetail(processSPQuery(spObject, listName, camlQuery, rowLimit, viewFields, folder));
                }

                return FromDataTable(siteDataTable, processFieldType);
            }
            finally
            {
                if (siteDataTable != null)
                    siteDataTable.Dispose();
            }
        }

        /// <summary>
        /// Queries an external list with an SPQuery, since its items are read through the list's
        /// own GetItems, and builds rows from the identifier field rather than from file data.
        /// </summary>
        private static List<KeyValueCollection> GetExternaListData(SPObject spObject, string list, string processFieldType, string camlQuery, uint rowLimit, string viewFields)
        {

            if (spObject == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (spObject.SPWeb == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPWebNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (processFieldType != "Pages" && processFieldType != "ListItems" && processFieldType != "Documents" && processFieldType != "Records")
                throw new Exception(Resources.K2SPQueryFunctionsResources.errorInvalidProcessfield.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            if (camlQuery == null)
                throw new ArgumentNullException(Resources.K2SPQueryFunctionsResources.errorCamlQueryNull.Replace("{0}", "K2SPQueryFunctions").Replace("{1}", "GetSiteData"));

            // Looks the list up by title on the web and stores it on spObject, replacing any list
            // set earlier.
            spObject.SPList = spObject.SPWeb.Lists[list];

            // Each default-view field is appended after the caller's FieldRefs; a default view
            // holding two fields adds two FieldRef elements to whatever viewFields held.
            for (int i = 0; i < spObject.SPList.DefaultView.ViewFields.Count; i++)
            {
                viewFields = viewFields + "<FieldRef Name=\"" + spObject.SPList.DefaultView.ViewFields[i] + "\" />";
            }

            SPListItemCollection tableCollection = null;

            SPQuery query = new SPQuery();
            query.ViewFields = viewFields;

            // Only a non-empty query is parsed and encoded; an empty one is assigned as is.
            if (camlQuery != string.Empty)
            {
                camlQuery = EncodeFieldRef(camlQuery);
            }

            query.Query = camlQuery;
            // Unlike the other query helpers, RowLimit is assigned here even when it is zero.
            query.RowLimit = rowLimit;

            List<KeyValueCollection> returnData = new List<KeyValueCollection>();

            // Any failure in the query or in row building is written through Shared.WriteError and
            // not rethrown, so the caller receives the empty list created above.
            try
            {
                tableCollection = spObject.SPList.GetItems(query);
                returnData = FromDataTable(GetExternalListItemDetail(spObject, tableCollection), processFieldType);
            }
            catch (Exception ex)
            {
                Shared.WriteError("GetExternaListData", ex.Message);
            }

            return returnData;

        }

        /// <summary>
        /// Conducts a SiteData query based on the passed parameters
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="lists"></param>
        /// <param name="query"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <param name="webs"></param>
        /// <returns></returns>
        private static DataTable processSiteDataQuery(SPObject spObject, string lists, string query, uint rowLimit, string viewFields, string webs)
        {
            // Each property is set only when its argument is non-empty or non-zero, so empty
            // inputs keep SPSiteDataQuery's defaults; the query string itself is always assigned.
            SPSiteDataQuery siteDataQuery = new SPSiteDataQuery();

            //Specify one or more lists
            if (lists != string.Empty)
            {
                siteDataQuery.Lists = lists;
            }

            //Specify a query to filter the results
            if (query != string.Empty)
            {
                // FieldRef names are encoded the way SharePoint encodes internal names, so My
                // Field becomes My_x0020_Field.
                query = EncodeFieldRef(query);
            }

            siteDataQuery.Query = query;

            //Specify a limit on rows to return, if needed
            if (rowLimit != 0)
            {
                // Zero leaves RowLimit at its default rather than setting a limit.
                siteDataQuery.RowLimit = rowLimit;
            }

            //Specify a list of fields to return
            if (viewFields != string.Empty)
            {
                siteDataQuery.ViewFields = viewFields;
            }

            //Specify the depth of the site to search
            if (webs != string.Empty)
            {
                siteDataQuery.Webs = webs;
            }

            //Execute the site data query using the GetSiteData method
            return spObject.SPWeb.GetSiteData(siteDataQuery);
        }

        /// <summary>
        /// Conducts a SPQuery based on the passed parameters and return as a SPListItemCollection
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="listName"></param>
        /// <param name="query"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        private static SPListItemCollection processSPQuery(SPObject spObject, string listName, string query, uint rowLimit, string viewFields, string folder)
        {
            // Runs an SPQuery on a list found by title, scoped to a folder path built from that
            // title.
            SPQuery newQuery = new SPQuery();

            //Specify a query to filter the results
            if (query != string.Empty)
            {
                // Same FieldRef encoding as the site data query, applied only to a non-empty
                // query.
                query = EncodeFieldRef(query);
            }
            newQuery.Query = query;

            //Specify a limit on rows to return, if needed
            if (rowLimit != 0)
            {
                newQuery.RowLimit = rowLimit;
            }

            //Specify a list of fields to return
            if (viewFields != string.Empty)
            {
                newQuery.ViewFields = viewFields;
            }

            // The list is resolved by title from the web, not taken from spObject.SPList.
            SPList list = spObject.SPWeb.Lists[listName];
            // Folder is always assigned, even for an empty folder. For listName Docs and folder
            // Sub the path is Lists/Docs/Sub for a document library and Docs/Sub otherwise; an
            // empty folder gives a path ending in a slash.
            if (list.BaseTemplate == SPListTemplateType.DocumentLibrary)
            {
                newQuery.Folder = spObject.SPWeb.GetFolder("Lists/" + listName + "/" + folder);
            }
            else
            {
                newQuery.Folder = spObject.SPWeb.GetFolder(listName + "/" + folder);
            }
            // Items come from the list found above, limited by the query, row limit, view fields
            // and folder.
            return list.GetItems(newQuery);
        }

        /// <summary>
        /// Conducts a SPQuery based on the passed parameters and return as a SPListItemCollection
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="query"></param>
        /// <param name="rowLimit"></param>
        /// <param name="viewFields"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        private static SPListItemCollection processSPQuery(SPObject spObject, string query, uint rowLimit, string viewFields, string folder)
        {
            // A leading slash is stripped so the join below yields a single slash, e.g. /Sub
            // becomes Sub.
            if (folder.StartsWith("/"))
            {
                folder = folder.Substring(1);
            }

            // Unlike the list-name overload, this one queries spObject.SPList directly.
            SPQuery newQuery = new SPQuery();

            //Specify a query to filter the results
            if (query != string.Empty)
            {
                query = EncodeFieldRef(query);
            }
            newQuery.Query = query;

            //Specify a limit on rows to return, if needed
            if (rowLimit != 0)
            {
                newQuery.RowLimit = rowLimit;
            }

            //Specify a list of fields to return
            if (viewFields != string.Empty)
            {
                newQuery.ViewFields = viewFields;
            }

            // An empty folder leaves Folder unset; with root folder Lists/Tasks and folder Sub the
            // path is Lists/Tasks/Sub.
            if (!string.IsNullOrEmpty(folder))
            {
                newQuery.Folder = spObject.SPWeb.GetFolder(spObject.SPList.RootFolder.Url + "/" + folder);
            }
            return spObject.SPList.GetItems(newQuery);
        }

        /// <summary>
        /// Builds one row per external item with fixed columns, as there is no file or folder data
        /// to classify.
        /// </summary>
        private static DataTable GetExternalListItemDetail(SPObject spObject, SPListItemCollection listItems)
        {
            DataTable dataTable = new DataTable();

            dataTable.Columns.Add("WebID");
            dataTable.Columns.Add("ListID");
            dataTable.Columns.Add("ID");
            dataTable.Columns.Add("SiteURL");
            dataTable.Columns.Add("ListURL");
            dataTable.Columns.Add("Item");
            dataTable.Columns.Add("Folder");
            dataTable.Columns.Add("FileName");
            dataTable.Columns.Add("URL");
            dataTable.Columns.Add("Type");

            // Web and list are taken once from spObject.SPList; every row carries their GUIDs.
            SPWeb web = spObject.SPList.ParentWeb;
            SPList list = spObject.SPList;

            foreach (SPListItem listItem in listItems)
            {
                // ExternalList supplies the identifier field's name, and that field's value
                // becomes both ID and Item.
                SourceCode.SharePoint.Data.ExternalList el = new SourceCode.SharePoint.Data.ExternalList(list);
                string id = listItem[el.IdentifierName].ToString();

                // The link is the web's listform.aspx page with the list GUID in braces and the
                // item's BdcIdentity value, so every item must have a BdcIdentity field.
                string itemURL = web.Url + "/_layouts/listform.aspx?PageType=4&ListId={" + list.ID.ToString() + "}&ID=" + listItem["BdcIdentity"].ToString();

                DataRow newRow = dataTable.NewRow();
                newRow["WebID"] = web.ID.ToString();
                newRow["ListID"] = list.ID.ToString();
                newRow["ID"] = id;
                newRow["SiteURL"] = web.Url;
                newRow["ListURL"] = listItem.ParentList.RootFolder.Url;
                newRow["Item"] = id;
                // Folder and FileName stay empty and Type is always ListItems, so only a ListItems
                // request returns these rows.
                newRow["Folder"] = "";
                newRow["FileName"] = "";
                newRow["URL"] = itemURL;
                newRow["Type"] = "ListItems";

                dataTable.Rows.Add(newRow);
            }

            return dataTable;
        }

        /// <summary>
        /// This method returns the following additional fields for each row: SiteURL, ListURL, Item, 
        /// Folder, FileName, URL, and Type.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        private static DataTable GetListItemDetail(SPObject spObject, DataTable table)
        {
            // The new columns extend the table returned by SPSiteDataQuery, which already holds
            // the WebID, ListID and ID read below.
            table.Columns.Add("SiteURL");
            table.Columns.Add("ListURL");
            table.Columns.Add("Item");
            table.Columns.Add("Folder");
            table.Columns.Add("FileName");
            table.Columns.Add("URL");
            table.Columns.Add("Type");
            table.AcceptChanges();

            // Each row is resolved back to its web, list and item through WebID, ListID and ID; a
            // GUID or ID that does not parse throws.
            foreach (DataRow row in table.Rows)
            {
                SPWeb web = spObject.SPWeb.Site.AllWebs[new Guid(row["WebID"].ToString())];
                SPList list = web.Lists[new Guid(row["ListID"].ToString())];
                SPListItem item;

                item = list.GetItemById(int.Parse(row["ID"].ToString()));
                string siteURL = web.Url;

                row["SiteURL"] = siteURL;

                string itemName = string.Empty;
                string webTemplate = web.WebTemplate;

                // Only this wrapper's BaseTemplate is read below, to spot page libraries.
                K2SPList k2list = K2SPList.CreateObject(list, false, false, false);

                #region Get Type and path
                SPUtility.GetUrlDirectory(item.Url);

                // ListURL is the list's root folder name; Folder drops the first path segment and
                // the file name, so Docs/Sub/a.docx gives Sub.
                row["ListURL"] = list.RootFolder.Name;
                row["Folder"] = ExtractFolder(item.Url);

                // Branch order matters: a file in an OFFILE web whose name passes IsRecordName is
                // a Record even inside a page library, and later branches are skipped.
                if (webTemplate == "OFFILE" && item.FileSystemObjectType == SPFileSystemObjectType.File &&
                    IsRecordName(item.File.Name))
                {
                    //Records
                    row["Type"] = "Records";
                    row["Item"] = item.File.Name;
                    string url = SPUrlUtility.CombineUrl(siteURL, item.File.Url);
                    row["URL"] = url;
                }
                else if (k2list.BaseTemplate == K2SPListTemplateType.PageLibrary &&
                    item.FileSystemObjectType == SPFileSystemObjectType.File && item.File != null && IsAspxFile(item.File.Name))
                {
                    //Pages
                    row["Type"] = "Pages";
                    // Pages covers .aspx files in page libraries; other files there fall through
                    // to Documents.
                    row["Item"] = item.File.Name;
                    string url = SPUrlUtility.CombineUrl(siteURL, item.File.Url);
                    row["URL"] = url;
                }
                else if (item.FileSystemObjectType != SPFileSystemObjectType.Folder)
                {
                    // Folders match no branch and keep a null Type, so FromDataTable drops them; a
                    // non-folder with no file is a list item.
                    if (item.File == null)
                    {
                        //List Item
                        row["Type"] = "ListItems";
                        // List items show their numeric ID as Item.
                        row["Item"] = row["ID"].ToString();
                        row["ListURL"] = list.RootFolder.Name;
                        // Item URLs start with Lists and the list name, so two segments are
                        // dropped: Lists/Tasks/Sub/5_.000 gives Sub.
                        row["Folder"] = ExtractListItemFolder(item.Url);
                        // The link is the item's directory plus DispForm.aspx; Lists/Tasks/5_.000
                        // with ID 5 gives the site URL followed by
                        // /Lists/Tasks/DispForm.aspx?ID=5.
                        string url = SPUrlUtility.CombineUrl(siteURL, SPUtility.GetUrlDirectory(item.Url)) + "/DispForm.aspx?ID=" + row["ID"].ToString();
                        row["URL"] = url;
                    }
                    else
                    {
                        //Documents
                        row["Type"] = "Documents";
                        // For documents the file name fills both Item and FileName, and the URL
                        // points at the file itself.
                        itemName = item.File.Name;
                        row["Item"] = itemName;
                        row["FileName"] = itemName;
                        string url = SPUrlUtility.CombineUrl(siteURL, item.File.Url);
                        row["URL"] = url;
                    }
                }
                #endregion
            }

            return table;
        }

        /// <summary>
        /// This method returns the following additional fields for each row: SiteURL, ListURL, Item, 
        /// Folder, FileName, URL, and Type.
        /// </summary>
        /// <param name="listItemCollection"></param>
        /// <returns></returns>
        private static DataTable GetListItemDetail(SPListItemCollection listItemCollection)
        {
            // Builds a new table from SPQuery results instead of extending a site data table; ID
            // comes from each item.
            DataTable siteDataTable = new DataTable();

            siteDataTable.Columns.Add("ID");
            siteDataTable.Columns.Add("SiteURL");
            siteDataTable.Columns.Add("ListURL");
            siteDataTable.Columns.Add("Item");
            siteDataTable.Columns.Add("Folder");
            siteDataTable.Columns.Add("FileName");
            siteDataTable.Columns.Add("URL");
            siteDataTable.Columns.Add("Type");
            siteDataTable.AcceptChanges();

            // Created once, since every item in the collection shares the same list.
            K2SPList k2list = K2SPList.CreateObject(listItemCollection.List, false, false, false);

            foreach (SPListItem item in listItemCollection)
            {
                DataRow row = siteDataTable.NewRow();

                string siteURL = listItemCollection.List.ParentWeb.Url;
                row["SiteURL"] = siteURL;

                string itemName = string.Empty;
                // The parent web's template decides whether the Records branch can apply.
                string webTemplate = listItemCollection.List.ParentWeb.WebTemplate;

                row["ListURL"] = listItemCollection.List.RootFolder.Name;
                row["Folder"] = ExtractFolder(item.Url);
                row["ID"] = item.ID;

                // Same classification as the site data overload: Records, then Pages, then list
                // items or documents by whether a file exists.
                if (webTemplate == "OFFILE" && item.FileSystemObjectType == SPFileSystemObjectType.File &&
                    IsRecordName(item.File.Name))
                {
                    //Records
                    row["Type"] = "Records";
                    row["Item"] = item.File.Name;
                    string url = SPUrlUtility.CombineUrl(siteURL, item.File.Url);
                    row["URL"] = url;
                }
                else if (k2list.BaseTemplate == K2SPListTemplateType.PageLibrary &&
                    item.FileSystemObjectType == SPFileSystemObjectType.File && item.File != null && IsAspxFile(item.File.Name))
                {
                    //Pages
                    row["Type"] = "Pages";
                    row["Item"] = item.File.Name;
                    string url = SPUrlUtility.CombineUrl(siteURL, item.File.Url);
                    row["URL"] = url;
                }
                else
                {
                    // Folders get no Type and are filtered out by FromDataTable.
                    if (item.FileSystemObjectType != SPFileSystemObjectType.Folder)
                    {
                        if (item.File == null)
                        {
                            //List Item

                            row["Type"] = "ListItems";
                            row["Item"] = row["ID"].ToString();
                            // Two leading segments are removed, as in the other overload, because
                            // list item URLs begin with Lists and the list name.
                            row["Folder"] = ExtractListItemFolder(item.Url);
                            string url = SPUrlUtility.CombineUrl(siteURL, SPUtility.GetUrlDirectory(item.Url)) + "/DispForm.aspx?ID=" + row["ID"].ToString();
                            row["URL"] = url;
                        }
                        else
                        {
                            //Documents
                            row["Type"] = "Documents";
                            itemName = item.File.Name;
                            row["Item"] = itemName;
                            row["FileName"] = itemName;
                            string url = SPUrlUtility.CombineUrl(siteURL, item.File.Url);
                            row["URL"] = url;
                        }
                    }
                }

                // Every item is added, folders included; filtering by Type happens later.
                siteDataTable.Rows.Add(row);
            }

            return siteDataTable;
        }


        /// <summary>
        /// Compares the extension case-insensitively, so Home.ASPX counts; FileInfo is used only to
        /// read the extension.
        /// </summary>
        private static bool IsAspxFile(string fileName)
        {
            FileInfo fInfo = new FileInfo(fileName);
            if (string.Compare(fInfo.Extension, ".aspx", true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Extracts the folder from the representative URL.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string ExtractFolder(string url)
        {
            // Drops the first segment and the last one: Docs/Sub/Deep/a.docx gives Sub/Deep, and
            // Docs/a.docx gives an empty string.
            return removeListItemName(removeLibName(url));
        }

        private static string ExtractListItemFolder(string url)
        {
            // Drops two leading segments and the last one: Lists/Tasks/Sub/5_.000 gives Sub, and
            // Lists/Tasks/5_.000 gives an empty string.
            return removeListItemName(removeLibName(removeLibName(url)));
        }

        private static string removeListItemName(string url)
        {
            // Keeps everything before the last slash, so Sub/Deep/a.docx gives Sub/Deep; with no
            // slash the whole value is a name and an empty string comes back.
            int index = url.LastIndexOf("/");

            if (index != -1)
            {
                return url.Remove(index);
            }
            else
            {
                return string.Empty;
            }
        }

        private static string removeLibName(string url)
        {
            // Drops the first segment and its slash, so Docs/Sub/a.docx gives Sub/a.docx; a value
            // with no slash, or whose first slash is its last character, gives an empty string.
            int index = url.IndexOf("/");

            if (index == url.Length - 1)
            {
                return string.Empty;
            }
            else if (index != -1)
            {
                return url.Substring(index + 1);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts the SPDataTable to a KeyValueCollection object.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="processFieldType"></param>
        /// <returns></returns>
        private static List<KeyValueCollection> FromDataTable(DataTable table, string processFieldType)
        {
            // A null table yields an empty list rather than an exception.
            List<KeyValueCollection> collection = new List<KeyValueCollection>();

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    KeyValueCollection newKeyValuePair = new KeyValueCollection();

                    // Rows are kept only when Type equals processFieldType exactly, so one call
                    // returns one kind of item; rows with a null Type convert to an empty string
                    // and never match.
                    if (processFieldType == row["Type"].ToString())
                    {
                        // The seven keys are added in a fixed order for every kept row; the Type
                        // column itself is not copied out.
                        newKeyValuePair.KeyValuePairs.Add(new KeyValuePair("SiteURL", row["SiteURL"].ToString()));
                        newKeyValuePair.KeyValuePairs.Add(new KeyValuePair("ListURL", row["ListURL"].ToString()));
                        newKeyValuePair.KeyValuePairs.Add(new KeyValuePair("Item", row["Item"].ToString()));
                        newKeyValuePair.KeyValuePairs.Add(new KeyValuePair("FileName", row["FileName"].ToString()));
                        newKeyValuePair.KeyValuePairs.Add(new KeyValuePair("URL", row["URL"].ToString()));
                        newKeyValuePair.KeyValuePairs.Add(new KeyValuePair("ID", row["ID"].ToString()));
                        newKeyValuePair.KeyValuePairs.Add(new KeyValuePair("Folder", row["Folder"].ToString()));
                        collection.Add(newKeyValuePair);
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Encode Field Ref properties.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string EncodeFieldRef(string str)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A null XmlResolver stops external resources referenced by the query from being
            // fetched during parsing.
            xmlDoc.XmlResolver = null;
            // The query must be well-formed XML with a single root, or LoadXml throws.
            xmlDoc.LoadXml(str);
            // Every FieldRef at any depth is rewritten, and each must carry a Name attribute.
            XmlNodeList fieldRef = xmlDoc.SelectNodes("//FieldRef");
            for (int i = 0; i < fieldRef.Count; i++)
            {
                fieldRef[i].Attributes["Name"].Value = EncodeForCAML(fieldRef[i].Attributes["Name"].Value);
            }

            // InnerXml re-serializes the edited document, so whitespace and attribute quoting may
            // differ from the input.
            return xmlDoc.InnerXml;
        }

        private static string EncodeForCAML(string str)
        {
            // Encodes one name character by character into a new string.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < str.Length; i++)
            {
                // Underscores pass through, so names that already contain sequences such as
                // _x0020_ stay unchanged.
                if (str[i] != '_')
                {
                    // Letters and digits in any script pass through unchanged.
                    if (!Char.IsNumber(str[i]) && !Char.IsLetter(str[i]))
                    {
                        // Any other character becomes _x00 plus its code in lowercase hex and a
                        // closing underscore: space (32) gives _x0020_, and a hyphen (45) gives
                        // _x002d_.
                        sb.Append("_x00" + ((int)str[i]).ToString("x") + "_");
                    }
                    else
                    {
                        sb.Append(str[i]);
                    }
                }
                else
                {
                    sb.Append(str[i]);
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Tests the base name, without extension, for a seven-character tail of an underscore
        /// followed by six letters or digits.
        /// </summary>
        private static bool IsRecordName(string fileName)
        {
            // get file extension

            FileInfo fInfo = new FileInfo(fileName);
            // FileInfo reads the extension, including its dot, so .docx gives a length of 5.
            int extlen = fInfo.Extension.Length;

            // remove extenstion

            int len = fileName.Length - extlen;
            // For report_ABC123.docx this leaves report_ABC123, thirteen characters.
            fileName = fileName.Substring(0, len);

            // Look for a 7 character suffix starting with '_'


            int pos = fileName.Length - 7;
            // A base name shorter than seven characters skips the test and is reported as a record
            // name, e.g. report.docx gives true.
            if (pos >= 0)
            {
                // For report_ABC123 the position is 6, which holds the underscore; for quarterly
                // the position holds a letter and the result is false.
                if (fileName[pos] == '_')
                {
                    // all remaining characters must be alphnumeric
                    for (int i = pos + 1; i < (fileName.Length); i++)
                    {
                        // Any non-alphanumeric character after the underscore rejects the name,
                        // e.g. report_AB-123.
                        if (!Char.IsLetterOrDigit(fileName[i])) return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // Reached when the suffix passed the test or the name was too short to test.
            return true;
        }



        #region CAML Utility


        /// <summary>
        /// Rewrites the CAML so Value elements next to a FieldRef that are typed BusinessData
        /// become Text, leaving the rest of the query unchanged.
        /// </summary>
        private static string UpdateCamlQuery(string camlQuery)
        {
            string newcamlQuery = string.Empty;
            // An empty query returns an empty string without parsing.
            if (camlQuery != string.Empty)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(camlQuery);
                XmlElement root = xmlDoc.DocumentElement;

                // The list covers FieldRef elements at every depth, e.g. inside each Eq or
                // Contains under Where.
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("FieldRef");
                foreach (XmlNode node in nodes)
                {
                    // Siblings are scanned through the shared parent, which pairs each FieldRef
                    // with the Value in the same comparison element.
                    foreach (XmlNode childNode in node.ParentNode.ChildNodes)
                    {
                        // The Value name match ignores case, but each matching Value must carry a
                        // Type attribute.
                        if ((childNode != node) && childNode.Name.Equals("Value", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The BusinessData match is case-sensitive; any other type is left as
                            // it is.
                            if (childNode.Attributes["Type"].Value.Equals("BusinessData"))
                            {
                                childNode.Attributes["Type"].Value = "Text";
                            }
                        }
                    }
                }

                // The edited document is serialized back into the query string returned to the
                // caller.
                newcamlQuery = xmlDoc.InnerXml;
            }

            return newcamlQuery;
        }

        private static XmlNodeList GetColumnNamesFromCamlQuery(string camlQuery)
        {
            XmlNodeList returnValue = null;
            // Returns null for an empty query, which callers treat as no fields to check.
            if (camlQuery != string.Empty)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(camlQuery);
                // Returns every FieldRef in the query, from both Where and OrderBy sections alike.
                returnValue = xmlDoc.GetElementsByTagName("FieldRef");
            }
            return returnValue;
        }


        #endregion



    }
}
