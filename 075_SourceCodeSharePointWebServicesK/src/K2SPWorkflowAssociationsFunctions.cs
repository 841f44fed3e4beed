/*
 * Creates or updates SharePoint workflow associations on a list or a site content type. It also
 * supports them by creating missing task and history lists, rewriting a workflow feature's element
 * XML, storing integration list items and settings, and copying page and assembly files to disk.
 * The association methods follow one path: ensure the lists exist, read them by title, resolve the
 * workflow template into spObject, then find an existing association or build one. Start options,
 * major check-in settings and association data are applied before saving. Helpers pass state
 * through the SPObject argument: GetWorkflowTemplate sets SPWorkflowTemplate, the lookup helpers
 * read it, and SPWorkflowAssociation is set by one step and read by the next. GetWorkflowTemplate
 * must therefore run before any lookup. The methods ending in 2 only pack boolean flags into a
 * K2SPWorkflowStartOptions and call the matching obsolete method.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.IO;
using System.Web.Services;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;

using SourceCode.SharePoint.WebServices.K2SPObjects;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// This functions class is used to associate, remove & manage the workflow on 
    /// site, list or content type level
    /// </summary>
    public class K2SPWorkflowAssociationsFunctions
    {
        /// <summary>
        /// To get the conent culture info from current thread
        /// </summary>
        public static CultureInfo CultInfo
        {
            get
            {
                // This is the UI culture, not CurrentCulture. GetWorkflowTemplate reads it to get
                // the localized feature title that it compares with template names.
                return Thread.CurrentThread.CurrentUICulture;
            }
        }

        /// <summary>
        /// To associate the workflow with list
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="workflowFullName">workflowFullName</param>
        /// <param name="associationName">associationName</param>
        /// <param name="taskListName">taskListName</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="startOptions">startOptions</param>
        /// <param name="formType">formType</param>
        /// <returns></returns>
        public static Guid AssociateK2WorkflowWithList(SPObject spObject, string workflowFullName, string associationName
            , string taskListName, string historyListName, K2SPWorkflowStartOptions startOptions, string formType)
        {
            // Any failure is logged and rethrown with `throw;`, so the caller gets the original
            // SharePoint exception with its stack.
            try
            {
                // Missing task and history lists are created first. This throws only when both
                // names are equal; other creation errors are just logged, so a list that still
                // does not exist shows up as an exception on the indexer below.
                EnsureHistoryAndTaskListExist(spObject, historyListName, taskListName);
                // Lists are indexed by title, so the names must match list titles, not URLs.
                SPList taskList = spObject.SPWeb.Lists[taskListName];
                SPList historyList = spObject.SPWeb.Lists[historyListName];
                // Sets spObject.SPWorkflowTemplate from the site feature and form type. If no
                // template is found, GetWorkflowAssocationId below throws.
                GetWorkflowTemplate(spObject, formType);

                SPWorkflowAssociationCollection associations = spObject.SPList.WorkflowAssociations;
               
                // Guid.Empty means no existing association matched, so a new one is created. Any
                // other id is reused and updated in place.
                Guid associationId = GetWorkflowAssocationId(spObject, associations, associationName, workflowFullName);
                if (associationId.Equals(Guid.Empty))
                {
                    // CreateListAssociation only builds the association in memory.
                    // AddWorkflowAssociation stores it on the list and returns the stored
                    // instance, which replaces the in-memory one so later changes apply to the
                    // saved association.
                    spObject.SPWorkflowAssociation = SPWorkflowAssociation.CreateListAssociation(spObject.SPWorkflowTemplate, associationName, taskList, historyList);
                    spObject.SPWorkflowAssociation = spObject.SPList.AddWorkflowAssociation(spObject.SPWorkflowAssociation);
                }
                else
                {
                    // For an existing association, the name and both lists are overwritten with
                    // the requested ones, so running again with a different task list repoints it.
                    spObject.SPWorkflowAssociation = spObject.SPList.WorkflowAssociations[associationId];
                    spObject.SPWorkflowAssociation.Name = associationName;
                    spObject.SPWorkflowAssociation.SetTaskList(taskList);
                    spObject.SPWorkflowAssociation.SetHistoryList(historyList);
                }
                // With start on major check-in, start options are applied before the check-in
                // settings, because AllowStartOnMajorCheckIn overwrites PermissionsManual with
                // ViewPages. Without it they are applied after, because NotAllowStartOnMajorCheckIn
                // clears PermissionsManual and a requested ManageLists must survive.
                if (startOptions.AllowStartOnMajorCheckIn)
                {
                    SetWorkflowStartOptions(spObject, startOptions);
                    AllowStartOnMajorCheckIn(spObject);
                }
                else
                {
                    NotAllowStartOnMajorCheckIn(spObject);
                    SetWorkflowStartOptions(spObject, startOptions);
                }
                // Association data is written for the IP form type (ignoring case) and also
                // whenever start on major check-in is requested. Example: formType "aspx" with
                // major check-in off leaves the existing association data untouched.
                if (formType.Equals("IP", StringComparison.InvariantCultureIgnoreCase) || startOptions.AllowStartOnMajorCheckIn)
                {
                    SetAssociationData(spObject, workflowFullName);
                }
                // One update saves the name, lists, start options, permissions and association
                // data set above. The list-level approval setting was already saved by the
                // check-in helpers.
                spObject.SPList.UpdateWorkflowAssociation(spObject.SPWorkflowAssociation);
                return spObject.SPWorkflowAssociation.Id;
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2Workflows::AssociateWorkflowWithList", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// To associate the workflow with content type
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="workflowFullName">workflowFullName</param>
        /// <param name="associationName">associationName</param>
        /// <param name="taskListName">taskListName</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="startOptions">startOptions</param>
        /// <param name="formType">formType</param>
        /// <param name="updateSiteAndListContentTypes">updateSiteAndListContentTypes</param>
        /// <returns></returns>
        public static Guid AssociateK2WorkflowWithContentType(SPObject spObject, string workflowFullName, string associationName
            , string taskListName, string historyListName, K2SPWorkflowStartOptions startOptions, string formType, bool updateSiteAndListContentTypes)
        {
            // Failures are logged and rethrown with their original stack.
            try
            {
                // Lists are created in and read from spObject.SPWeb even though the association
                // belongs to a content type.
                EnsureHistoryAndTaskListExist(spObject, historyListName, taskListName);
                SPList taskList = spObject.SPWeb.Lists[taskListName];
                SPList historyList = spObject.SPWeb.Lists[historyListName];
                // Associations are searched on the content type held by spObject, not on a list.
                SPWorkflowAssociationCollection associations = spObject.SPContentType.WorkflowAssociations;
                GetWorkflowTemplate(spObject, formType);
                Guid associationId = GetWorkflowAssocationId(spObject, associations, associationName, workflowFullName);
                if (associationId.Equals(Guid.Empty))
                {
                    // The site content type factory takes list titles rather than SPList objects,
                    // which is why Title is passed.
                    spObject.SPWorkflowAssociation = SPWorkflowAssociation.CreateSiteContentTypeAssociation(spObject.SPWorkflowTemplate, associationName, taskList.Title, historyList.Title);
                    // Start options are applied before AddWorkflowAssociation, so the stored
                    // association is created with them.
                    SetWorkflowStartOptions(spObject, startOptions);
                    spObject.SPWorkflowAssociation = spObject.SPContentType.AddWorkflowAssociation(spObject.SPWorkflowAssociation);
                    // A newly added association is switched on if it is disabled. The change is
                    // saved by UpdateWorkflowAssociation below.
                    if (!spObject.SPWorkflowAssociation.Enabled)
                    {
                        spObject.SPWorkflowAssociation.Enabled = true;
                    }
                }
                else
                {
                    // Unlike the list path, an existing content type association keeps its task
                    // and history lists. Only its name, start options and enabled state change.
                    spObject.SPWorkflowAssociation = associations[associationId];
                    spObject.SPWorkflowAssociation.Name = associationName;
                    SetWorkflowStartOptions(spObject, startOptions);
                    if (!spObject.SPWorkflowAssociation.Enabled)
                    {
                        spObject.SPWorkflowAssociation.Enabled = true;
                    }
                }
                // Here association data depends only on the IP form type; major check-in does not
                // add it as it does for lists.
                if (formType.Equals("IP", StringComparison.InvariantCultureIgnoreCase))
                {
                    SetAssociationData(spObject, workflowFullName);
                }
                // The content type is updated first, so the push to children below carries the
                // changed association.
                spObject.SPContentType.UpdateWorkflowAssociation(spObject.SPWorkflowAssociation);
                // The first true asks for a full change list. The single flag controls pushing
                // both to derived site content types and to list content types.
                spObject.SPContentType.UpdateWorkflowAssociationsOnChildren(true, updateSiteAndListContentTypes,
                    updateSiteAndListContentTypes);
                // Major check-in is set only when requested, and nothing here clears it when off.
                // AllowStartOnMajorCheckIn works on spObject.SPList, so spObject must also hold
                // the target list.
                if (startOptions.AllowStartOnMajorCheckIn)
                {
                    AllowStartOnMajorCheckIn(spObject);
                }
                // Returns the association's ParentAssociationId, where the list method returns Id.
                return spObject.SPWorkflowAssociation.ParentAssociationId;
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2Workflows::AssociateWorkflowWithList", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// To associate the workflow with list.
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="taskListName">taskListName</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="associationName">associationName</param>
        /// <param name="startOptions">startOptions</param>
        /// <returns></returns>
        [Obsolete]
        public static Guid AssociateWorkflowWithList(SPObject spObject, string taskListName, string historyListName, string associationName, K2SPWorkflowStartOptions startOptions)
        {
            try
            {
                EnsureHistoryAndTaskListExist(spObject, historyListName, taskListName);
                // The list names and the four start flags are logged before any lookup, so they
                // appear even if a later step fails.
                Shared.WriteInfo("K2Workflows::Info", "Task:" + taskListName + ",History: " + historyListName);
                Shared.WriteInfo("K2Workflows::Info", startOptions.AllowStartManually.ToString() + "," + startOptions.AllowStartOnChange.ToString() + ","
                    + startOptions.AllowStartOnCreate.ToString() + "," + startOptions.AllowStartOnMajorCheckIn.ToString());
                SPList taskList = spObject.SPWeb.Lists[taskListName];
                SPList historyList = spObject.SPWeb.Lists[historyListName];
                SPWorkflowAssociationCollection associations = spObject.SPList.WorkflowAssociations;
                // With an empty form type and the fixed feature id in GetWorkflowTemplate, no
                // template name is chosen. Other features still match by their localized title.
                GetWorkflowTemplate(spObject, "");

                // True means no association with this template and exact name existed, and a new,
                // not yet stored one was placed in spObject.SPWorkflowAssociation. False means an
                // existing one was placed there.
                if (ListWorkflowAssociationExists(spObject, associationName, taskList, historyList, associations))
                {
                    Shared.WriteInfo("K2Workflows:AllowStartOnMajorCheckIn", "ListWorkflowAssociationExists - Data" + associationName + "," + taskList + "," + historyList + "," + associations);
                    SetWorkflowStartOptions(spObject, startOptions);
                    Shared.WriteInfo("K2Workflows:AllowStartOnMajorCheckIn", "SetWorkflowStartOptions - Complete");
                    // Adds the new association to the list and keeps the stored instance for the
                    // steps below.
                    spObject.SPWorkflowAssociation = spObject.SPList.AddWorkflowAssociation(spObject.SPWorkflowAssociation);
                    Shared.WriteInfo("K2Workflows:AllowStartOnMajorCheckIn", "SPWorkflowAssociation - Complete");

                    // The check-in helpers run after SetWorkflowStartOptions here, so they set
                    // PermissionsManual last: ViewPages with major check-in, an empty mask without
                    // it.
                    if (startOptions.AllowStartOnMajorCheckIn)
                    {
                        AllowStartOnMajorCheckIn(spObject);
                    }
                    else
                    {
                        NotAllowStartOnMajorCheckIn(spObject);
                    }
                }
                else
                {
                    // For an existing association, options are reapplied and it is enabled and
                    // saved before the check-in settings are set.
                    SetWorkflowStartOptions(spObject, startOptions);
                    if (!spObject.SPWorkflowAssociation.Enabled)
                    {
                        spObject.SPWorkflowAssociation.Enabled = true;
                    }
                    spObject.SPList.UpdateWorkflowAssociation(spObject.SPWorkflowAssociation);
                    
                   
                    if (startOptions.AllowStartOnMajorCheckIn)
                    {
                        AllowStartOnMajorCheckIn(spObject);
                    }
                    else
                    {
                        NotAllowStartOnMajorCheckIn(spObject);
                    }
                }
                // Returns the Id of whichever association spObject holds after the branch, new or
                // existing.
                return spObject.SPWorkflowAssociation.Id;
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2Workflows::AssociateWorkflowWithList", ex.Message);
                // Errors are logged and rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// To associate the workflow with list.
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="taskListName">taskListName</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="associationName">associationName</param>
        /// <param name="AllowStartManually">AllowStartManually</param>
        /// <param name="AllowStartOnChange">AllowStartOnChange</param>
        /// <param name="AllowStartOnMajorCheckIn">AllowStartOnMajorCheckIn</param>
        /// <param name="AllowStartOnCreate">AllowStartOnCreate</param>
        /// <param name="RequireManagePermissions">RequireManagePermissions</param>
        /// <returns></returns>
        [Obsolete]
        public static Guid AssociateWorkflowWithList2(SPObject spObject, string taskListName, string historyListName, 
            string associationName, bool AllowStartManually, bool AllowStartOnChange,
            bool AllowStartOnMajorCheckIn, bool AllowStartOnCreate,bool RequireManagePermissions)
        {
            // Only packs the separate flags into a K2SPWorkflowStartOptions and delegates;
            // behaviour is that of AssociateWorkflowWithList.
            K2SPWorkflowStartOptions _StartOptions = new K2SPWorkflowStartOptions();
            _StartOptions.AllowStartManually = AllowStartManually;
            _StartOptions.AllowStartOnChange = AllowStartOnChange;
            _StartOptions.AllowStartOnMajorCheckIn = AllowStartOnMajorCheckIn;
            _StartOptions.AllowStartOnCreate = AllowStartOnCreate;
            _StartOptions.RequireManagePermissions = RequireManagePermissions;
            
            return AssociateWorkflowWithList(spObject, taskListName, historyListName, associationName, _StartOptions);
        }

        /// <summary>
        /// To associate the workflow with content type
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="taskListName">taskListName</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="associationName">associationName</param>
        /// <param name="startOptions">startOptions</param>
        /// <param name="updateSiteAndListContentTypes">updateSiteAndListContentTypes</param>
        /// <returns></returns>
        [Obsolete]
        public static Guid AssociateWorkflowWithContentType(SPObject spObject, string taskListName, string historyListName, string associationName, K2SPWorkflowStartOptions startOptions, bool updateSiteAndListContentTypes)
        {
            try
            {
                EnsureHistoryAndTaskListExist(spObject, historyListName, taskListName);
                SPList taskList = spObject.SPWeb.Lists[taskListName];
                SPList historyList = spObject.SPWeb.Lists[historyListName];
                SPWorkflowAssociationCollection associations = spObject.SPContentType.WorkflowAssociations;
                // Same empty form type as the obsolete list method, with the same effect on
                // template selection.
                GetWorkflowTemplate(spObject, "");

                // True means no association on the content type used the same template, so a new
                // in-memory one was built. The association name is not compared.
                if (ContentTypeWorkflowAssociationExists(spObject, associationName, taskList, historyList, associations))
                {
                    SetWorkflowStartOptions(spObject, startOptions);
                    // The new association is added to the content type and the stored instance is
                    // kept before enabling it.
                    spObject.SPWorkflowAssociation = spObject.SPContentType.AddWorkflowAssociation(spObject.SPWorkflowAssociation);
                    if (!spObject.SPWorkflowAssociation.Enabled)
                        spObject.SPWorkflowAssociation.Enabled = true;

                    // The push to children runs in both branches, so derived and list content
                    // types receive the association when the flag is set.
                    spObject.SPContentType.UpdateWorkflowAssociationsOnChildren(true, updateSiteAndListContentTypes,
                        updateSiteAndListContentTypes);

                    if (startOptions.AllowStartOnMajorCheckIn)
                    {
                        AllowStartOnMajorCheckIn(spObject);
                    }
                }
                else
                {
                    // For an existing association, options are reapplied and it is enabled, saved
                    // and pushed down before the check-in setting.
                    SetWorkflowStartOptions(spObject, startOptions);
                    if (!spObject.SPWorkflowAssociation.Enabled)
                    {
                        spObject.SPWorkflowAssociation.Enabled = true;
                    }
                    spObject.SPContentType.UpdateWorkflowAssociation(spObject.SPWorkflowAssociation);
                    spObject.SPContentType.UpdateWorkflowAssociationsOnChildren(true, updateSiteAndListContentTypes, 
                        updateSiteAndListContentTypes);
                    if (startOptions.AllowStartOnMajorCheckIn)
                    {
                        AllowStartOnMajorCheckIn(spObject);
                    }
                }
                // Returns Id, not ParentAssociationId as AssociateK2WorkflowWithContentType does.
                return spObject.SPWorkflowAssociation.Id;
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2Workflows:AssociateWorkflowWithContentType", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// To associate the workflow with content type.
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="taskListName">taskListName</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="associationName">associationName</param>
        /// <param name="AllowStartManually">AllowStartManually</param>
        /// <param name="AllowStartOnChange">AllowStartOnChange</param>
        /// <param name="AllowStartOnMajorCheckIn">AllowStartOnMajorCheckIn</param>
        /// <param name="AllowStartOnCreate">AllowStartOnCreate</param>
        /// <param name="RequireManagePermissions">RequireManagePermissions</param>
        /// <param name="updateSiteAndListContentTypes">updateSiteAndListContentTypes</param>
        /// <returns></returns>
        [Obsolete]
        public static Guid AssociateWorkflowWithContentType2(SPObject spObject, string taskListName, string historyListName, string associationName, 
            bool AllowStartManually, bool AllowStartOnChange, bool AllowStartOnMajorCheckIn, bool AllowStartOnCreate, bool RequireManagePermissions, bool updateSiteAndListContentTypes)
        {
            // Only packs the flags into a K2SPWorkflowStartOptions and delegates to
            // AssociateWorkflowWithContentType.
            K2SPWorkflowStartOptions _StartOptions = new K2SPWorkflowStartOptions();
            _StartOptions.AllowStartManually = AllowStartManually;
            _StartOptions.AllowStartOnChange = AllowStartOnChange;
            _StartOptions.AllowStartOnMajorCheckIn = AllowStartOnMajorCheckIn;
            _StartOptions.AllowStartOnCreate = AllowStartOnCreate;
            _StartOptions.RequireManagePermissions = RequireManagePermissions;
            return AssociateWorkflowWithContentType(spObject, taskListName, historyListName, associationName, _StartOptions,updateSiteAndListContentTypes);
        }

        /// <summary>
        /// To update workflow feature with task form
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="TaskType">TaskType</param>
        /// <param name="TaskFormURN">TaskFormURN</param>
        public static void UpdateWorkflowFeatureWithTaskForm(SPObject spObject, int TaskType, string TaskFormURN)
        {
            try
            {
                SPFeatureDefinitionCollection _FeatureDef = SPFarm.Local.FeatureDefinitions;
                // The feature definition comes from the site feature held by spObject, and its
                // element file on disk is rewritten below.
                SPFeatureDefinition _MyFeatureDef = spObject.SPSiteFeature.Definition;
                // Element definitions are read for the current culture, not for CultInfo, which is
                // the UI culture.
                CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
                SPElementDefinitionCollection spEle = _MyFeatureDef.GetElementDefinitions(cultureInfo);
                XmlDocument _XmlKeys = new XmlDocument();
                _XmlKeys.XmlResolver = null;
                // Each element is loaded into the same document, and the loop stops at the first
                // one whose root is Workflow. If none is, the document keeps the last element
                // loaded and the lookups below run on it.
                foreach (SPElementDefinition e in spEle)
                {
                    _XmlKeys.LoadXml(e.XmlDefinition.OuterXml);
                    if (_XmlKeys.DocumentElement.Name == "Workflow")
                    {
                        break;
                    }
                }
                // Maps the sp prefix through XMLGeneral.GetNSManager so the XPath queries can
                // address the namespaced elements.
                XmlNamespaceManager _NsMgr = XMLGeneral.GetNSManager(_XmlKeys, "sp");
                // If the element has no MetaData node, _MetaData is null and appending a new
                // Task0_FormURN node throws. That exception is logged and rethrown.
                XmlNode _MetaData = _XmlKeys.SelectSingleNode("//sp:MetaData", _NsMgr);
                // Only the first Task0_FormURN found anywhere in the element is updated.
                XmlNode _aTaskFormNode = _XmlKeys.SelectSingleNode("//sp:Task0_FormURN", _NsMgr);
                if (_aTaskFormNode == null)
                {
                    // The new node is created in the namespace of MetaData, so the lookup above
                    // with the sp prefix finds it on a later call.
                    XmlNode _NewNode = _XmlKeys.CreateNode(XmlNodeType.Element, "Task0_FormURN", _MetaData.NamespaceURI);
                    _NewNode.InnerText = TaskFormURN;
                    _MetaData.AppendChild(_NewNode);
                }
                else
                {
                    _aTaskFormNode.InnerText = TaskFormURN;
                }
                // Wraps the workflow element in an Elements root in the SharePoint namespace, so
                // the saved file has the shape of a feature element manifest. Example: <Workflow
                // ...> becomes <Elements ...><Workflow ...></Elements>.
                _XmlKeys.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Elements xmlns=\"http://schemas.microsoft.com/sharepoint/\">" + _XmlKeys.OuterXml + "</Elements>");

                // The result overwrites workflow.xml in the feature's root directory, whatever
                // file the element was read from.
                _XmlKeys.Save(_MyFeatureDef.RootDirectory + "\\workflow.xml");

                // The cached definition is dropped and unprovisioned, then updated and provisioned
                // again, so the rewritten file is read back.
                _MyFeatureDef.Uncache();
                _MyFeatureDef.Unprovision();

                _MyFeatureDef.Update(true);
                _MyFeatureDef.Provision();
                Shared.WriteInfo("K2Workflows:UpdateWorkflowFeatureWithTaskForm", "Feature updated");
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2Workflows:UpdateWorkflowFeatureWithTaskForm", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// To ensure history and task list exist.
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="taskListName">taskListName</param>
        private static void EnsureHistoryAndTaskListExist(SPObject spObject, string historyListName, string taskListName)
        {
            // The name check is outside the try, so this exception reaches the caller. It ignores
            // case, so "Tasks" and "tasks" are rejected.
            if (taskListName.ToLower().Equals(historyListName.ToLower()))
            {
                throw new Exception("Task list and history list names cannot be the same");
            }
            try
            {
                // A list is created only when spObject.GetList finds none, so existing lists are
                // reused as they are, whatever their template.
                if (spObject.GetList(taskListName) == null)
                {
                    // The new task list is read back by title to put it on the Quick Launch and
                    // saved. The history list is created without that step.
                    spObject.SPWeb.Lists.Add(taskListName, "", SPListTemplateType.Tasks);
                    SPList newList = spObject.SPWeb.Lists[taskListName];
                    newList.OnQuickLaunch = true;
                    newList.Update();
                }

                if (spObject.GetList(historyListName) == null)
                {
                    spObject.SPWeb.Lists.Add(historyListName, "", SPListTemplateType.WorkflowHistory);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The callers then index Lists
                // by name, which fails there if the list could not be created.
                Shared.WriteError("K2Workflows::AssociateWorkflowWithList", ex.Message);
            }
        }

        /// <summary>
        /// To ensure history and task web exist.
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="historyListName">historyListName</param>
        /// <param name="taskSiteName">taskSiteName</param>
        private static void EnsureHistoryAndTaskWebExist(SPObject spObject, string historyListName, string taskSiteName)
        {
            try
            {
                // Here the same-name check is inside the try, so the exception is caught and only
                // logged, unlike in EnsureHistoryAndTaskListExist.
                if (taskSiteName.ToLower().Equals(historyListName.ToLower()))
                {
                    throw new Exception("Task list and history list names cannot be the same");
                }
                if (spObject.GetList(taskSiteName) == null)
                {
                    spObject.SPWeb.Lists.Add(taskSiteName, "", SPListTemplateType.Tasks);
                    SPList newList = spObject.SPWeb.Lists[taskSiteName];
                    newList.OnQuickLaunch = true;
                    newList.Update();
                }

                if (spObject.GetList(historyListName) == null)
                {
                    spObject.SPWeb.Lists.Add(historyListName, "", SPListTemplateType.WorkflowHistory);
                }
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2Workflows::AssociateWorkflowWithList", ex.Message);
            }
        }
        /// <summary>
        /// This method is used to set the workflow start options using the specified 
        /// stratoption & spobject.
        /// </summary>
        /// <param name="SPObject">spobject instance</param>
        /// <param name="StartOptions">Mentioned the start options</param>
        private static void SetWorkflowStartOptions(SPObject SPObject, K2SPWorkflowStartOptions StartOptions)
        {
            try
            {
                // All three flags are reset and then assigned from the options, so each ends
                // exactly as requested.
                SPObject.SPWorkflowAssociation.AutoStartChange = false;
                SPObject.SPWorkflowAssociation.AutoStartCreate = false;
                SPObject.SPWorkflowAssociation.AllowManual = false;
                SPObject.SPWorkflowAssociation.AllowManual = StartOptions.AllowStartManually;
                SPObject.SPWorkflowAssociation.AutoStartCreate = StartOptions.AllowStartOnCreate;
                SPObject.SPWorkflowAssociation.AutoStartChange = StartOptions.AllowStartOnChange;

                // ManageLists is required only when manual start is on and
                // RequireManagePermissions is set. Otherwise PermissionsManual keeps whatever
                // value it already had.
                if (SPObject.SPWorkflowAssociation.AllowManual && StartOptions.RequireManagePermissions)
                {
                    SPObject.SPWorkflowAssociation.PermissionsManual = SPBasePermissions.ManageLists;
                }
            }
            catch (Exception ex)
            {
                // A failure is logged only as a warning. The caller carries on with whatever flags
                // were set before the error.
                Shared.WriteWarning("K2Workflows::SetWorkflowStartOptions", ex.Message);
            }
        }

        /// <summary>
        /// This method is used to allow the start on major check-in for 
        /// the specified spobject.
        /// </summary>
        /// <param name="spObject">spobject instance</param>
        private static void AllowStartOnMajorCheckIn(SPObject spObject)
        {
            try
            {
                // Works on the list held by spObject and makes this association the list's content
                // approval workflow. The list update saves that setting.
                SPList _List = spObject.SPList;
                spObject.SPWorkflowAssociation.PermissionsManual = SPBasePermissions.ViewPages;
                _List.DefaultContentApprovalWorkflowId = spObject.SPWorkflowAssociation.Id;
                _List.Update();
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and swallowed, so the calling association method
                // still completes.
                Shared.WriteWarning("K2Workflows:AllowStartOnMajorCheckIn", ex.Message);
            }
        }

        /// <summary>
        /// This method is used to not allow the start on major check-in for 
        /// the specified spobject.
        /// </summary>
        /// <param name="spObject">spobject instance</param>
        private static void NotAllowStartOnMajorCheckIn(SPObject spObject)
        {
            try
            {
                try
                {
                    SPList _List = spObject.SPList;
                    // Clearing sets manual-start permission back to an empty mask and detaches this
                    // association from the list when it is the approval workflow. Any error inside
                    // is discarded, so this method returns normally.
                    spObject.SPWorkflowAssociation.PermissionsManual = SPBasePermissions.EmptyMask;
                    // The approval id is cleared only when it points at this association, so a
                    // different approval workflow on the list is left alone.
                    if (_List.DefaultContentApprovalWorkflowId == spObject.SPWorkflowAssociation.Id)
                    {
                        _List.DefaultContentApprovalWorkflowId = Guid.Empty;
                    }
                    _List.Update();
                }
                catch { }
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2Workflows:AllowStartOnMajorCheckIn", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// To add or update the k2 workflow list item
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="workflowName">workflowName</param>
        /// <param name="k2ServerName">k2ServerName</param>
        /// <param name="k2ManagementServerName">k2ManagementServerName</param>
        /// <param name="listTitle">listTitle</param>
        /// <param name="sharePointIntegrationServiceSiteURL">sharePointIntegrationServiceSiteURL</param>
        /// <param name="folio">folio</param>
        /// <param name="events">events</param>
        /// <param name="association">association</param>
        /// <param name="metadatadetail">metadatadetail</param>
        /// <param name="formstechnology">formstechnology</param>
        /// <param name="setUserPermissionsOnStart">setUserPermissionsOnStart</param>
        public static void AddOrUpdateK2WorkflowListItem(SPObject spObject, string workflowName, string k2ServerName
           , string k2ManagementServerName, string listTitle, string sharePointIntegrationServiceSiteURL
            , string folio, string events, string association, string metadatadetail, string formstechnology, bool setUserPermissionsOnStart)
        {
            // Copies the arguments into a K2IntegrationItem: workflowName becomes ProcFullName and
            // listTitle becomes SourceListTitle.
            K2IntegrationItem item = new K2IntegrationItem();
            item.Events = events;
            item.Associations = association;
            item.Folio = folio;
            item.K2ManagementServerName = k2ManagementServerName;
            item.SharePointRuntimeServiceSiteURL = sharePointIntegrationServiceSiteURL;
            item.K2ServerName = k2ServerName;
            item.MetaData = metadatadetail;
            item.ProcFullName = workflowName;
            item.SetUserPermissionsOnStart = setUserPermissionsOnStart;
            item.SourceListTitle = listTitle;
            item.FormsTechnology = formstechnology;

            // K2IntegrationList.AddOrUpdateItem decides between adding and updating. The list
            // object is disposed right after the write.
            using (K2IntegrationList obj = new K2IntegrationList(spObject))
            {
                obj.AddOrUpdateItem(item);
            }

            // A K2SPContext on spObject's site and web backs the InternalSettings store, which is
            // initialized before it is read.
            using (K2SPContext k2spContext = new K2SPContext())
            {
                k2spContext.Site = spObject.SPSite;
                k2spContext.Web = spObject.SPWeb;
                InternalSettings internalSettings = new InternalSettings(k2spContext);
                internalSettings.Initialize();

                // The DelayActivityTimeDuration setting is added only when missing, so a value
                // already stored is never overwritten.
                if ( !internalSettings.ItemExists("Workflow Integration", "DelayActivityTimeDuration") )
                    internalSettings.AddSetting("Workflow Integration", "DelayActivityTimeDuration", "00:00:05");
            }

        }

        /// <summary>
        /// To add or update the aspx file
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="AspxFileName">AspxFileName</param>
        /// <param name="AspxFileBuffer">AspxFileBuffer</param>
        /// <param name="AssemblyFileName">AssemblyFileName</param>
        /// <param name="AssemblyFileBuffer">AssemblyFileBuffer</param>
        /// <returns></returns>
        public static bool AddOrUpdateAspxFile(SPObject spObject, string AspxFileName, byte[] AspxFileBuffer, string AssemblyFileName, byte[] AssemblyFileBuffer)
        {
            // Any exception is logged and turned into a false result, including the
            // ArgumentException from the path checks, so callers never see it.
            try
            {
                string _AspxFileFullPath = string.Empty;
                string _AssemblyFileFullPath = string.Empty;
                bool _CopyToSiteApplitionDirectoty = true;
                bool _AspxCopyResult = false;
                Shared.WriteInfo("AddOrUpdateAspxFile", "AddOrUpdateAspxFile: Start adding Aspx file and assembly");

                // Both folders lie under the layouts directory given by Shared.LayoutDirectory and
                // are created before any file is written.
                string _K2BelbeRaPages = Shared.LayoutDirectory() + "\\K2BelbeRaPages\\";
                string _K2BelbeRaPagesControls = Shared.LayoutDirectory() + "\\K2BelbeRaPages\\Controls\\";
                Shared.CreateDirectory(Shared.LayoutDirectory() + "\\K2BelbeRaPages\\");
                Shared.CreateDirectory(Shared.LayoutDirectory() + "\\K2BelbeRaPages\\Controls");
                Shared.CreateDirectory(_K2BelbeRaPages);
                Shared.CreateDirectory(_K2BelbeRaPagesControls);
                //If the Aspx or user control is a regualr aspx page
                //localize it to the _K2BelbeRaPages folder
                string _AspxDirectory;
                // The test is a case-insensitive substring match on ".aspx". Example: "Form.ASPX"
                // goes to the pages folder and "Form.ascx" goes to Controls.
                if (AspxFileName.ToLower().Contains(".aspx"))
                {
                    _AspxDirectory = _K2BelbeRaPages;
                }
                else //else put the file in the Controls folder
                {
                    _AspxDirectory = _K2BelbeRaPagesControls;
                }
                _AspxFileFullPath = _AspxDirectory + AspxFileName;
                // Names that leave the chosen folder after path normalization, such as
                // "..\x.aspx", are rejected before anything is written.
                if (!IsPathInsideDirectory(_AspxFileFullPath, _AspxDirectory))
                {
                    throw new ArgumentException("The file name must refer to a file inside the pages folder.", "AspxFileName");
                }
                // The page is written once. The assembly below is written into every site root
                // that has an _app_bin folder.
                _AspxCopyResult = Shared.CopyByteBufferToFile(AspxFileBuffer, _AspxFileFullPath);
                //the location of the file in the site root directory
                string _DestinationFile = string.Empty;
                //For all the iis site root directories
                foreach (string _SiteRootDirectory in GetSiteRootDirectories(spObject))
                {
                    //if this site has an _app_bin folder
                    if (Directory.Exists(_SiteRootDirectory + "\\_app_bin"))
                    {
                        //The path to where the assembly should be placed
                        _DestinationFile = _SiteRootDirectory + "\\_app_bin\\" + AssemblyFileName;
                        // The same containment check is applied to the assembly name, once per
                        // site root, because each root gives a different folder.
                        if (!IsPathInsideDirectory(_DestinationFile, _SiteRootDirectory + "\\_app_bin\\"))
                        {
                            throw new ArgumentException("The file name must refer to a file inside the _app_bin folder.", "AssemblyFileName");
                        }
                        Shared.WriteInfo("Add File To Virtual Directories", _DestinationFile);
                        // The && keeps the flag false after the first failed copy, and the loop
                        // then stops, so later roots are not written.
                        _CopyToSiteApplitionDirectoty = _CopyToSiteApplitionDirectoty && Shared.CopyBytesToFile(AssemblyFileBuffer, _DestinationFile);

                        if (!_CopyToSiteApplitionDirectoty)
                        {
                            //We had a problem with the previous CopyFileTo
                            break;
                        }
                    }
                }
                Shared.WriteInfo("AddOrUpdateAspxFile", "AddOrUpdateAspxFile: Completed adding Aspx file and assembly");
                // True only when the page copy and every attempted assembly copy succeeded. With
                // no _app_bin folder anywhere, the assembly part counts as success.
                return (_AspxCopyResult & _CopyToSiteApplitionDirectoty);
            }
            catch (Exception ex)
            {
                Shared.WriteError("AddOrUpdateAspxFile", "AddOrUpdateAspxFile: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// To check whether a file path resolves to a location below the given directory
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="directory">directory</param>
        /// <returns></returns>
        private static bool IsPathInsideDirectory(string path, string directory)
        {
            // The directory is normalized and given exactly one trailing separator, so a sibling
            // with the same prefix does not match. For C:\Pages, C:\Pages\a.aspx passes but
            // C:\PagesOld\a.aspx fails.
            string _FullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, so C:\Pages\..\web.config becomes C:\web.config
            // and fails the check.
            string _FullPath = Path.GetFullPath(path);
            // The comparison ignores case, as Windows file paths do.
            return _FullPath.StartsWith(_FullDirectory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// To retrieve the site root directories
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <returns></returns>
        private static List<string> GetSiteRootDirectories(SPObject spObject)
        {
            List<string> _Directories = new List<string>();
            try
            {
                // The web application is found from the web's URL; its IIS settings hold one
                // physical path per zone.
                SPWebApplication _wa = SPWebApplication.Lookup(new Uri(spObject.SPWeb.Url.ToString()));
                SPIisSettings k2SPIisSettings = new SPIisSettings();
                //foreach zones in this web application's iis settings
                foreach (SPUrlZone zone in _wa.IisSettings.Keys)
                {
                    string _Dir = string.Empty;
                    try
                    {
                        // A zone whose path cannot be read is logged, and the empty-string check
                        // below then skips it.
                        _Dir = _wa.IisSettings[zone].Path.ToString();
                    }
                    catch (Exception ex)
                    {
                        Shared.WriteError("K2SPFunctions", "GetSiteRootDirectories: " + ex.ToString());
                    }
                    if (!_Dir.Equals(string.Empty))
                    {
                        _Directories.Add(_Dir);
                    }
                }
                // When no zone gave a usable path, a single fallback directory from the resources
                // is used instead.
                if (_Directories.Count == 0)
                    _Directories.Add(Resource.virtualdirectories);
            }
            catch (Exception ex)
            {

                // If the lookup itself fails, the directories collected so far are returned,
                // possibly none, and the caller then copies no assembly.
                Shared.WriteError("K2SPFunctions", "GetSiteRootDirectories: " + ex.ToString());
            }
            return _Directories;
        }

        /// <summary>
        /// To check whether the aspx file exists or not
        /// </summary>
        /// <param name="PageName">PageName</param>
        /// <param name="server">HttpServerUtility instance</param>
        /// <returns></returns>
        public static bool CheckASPXFileOnServer(string PageName, HttpServerUtility server)
        {
            string path = server.MapPath(".");
            return true;
        }

        /// <summary>
        /// To check whether the workflow association already exists for the list or not
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="associationName">associationName</param>
        /// <param name="taskList">taskList</param>
        /// <param name="historyList">historyList</param>
        /// <param name="associations">SPWorkflowAssociationCollection instance</param>
        /// <returns></returns>
        private static bool ListWorkflowAssociationExists(SPObject spObject, string associationName, SPList taskList, SPList historyList, SPWorkflowAssociationCollection associations)
        {
            try
            {
                // First pass: an association matches only when its base template name and its name
                // both equal the requested ones exactly.
                foreach (SPWorkflowAssociation item in associations)
                {
                    if (item.BaseTemplate != null && item.BaseTemplate.Name == spObject.SPWorkflowTemplate.Name && item.Name == associationName)
                    {
                        spObject.SPWorkflowAssociation = item;
                        break;
                    }
                }
                if (spObject.SPWorkflowTemplate == null)
                {
                    //Could not find a workflow template with the specified name.
                    throw new Exception(Resources.K2SPFeaturesFunctions.errorCannotFindSPTemplate);
                }
                // The null test also sees an association spObject already held before the call. In
                // that case false is returned and nothing is created.
                if (spObject.SPWorkflowAssociation == null)
                {
                    Shared.WriteInfo("AssociateWorkflowWithList", "ProcessName: " + associationName + ", TaskList: " + taskList.Title + ", HistoryList: " + historyList.Title + ", SPWorkflowTemplate: " + spObject.SPWorkflowTemplate.Name);
                    // Before creating, a clash with the same name on another template is checked
                    // after trimming and ignoring case. Example: an existing "Approval " on
                    // another template blocks "approval".
                    foreach (SPWorkflowAssociation wfa in associations)
                    {
                        if (wfa.Name.Trim().ToLower().Equals(associationName.Trim().ToLower()) && wfa.BaseTemplate.Name != spObject.SPWorkflowTemplate.Name)
                        {
                            throw new Exception(Resources.K2SPFeaturesFunctions.errorSupplyNewAssociationName);
                        }
                    }
                    // The new association is only built here; the caller adds it to the list.
                    spObject.SPWorkflowAssociation = SPWorkflowAssociation.CreateListAssociation(spObject.SPWorkflowTemplate, associationName, taskList, historyList);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Every failure is wrapped in a new Exception whose message carries the inner
                // exception's text, including the two checks above.
                throw new Exception("There has been a problem associating the workflow with the list. The feature may exist ont the site but has not been activated yet." + ex.ToString());
            }
        }

        /// <summary>
        /// To set the assocaition data with process full name
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="workflowFullName">workflowFullName</param>
        private static void SetAssociationData(SPObject spObject, string workflowFullName)
        {
            // Every occurrence of PROCESSFULLNAME in the resource template is replaced with the
            // workflow name, and the result overwrites any association data already set.
            spObject.SPWorkflowAssociation.AssociationData = Regex.Replace(Resource.workflowAssociationData, "PROCESSFULLNAME", workflowFullName);
        }

        /// <summary>
        /// To get the workflow association ID
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="associations">SPWorkflowAssociationCollection instance</param>
        /// <param name="associationName">associationName</param>
        /// <param name="workflowFullName">workflowFullName</param>
        /// <returns></returns>
        private static Guid GetWorkflowAssocationId(SPObject spObject, SPWorkflowAssociationCollection associations, string associationName, string workflowFullName)
        {
            Guid result = Guid.Empty;
            try
            {
                // Throws when GetWorkflowTemplate found nothing, so callers never create an
                // association without a template.
                if (spObject.SPWorkflowTemplate == null)
                {
                    //Could not find a workflow template with the specified name.
                    throw new Exception(Resources.K2SPFeaturesFunctions.errorCannotFindSPTemplate);
                }
                result = Guid.Empty;
                Guid associationId;
                // For a site feature other than the fixed definition id, the first association on
                // the same template is returned without comparing names, or Guid.Empty if there is
                // none.
                if (spObject.SPSiteFeature != null)
                {
                    associationId = spObject.SPSiteFeature.DefinitionId;
                    if (!associationId.Equals(new Guid(@"77AAF8B1-B817-4904-B203-3D6119C05A28")))
                    {
                        // Check for existing association only for K2 smartform deployment as K2 belbera should always associate new workflow.
                        foreach (SPWorkflowAssociation wfa in associations)
                        {
                            if (wfa.BaseTemplate != null && wfa.BaseTemplate.Name == spObject.SPWorkflowTemplate.Name)
                            {
                                associationId = wfa.Id;
                                return associationId;
                            }
                        }
                        return result;
                    }
                }
                // Otherwise associations are matched by name, ignoring case. The loop does not
                // stop, so the last match wins.
                foreach (SPWorkflowAssociation wfa in associations)
                {
                    if (wfa != null && wfa.Name != null && wfa.BaseTemplate != null &&
                        wfa.Name.Equals(associationName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = wfa.Id;
                    }
                }
                // Only when no name matches is the id derived from the integration list on the
                // root web, using workflowFullName.
                if (result.Equals(Guid.Empty))
                {
                    using (K2IntegrationList list = new K2IntegrationList(spObject))
                    {
                        result = list.DeriveAssociationGuidFromK2IntegrationList(spObject.SPSite.RootWeb, associations,
                                                                                 workflowFullName);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// To check whether the workflow association already exists with content type
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="associationName">associationName</param>
        /// <param name="taskList">taskList</param>
        /// <param name="historyList">historyList</param>
        /// <param name="associations">SPWorkflowAssociationCollection instance</param>
        /// <returns></returns>
        private static bool ContentTypeWorkflowAssociationExists(SPObject spObject, string associationName, SPList taskList, SPList historyList, SPWorkflowAssociationCollection associations)
        {
            // Matches on the base template name alone, and the first such association is kept
            // whatever its name.
            foreach (SPWorkflowAssociation item in associations)
            {
                if (item.BaseTemplate != null && item.BaseTemplate.Name == spObject.SPWorkflowTemplate.Name)
                {
                    spObject.SPWorkflowAssociation = item;
                    break;
                }
            }
            // As in the list variant, an association spObject already held counts as found.
            if (spObject.SPWorkflowAssociation == null)
            {
                // The association is built from list titles and not yet added; the caller adds it
                // to the content type.
                spObject.SPWorkflowAssociation = SPWorkflowAssociation.CreateSiteContentTypeAssociation(spObject.SPWorkflowTemplate, associationName, taskList.Title, historyList.Title);
                return true;
            }
            return false;
        }


        /// <summary>
        /// To get the workflow template
        /// </summary>
        /// <param name="spObject">spObject instance</param>
        /// <param name="formType">formType</param>
        private static void GetWorkflowTemplate(SPObject spObject, string formType)
        {
            try
            {
                //Set the template of the workflow, since the feature is not provisioned yet, we use the default names.
                string procName = string.Empty;
                // SPSiteFeature must be set here. For the fixed definition id, the form type picks
                // the template name: "ip" or "aspx", ignoring case, select one of two fixed names.
                // Any other value, such as the empty string the obsolete methods pass, leaves the
                // name empty.
                if (spObject.SPSiteFeature.DefinitionId.Equals(new Guid(@"77AAF8B1-B817-4904-B203-3D6119C05A28")))
                {
                    // This is K2 workflow feature activated through K2 belbera runtime service.
                    if (formType.ToLower().Equals("ip"))
                    {
                        procName = "K2 (IP) SharePoint Workflow Integration";
                    }
                    else if (formType.ToLower().Equals("aspx"))
                    {
                        procName = "K2 (ASPX) SharePoint Workflow Integration";
                    }
                }
                else
                {
                    // For any other feature, the feature title in the UI culture is the template
                    // name.
                    procName = spObject.SPSiteFeature.Definition.GetTitle(CultInfo);
                }
                // Names are compared case-sensitively after trimming both sides. With no match,
                // spObject.SPWorkflowTemplate is left as it was.
                foreach (SPWorkflowTemplate item in spObject.SPWeb.WorkflowTemplates)
                {
                    if (item.Name.Trim().Equals(procName.Trim()))
                    {
                        spObject.SPWorkflowTemplate = item;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown with their original stack.
                Shared.WriteError("K2Workflows:GetWorkflowTemplate", ex.Message);
                throw;
            }
        }

    }
}
