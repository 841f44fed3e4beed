/*
 * Maintains one list per site collection, stored in the root web and titled with the root web's
 * ID. Each row records a workflow's integration settings, such as server names, events, folio,
 * metadata and web associations, keyed by workflow full name plus source list title. The
 * constructor runs initialization elevated: it opens its own root web, renames an older
 * "_"-prefixed list if one exists, then creates or locates the list. Lookups scan every row and
 * copy matches into K2IntegrationItem objects. AddOrUpdateItem depends on ItemExists caching the
 * matched row in a field. The root web opened here belongs to this object and is closed in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using SourceCode.SharePoint.Utilities;
namespace SourceCode.SharePoint.Workflow.Integration
{
    public class K2IntegrationList : IDisposable
    {
        //OBJECTS
        K2SPContext _context = null;
        /// <summary>
        /// Opened inside the elevated Initialize and kept for the object's lifetime, so later
        /// writes through it carry the elevated identity; Dispose closes it.
        /// </summary>
        SPWeb _rootWeb = null;
        /// <summary>
        /// Resolved during construction; every item method enumerates its full Items collection.
        /// </summary>
        SPList _integrationList = null;
        /// <summary>
        /// Written by ItemExists as a side effect when it finds a match and read by
        /// AddOrUpdateItem, so it is only meaningful immediately after ItemExists returns true.
        /// </summary>
        SPListItem _integratonListItem = null;

        /// <summary>
        /// Normally the root web's ID as text; CheckForOldHiddenList briefly prefixes it with "_"
        /// because Exists reads this field.
        /// </summary>
        string _integrationListTitle = "";
        #region Constructor
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="context"></param>
        public K2IntegrationList(K2SPContext context)
        {           
            _context = context;
            // All initialization, including any list creation or rename, runs through
            // RunWithElevatedPrivileges rather than with the caller's rights.
            SPSecurity.CodeToRunElevated c = new SPSecurity.CodeToRunElevated(Initialize);
            SPSecurity.RunWithElevatedPrivileges(c);            
        }

        private void Initialize()
        {
            // The site is reopened by ID inside the elevated block, because SharePoint objects
            // obtained from the caller's context keep the caller's permissions.
            using (SPSite site = new SPSite(_context.Site.ID))
            {
                _rootWeb = site.OpenWeb(site.RootWeb.ID);
            }

            //get list title
            _integrationListTitle = _rootWeb.ID.ToString();
            
            //check for old hidden list first
            if (!Exists())
                CheckForOldHiddenList();

            //check is list exists and is up to date.
            if (!Exists())
            {
                // Only this path applies the list properties and ensures the columns; an existing
                // list found in the else branch is used as it is.
                CreateList();
            }
            else
            {
                // The list already exists: it is located by a title scan, and neither
                // SetFieldProperties nor CheckAllFieldsExist is applied here, which is why
                // UpdateItem adds RegisterFolderEvent on demand.
                SPListCollection lists = _rootWeb.Lists;
                Guid tempId = Guid.Empty;
                // The previous AllowUnsafeUpdates value is saved and restored after the possible
                // Lists.Add below.
                bool iauu = _rootWeb.AllowUnsafeUpdates;
                _rootWeb.AllowUnsafeUpdates = true;
                foreach (SPList list in lists)
                {
                    if (list.Title == _integrationListTitle)
                    {
                        _integrationList = list;
                        break;
                    }
                }

                // This is a fallback for when the title scan finds nothing even though Exists
                // succeeded; it adds a plain ExtendedList list without the property or column
                // setup that CreateList does.
                if (_integrationList == null)
                {
                    tempId = _rootWeb.Lists.Add(_integrationListTitle, resources.labelIntegrationListDesription, SPListTemplateType.ExtendedList);

                    _integrationList = _rootWeb.Lists[tempId];
                }
                _rootWeb.AllowUnsafeUpdates = iauu;
            }
        }
        #endregion
        
        #region K2IntegrationList maintenance
        /// <summary>
        /// In previous versions of this integration there was a hidden list. This created problems in custom SmartObject services.
        /// We use the same site/list structure, but no longer hide the list
        /// </summary>
        private void CheckForOldHiddenList()
        {
            // Probes for the old title by swapping the field Exists reads. With title "{id}" it
            // checks "_{id}"; on a match that list is renamed to "{id}". In both branches the
            // field ends as the unprefixed root web ID.
            string originalListTitle = _integrationListTitle;
            _integrationListTitle = "_" + _integrationListTitle;
            if (Exists())
            {
                // the old list is not deleted but simply renamed
                SPList list = _rootWeb.Lists[_integrationListTitle];
                list.Title = _rootWeb.ID.ToString();
                _rootWeb.AllowUnsafeUpdates = true;
                list.Update();
                _rootWeb.AllowUnsafeUpdates = false;
                
                _integrationListTitle = _rootWeb.ID.ToString();
            }
            else
            {
                _integrationListTitle = originalListTitle;
            }
        }

        /// <summary>
        /// A null result and any exception from the title lookup both count as absent, so an
        /// unknown title returns false instead of throwing.
        /// </summary>
        public bool Exists()
        {
            try
            {
                if (_rootWeb.Lists[_integrationListTitle] == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reuses a list whose title matches, or else adds one with the ExtendedList template. It
        /// then applies the fixed properties, ensures the columns, and saves both the list and the
        /// web.
        /// </summary>
        public void CreateList()
        {
            try
            {
                SPListCollection lists = _rootWeb.Lists;
                Guid tempId = Guid.Empty;
                bool iauu = _rootWeb.AllowUnsafeUpdates;
                _rootWeb.AllowUnsafeUpdates = true;
                foreach (SPList list in lists)
                {
                    if (list.Title == _integrationListTitle)
                    {
                        _integrationList = list;
                        break;
                    }
                }

                if (_integrationList == null)
                {
                    tempId = _rootWeb.Lists.Add(_integrationListTitle, resources.labelIntegrationListDesription, SPListTemplateType.ExtendedList);

                    _integrationList = _rootWeb.Lists[tempId];
                }

                SetFieldProperties(_integrationList);
                CheckAllFieldsExist(_integrationList);
                _integrationList.Update();
                _rootWeb.Update();
                _rootWeb.AllowUnsafeUpdates = iauu;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// SetFieldProperties
        /// </summary>
        /// <param name="list"></param>
        private void SetFieldProperties(SPList list)
        {
            // Hides the list and turns off content types, versioning, moderation, attachments,
            // folders, checkout and Quick Launch; only CreateList calls this.
            list.Hidden = true;
            list.ContentTypesEnabled = false;
            list.EnableAssignToEmail = false;
            list.EnableAttachments = false;
            list.EnableDeployingList = false;
            list.EnableFolderCreation = false;
            list.EnableMinorVersions = false;
            list.EnableModeration = false;
            list.EnableVersioning = false;
            list.ForceCheckout = false;
            list.OnQuickLaunch = false;
        }

        /// <summary>
        /// Adds each column that is missing. The first four are required (third argument true) and
        /// the rest are optional. Existing columns are left unchanged, except Folio, which is set
        /// to a multi-line Note field on every call. Associations isn't ensured here, which is why
        /// readers test ContainsField before using it.
        /// </summary>
        private void CheckAllFieldsExist(SPList list)
        {
            SPFieldCollection fields = list.Fields;
            if (!Lists.CheckFieldExists(fields, "ListTitle"))
            {
                list.Fields.Add("ListTitle", SPFieldType.Text, true);
            }
            if (!Lists.CheckFieldExists(fields, "K2ServerName"))
            {
                list.Fields.Add("K2ServerName", SPFieldType.Text, true);
            }
            if (!Lists.CheckFieldExists(fields, "K2ManagementServerName"))
            {
                list.Fields.Add("K2ManagementServerName", SPFieldType.Text, true);
            }
            if (!Lists.CheckFieldExists(fields, "SharePointIntegrationServiceSiteURL"))
            {
                list.Fields.Add("SharePointIntegrationServiceSiteURL", SPFieldType.Text, true);
            }
            if (!Lists.CheckFieldExists(fields, "Events"))
            {
                list.Fields.Add("Events", SPFieldType.Text, false);
            }
            if (!Lists.CheckFieldExists(fields, "Folio"))
            {
                list.Fields.Add("Folio", SPFieldType.Note, false);
            }
            else
            {
                SPField folioField = list.Fields["Folio"];
                folioField.Type = SPFieldType.Note;
                folioField.Update();
            }
            if (!Lists.CheckFieldExists(fields, "MetaDataDetail"))
            {
                list.Fields.Add("MetaDataDetail", SPFieldType.Note, false);
            }
            if (!Lists.CheckFieldExists(fields, "SetUserPermissionsOnStart"))
            {
                list.Fields.Add("SetUserPermissionsOnStart", SPFieldType.Text, false);
            }
            if (!Lists.CheckFieldExists(fields, "RegisterFolderEvent"))
            {
                list.Fields.Add("RegisterFolderEvent", SPFieldType.Boolean, false);
            }
        }
        #endregion
        
        #region Manage items

        /// <summary>
        /// AddOrUpdateItem
        /// </summary>
        /// <param name="item"></param>
        public void AddOrUpdateItem(K2IntegrationItem item)
        {
            // The match key is the trimmed, case-insensitive Title plus an exact ListTitle. When a
            // match is found, the update branch writes into the row ItemExists cached.
            if (ItemExists(item))
            {
                UpdateItem(item, _integratonListItem);
            }
            else
            {
                CreateNewItem(item);
            }
        }

        public bool ItemExists(K2IntegrationItem item)
        {            
            foreach (SPListItem listItem in _integrationList.Items)
            {
                // Titles "Proc " and "proc" match here, but the ListTitle check below uses plain
                // Equals, so "Docs" and "docs" are different lists.
                if (listItem.Title.ToLower().Trim().Equals(item.ProcFullName.ToLower().Trim()))
                {
                    if (ListItems.GetFieldValue(listItem, "ListTitle").Equals(item.SourceListTitle))
                    {
                        _integratonListItem = listItem;
                        return true;
                    }
                }
            }
            return false;
        }

        private void CreateNewItem(K2IntegrationItem item)
        {
            // Items.Add returns a new, unsaved row; UpdateItem fills it and saves it through
            // spItem.Update.
            SPListItem listItem = _integrationList.Items.Add();
            UpdateItem(item, listItem);
        }

        private void UpdateItem(K2IntegrationItem item, SPListItem spItem)
        {
            // Lists found by the existing-list path of Initialize may lack this column, so it is
            // added to the parent list the first time a row is written.
            if (!spItem.Fields.ContainsField("RegisterFolderEvent"))
            {
                spItem.ParentList.Fields.Add("RegisterFolderEvent", SPFieldType.Boolean, false);
                spItem.ParentList.Update();
            }

            // Title holds the workflow full name; together with ListTitle it forms the key that
            // ItemExists and the lookups match on.
            spItem["Title"] = item.ProcFullName;
            spItem["K2ServerName"] = item.K2ServerName;
            spItem["K2ManagementServerName"] = item.K2ManagementServerName;
            spItem["SharePointIntegrationServiceSiteURL"] = item.SharePointRuntimeServiceSiteURL;
            spItem["Folio"] = item.Folio;
            spItem["Events"] = item.Events;
            spItem["MetaDataDetail"] = item.MetaData;
            // Stored in its string form because the column is Text.
            spItem["SetUserPermissionsOnStart"] = item.SetUserPermissionsOnStart.ToString();
            spItem["ListTitle"] = item.SourceListTitle;
            spItem["Events"] = item.Events;
            spItem["RegisterFolderEvent"] = item.RegisterFolderEvent;
            spItem.Update();
            // Logging happens only after the row has been saved.
            AddEventLogInfo(item);

        }

        private void AddEventLogInfo(K2IntegrationItem item)
        {
            // Logging runs elevated, and any failure is swallowed, so a logging problem never
            // undoes or fails the write that already succeeded.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    using (Logger log = new Logger())
                    {
                        log.LogInformation(LogSourceTypes.K2SharePointWebServices, " AddOrUpdateItem",
                            "Entry added: " + Environment.NewLine +
                            "Title: " + item.ProcFullName + Environment.NewLine +
                            "K2ServerName: " + item.K2ServerName + Environment.NewLine +
                            "K2ManagementServerName: " + item.K2ManagementServerName + Environment.NewLine +
                            "ListTitle: " + item.SourceListTitle + Environment.NewLine +
                            "SharePointIntegrationServiceSiteURL" + item.SharePointRuntimeServiceSiteURL + Environment.NewLine +
                            "Folio: " + item.Folio + Environment.NewLine +
                            "Events: " + item.Events + Environment.NewLine +
                            "MetaDataDetail: " + item.MetaData + Environment.NewLine +
                            "SetUserPermissionsOnStart: " + item.SetUserPermissionsOnStart.ToString());
                    }
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// GetIntegrationItem
        /// </summary>
        /// <param name="workflowFullName"></param>
        /// <param name="sourceListTitle"></param>
        /// <returns></returns>
        public K2IntegrationItem GetIntegrationItemForWorkflow(string workflowFullName, string sourceListTitle)
        {
            // When nothing matches, callers get an unpopulated item rather than null. The first
            // matching row, in collection order, wins.
            K2IntegrationItem item = new K2IntegrationItem();
            foreach (SPListItem listItem in _integrationList.Items)
            {
                // Content-type rows match on Title alone; a row with ListTitle
                // "ContentType:Invoice" matches any sourceListTitle when its Title equals
                // workflowFullName.
                if (listItem["ListTitle"].ToString().ToLower().Trim().Contains("contenttype:"))
                {
                    if (listItem["Title"].ToString().ToLower().Trim().Equals(workflowFullName.ToLower().Trim()))
                    {
                        item.UpdateItem(listItem);
                        break;
                    }
                }
                else
                {
                    if (listItem["Title"].ToString().ToLower().Trim().Equals(workflowFullName.ToLower().Trim()) &&
                        listItem["ListTitle"].ToString().ToLower().Trim().Equals(sourceListTitle.ToLower().Trim()))
                    {
                        item.UpdateItem(listItem);
                        break;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Returns the first row whose ListTitle equals sourceListTitle, ignoring case and spaces,
        /// and whose Events text contains events as a substring. For example, events "added"
        /// matches Events "ItemAdded,ItemUpdated". When nothing matches, an empty item is returned.
        /// </summary>
        public K2IntegrationItem GetIntegrationItemForEvents(string sourceListTitle, string events)
        {
            K2IntegrationItem item = new K2IntegrationItem();
            foreach (SPListItem listItem in _integrationList.Items)
            {
                if (listItem["ListTitle"].ToString().ToLower().Trim().Equals(sourceListTitle.ToLower().Trim()) &&
                    listItem["Events"] != null &&
                    listItem["Events"].ToString().ToLower().Trim().Contains(events.ToLower().Trim()))
                {
                    item.UpdateItem(listItem);
                    break;
                }
            }
            return item;
        }

        public K2IntegrationItem[] GetIntegrationItemsForEvents(string sourceListTitle, string events)
        {
            List<K2IntegrationItem> items = new List<K2IntegrationItem> { };
            foreach (SPListItem listItem in _integrationList.Items)
            {
                // Rows with no Events value are skipped before ListTitle is read.
                if (listItem["Events"] == null)
                {
                    continue;
                }

                if (listItem["ListTitle"].ToString().ToLower().Trim().Equals(sourceListTitle.ToLower().Trim()) &&
                    listItem["Events"].ToString().ToLower().Trim().Contains(events.ToLower().Trim()))
                {
                    K2IntegrationItem item = new K2IntegrationItem();
                    item.UpdateItem(listItem);
                    items.Add(item);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Works like the overload above, with culture-invariant case-insensitive comparisons. Rows
        /// that have a non-empty Associations value must also contain webId; rows without that
        /// column, or with an empty value, pass on title and events alone.
        /// </summary>
        public K2IntegrationItem[] GetIntegrationItemsForEvents(Guid webId, string sourceListTitle, string events)
        {
            List<K2IntegrationItem> items = new List<K2IntegrationItem> { };
            foreach (SPListItem listItem in _integrationList.Items)
            {
                if (listItem["Events"] == null)
                {
                    continue;
                }

                bool addItem = listItem["ListTitle"].ToString().Trim().Equals(sourceListTitle.Trim(), StringComparison.InvariantCultureIgnoreCase);
                addItem = addItem && listItem["Events"].ToString().Trim().IndexOf(events.Trim(), StringComparison.InvariantCultureIgnoreCase) >= 0;

                // make sure we only grab the items of this web application here
                if (listItem.Fields.ContainsField("Associations") && listItem["Associations"] != null && !String.IsNullOrEmpty(listItem["Associations"].ToString()))
                {
                    // Contains is an ordinal, case-sensitive check against webId.ToString(), the
                    // "D" format of lowercase hex with hyphens.
                    if (!listItem["Associations"].ToString().Contains(webId.ToString())) addItem = false;
                }

                if (addItem)
                {
                    K2IntegrationItem item = new K2IntegrationItem();
                    item.UpdateItem(listItem);
                    items.Add(item);                    
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Returns every row for the list, but only rows with a non-null Events value, even though
        /// events aren't compared otherwise.
        /// </summary>
        public K2IntegrationItem[] GetIntegrationItemsForList(string sourceListTitle)
        {
            List<K2IntegrationItem> items = new List<K2IntegrationItem> { };
            foreach (SPListItem listItem in _integrationList.Items)
            {
                if (listItem["Events"] == null)
                {
                    continue;
                }

                if (listItem["ListTitle"].ToString().ToLower().Trim().Equals(sourceListTitle.ToLower().Trim()))
                {
                    K2IntegrationItem item = new K2IntegrationItem();
                    item.UpdateItem(listItem);
                    items.Add(item);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Matches the list title ignoring case and applies the same Associations filter by webId
        /// as the events overload.
        /// </summary>
        public K2IntegrationItem[] GetIntegrationItemsForList(Guid webId, string sourceListTitle)
        {
            List<K2IntegrationItem> items = new List<K2IntegrationItem> { };
            foreach (SPListItem listItem in _integrationList.Items)
            {
                if (listItem["Events"] == null)
                {
                    continue;
                }

                bool addItem = listItem["ListTitle"].ToString().Trim().Equals(sourceListTitle.Trim(), StringComparison.InvariantCultureIgnoreCase);
                
                // make sure we only grab the items of this web application here
                if (listItem.Fields.ContainsField("Associations") && listItem["Associations"] != null && !String.IsNullOrEmpty(listItem["Associations"].ToString()))
                {
                    if (!listItem["Associations"].ToString().Contains(webId.ToString())) addItem = false;
                }

                if (addItem)
                {
                    K2IntegrationItem item = new K2IntegrationItem();
                    item.UpdateItem(listItem);
                    items.Add(item);
                }

            }
            return items.ToArray();
        }

        /// <summary>
        /// Deletes at most one row: the first whose ListTitle matches, whose Events is non-empty,
        /// and whose ProcFullName equals processName ignoring case. Returns true only when a delete
        /// happened. The finally block restores AllowUnsafeUpdates on every path.
        /// </summary>
        public bool RemoveItem(string sourceListTitle, string processName)
        {
            bool success = false;
            bool iauu = _rootWeb.AllowUnsafeUpdates;
            try
            {
                this._rootWeb.AllowUnsafeUpdates = true;
                foreach (SPListItem item in _integrationList.Items)
                {
                    // A null ListTitle value throws here. The catch then reports false,
                    // even if an earlier item was processed.
                    if (item["ListTitle"].ToString().ToLower().Trim().Equals(sourceListTitle.ToLower().Trim()) &&
                        item["Events"] != null && item["Events"].ToString() != string.Empty)
                    {
                        K2IntegrationItem k2listitem = new K2IntegrationItem();
                        k2listitem.UpdateItem(item);

                        if (k2listitem.ProcFullName.ToLower() == processName.ToLower())
                        {
                            // The loop stops at the first deletion, so enumeration doesn't
                            // continue over the changed collection.
                            _integrationList.Items.DeleteItemById(item.ID);
                            _integrationList.Update();
                            success = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                success = false;
            }
            finally
            {
                this._rootWeb.AllowUnsafeUpdates = iauu;
            }
            return success;
        }

        /// <summary>
        /// A row with a non-empty Associations value that includes webId loses that web's entry,
        /// and is deleted only when no associations remain. Rows without associations are deleted
        /// outright when the process name matches. Rows whose associations don't include webId are
        /// left untouched.
        /// </summary>
        public bool RemoveItem(Guid webId, string sourceListTitle, string processName)
        {
            bool success = false;
            bool iauu = _rootWeb.AllowUnsafeUpdates;
            try
            {
                this._rootWeb.AllowUnsafeUpdates = true;
                foreach (SPListItem item in _integrationList.Items)
                {
                    if (item["ListTitle"].ToString().ToLower().Trim().Equals(sourceListTitle.ToLower().Trim()) &&
                        item["Events"] != null && item["Events"].ToString() != string.Empty)
                    {
                        bool mustRemove = false;
                        if (item.Fields.ContainsField("Associations") && item["Associations"] != null && !String.IsNullOrEmpty(item["Associations"].ToString()))
                        {
                            if (item["Associations"].ToString().Contains(webId.ToString()))
                            {
                                // remove association
                                K2IntegrationItem k2item = new K2IntegrationItem();
                                k2item.UpdateItem(item);
                                if (k2item.ProcFullName.ToLower() == processName.ToLower())
                                {
                                    // For Associations ",{A},{B}" and webId {A}, the result is
                                    // ",{B}". Removing {B} later leaves an empty string, which
                                    // triggers the deletion below.
                                    string assoc = "," + webId.ToString("D");
                                    k2item.Associations = k2item.Associations.Replace(assoc, "");

                                    item["Associations"] = k2item.Associations;
                                    item.Update();
                                    // UpdateItem doesn't map Associations, so the direct write
                                    // above is what saves it. This call rewrites the other mapped
                                    // columns through ItemExists' match and logs the entry.
                                    AddOrUpdateItem(k2item);

                                    // no more associations => remove
                                    if (String.IsNullOrEmpty(k2item.Associations)) mustRemove = true;
                                    // Success is reported even when the row stays because other
                                    // associations remain.
                                    success = true;                                    
                                }
                            }
                        }
                        else
                        {
                            mustRemove = true;
                        }

                        // The process name is checked again here, because rows without
                        // associations reach this point with no name test yet.
                        if (mustRemove)
                        {
                            K2IntegrationItem k2listitem = new K2IntegrationItem();
                            k2listitem.UpdateItem(item);

                            if (k2listitem.ProcFullName.ToLower() == processName.ToLower())
                            {
                                _integrationList.Items.DeleteItemById(item.ID);
                                _integrationList.Update();
                                success = true;
                                break;
                            }
                        }
                        
                    }
                }
            }
            catch
            {
                success = false;
            }
            finally
            {
                this._rootWeb.AllowUnsafeUpdates = iauu;
            }
            return success;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases only the root web this object opened; the K2SPContext passed to the constructor
        /// isn't disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_rootWeb != null)
            {
                _rootWeb.Close();
                _rootWeb.Dispose();
            }
        }
        #endregion

    }
}
