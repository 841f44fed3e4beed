/*
 * Defines the folder-related SmartObject methods (copy, move, list, create, rename, delete, and
 * folder permission changes and reads) and turns SharePoint results into DataTables. Each Define
 * method builds a Method, sets its type and display name, adds a site URL parameter only when the
 * service configuration is dynamic, and takes the "Folder" and "LinkToItem" properties from the
 * field collection, where First throws if a field is absent. The table builders create columns
 * from the executing method's return properties, add rows through per-item row helpers, and then
 * sort the table by the service package. GetFolderPath turns a folder's server-relative URL into a
 * path relative to its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SharePoint.Common.Extensions.Permissions;
using SP = Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using SourceCode.SharePoint.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint.Data.Content.SmoSPFields;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

using SharePointConstants = SourceCode.SmartObjects.Services.SharePoint.SharePointConstants;
using SourceCode.SmartObjects.AssemblyGeneration;
using System.Globalization;

using SourceCode.SmartObjects.Services.SharePoint15.Common.Enumeration;

using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Context;

using SourceCode.SmartObjects.Services.SharePoint.Operations.Fields.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Data;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Permissions;
using ClientOM = Microsoft.SharePoint.Client;
using SpoCommons = SourceCode.SmartObjects.Services.SharePoint15.Common;
using System.Data.SqlTypes;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Utilities.Permissions;
using SourceCode.SchemaGeneration.Services.Setup;
using SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base
{
	public abstract partial class ListItemExecutableObjectBase
    {
        #region Methods & Functions

        #region method Definition
        /// <summary>
        /// Builds the Execute method CopyFolder. Folder, destination site URL and destination list
        /// title are required. Destination folder, overwrite-or-new-version and ignore-conflicts
        /// are optional. The copied item's LinkToItem is returned.
        /// </summary>
        private Method DefineCopyFolderMethod()
        {
            Method objMethod = new Method("CopyFolder");

            objMethod.Type = MethodType.Execute;
            objMethod.MetaData.DisplayName = Properties.Resources.label_CopyFolder;
            // The site URL parameter is only offered when the service is dynamic; otherwise the
            // configured site is used.
            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            }
            // First throws InvalidOperationException when no field has the exact, case-sensitive
            // internal name "Folder", so method definition fails if the list schema lacks it.
            var folder = SmoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();
            var destinationSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Properties.Resources.DestinationSiteUrl);
            var destinationListTitle = ServiceObjectHelper.DestinationListTitleProp(Properties.Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(Properties.Resources.DestinationFolder);
            var overrideOrVersion = ServiceObjectHelper.OverwriteOrNewVersionProp(Properties.Resources.label_OverwriteOrNewVersion);
            var ignoreConflict = ServiceObjectHelper.IgnoreConflictsProp(Properties.Resources.label_IgnoreConflicts);
            objMethod.InputProperties.Add(folder);
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.InputProperties.Add(destinationSiteUrl);
            objMethod.Validation.RequiredProperties.Add(destinationSiteUrl);
            objMethod.InputProperties.Add(destinationListTitle);
            objMethod.Validation.RequiredProperties.Add(destinationListTitle);
            // Destination folder is added as input but not as required, so callers may leave it
            // empty.
            objMethod.InputProperties.Add(destinationFolder);
            objMethod.InputProperties.Add(overrideOrVersion);
            objMethod.InputProperties.Add(ignoreConflict);
            objMethod.ReturnProperties.Add(SmoSPFields.First(field => field.InternalName.Equals("LinkToItem")).GetProperty());

            return objMethod;
        }
        /// <summary>
        /// Builds MoveFolder with exactly the same inputs, required set and return property as
        /// CopyFolder; only the name and display name differ, so changes to one usually belong in
        /// both.
        /// </summary>
        private Method DefineMoveFolderMethod()
        {
            Method objMethod = new Method("MoveFolder");

            objMethod.Type = MethodType.Execute;
            objMethod.MetaData.DisplayName = Properties.Resources.label_MoveFolder;
            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            }
            var folder = SmoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();
            var destinationSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Properties.Resources.DestinationSiteUrl);
            var destinationListTitle = ServiceObjectHelper.DestinationListTitleProp(Properties.Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(Properties.Resources.DestinationFolder);
            var overrideOrVersion = ServiceObjectHelper.OverwriteOrNewVersionProp(Properties.Resources.label_OverwriteOrNewVersion);
            var ignoreConflict = ServiceObjectHelper.IgnoreConflictsProp(Properties.Resources.label_IgnoreConflicts);
            objMethod.InputProperties.Add(folder);
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.InputProperties.Add(destinationSiteUrl);
            objMethod.Validation.RequiredProperties.Add(destinationSiteUrl);
            objMethod.InputProperties.Add(destinationListTitle);
            objMethod.Validation.RequiredProperties.Add(destinationListTitle);
            objMethod.InputProperties.Add(destinationFolder);
            objMethod.InputProperties.Add(overrideOrVersion);
            objMethod.InputProperties.Add(ignoreConflict);
            objMethod.ReturnProperties.Add(SmoSPFields.First(field => field.InternalName.Equals("LinkToItem")).GetProperty());

            return objMethod;
        }

        /// <summary>
        /// Builds the Read method GetFolders. It takes no input properties and returns each
        /// folder's Folder and LinkToItem values.
        /// </summary>
        private Method DefineGetFoldersMethod()
        {
            Method objMethod = new Method("GetFolders");

            objMethod.Type = MethodType.Read;
            objMethod.MetaData.DisplayName = Properties.Resources.label_GetFolders;
            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            objMethod.ReturnProperties.Add(_smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty());
            objMethod.ReturnProperties.Add(_smoSPFields.First(field => field.InternalName.Equals("LinkToItem")).GetProperty());

            return objMethod;
        }

       
        /// <summary>
        /// Builds the Create method CreateFolder. It requires only the folder value and returns the
        /// new folder's LinkToItem.
        /// </summary>
        private Method DefineCreateFolderMethod()
        {
            Method objMethod = new Method("CreateFolder");

            objMethod.Type = MethodType.Create;
            objMethod.MetaData.DisplayName = Properties.Resources.label_CreateFolder;
            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property folder = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.InputProperties.Add(folder);
            objMethod.ReturnProperties.Add(_smoSPFields.First(field => field.InternalName.Equals("LinkToItem")).GetProperty());

            return objMethod;
        }

        private Method DefineRenameFolderMethod()
        {
            Method objMethod = new Method("RenameFolder");
            // The new-name property is created first because the same instance is added both as
            // input and as required further down.
            var newNameProp = ServiceObjectHelper.NewNameProp(Properties.Resources.label_NewName);
            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            // Inputs are registered as new name first, then folder, which sets their order in the
            // method definition.
            objMethod.Type = MethodType.Update;
            objMethod.MetaData.DisplayName = Properties.Resources.label_RenameFolder;
            objMethod.InputProperties.Add(newNameProp);
            var folder = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.Validation.RequiredProperties.Add(newNameProp);
            objMethod.InputProperties.Add(folder);
            objMethod.ReturnProperties.Add(_smoSPFields.First(field => field.InternalName.Equals("LinkToItem")).GetProperty());

            return objMethod;
        }

        /// <summary>
        /// Builds the Delete method DeleteFolder. It needs only the folder and declares no return
        /// properties.
        /// </summary>
        private Method DefineDeleteFolderMethod()
        {
            Method objMethod = new Method("DeleteFolder");

            objMethod.Type = MethodType.Delete;
            objMethod.MetaData.DisplayName = Properties.Resources.label_DeleteFolder;
            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property folder = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.InputProperties.Add(folder);

            return objMethod;
        }

        /// <summary>
        /// Builds an Update method that grants a user or group a permission level on a folder. All
        /// three inputs are required.
        /// </summary>
        private Method DefineAddGroupOrUserPermissionToFolder()
        {
            Method objMethod = new Method("AddGroupOrUserPermissionToFolder");

            objMethod.Type = MethodType.Update;
            objMethod.MetaData.DisplayName = Properties.Resources.label_AddUserOrGroupPermissionToFolder;

            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            var folder = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            var userOrGroup = ServiceObjectHelper.UserOrGroup(Properties.Resources.label_UserAndOrGroup);
            var permissionLevel = ServiceObjectHelper.PermissionLevel(Properties.Resources.label_PermissionLevel);
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.Validation.RequiredProperties.Add(userOrGroup);
            objMethod.Validation.RequiredProperties.Add(permissionLevel);
            objMethod.InputProperties.Add(folder);
            objMethod.InputProperties.Add(userOrGroup);
            objMethod.InputProperties.Add(permissionLevel);

            return objMethod;
        }

        /// <summary>
        /// Builds the matching removal method. Unlike the add method, it takes no permission level
        /// and requires only folder and user or group.
        /// </summary>
        private Method DefineRemoveGroupOrUserPermissionFromFolder()
        {
            Method objMethod = new Method("RemoveGroupOrUserPermissionFromFolder");

            objMethod.Type = MethodType.Update;
            objMethod.MetaData.DisplayName = Properties.Resources.label_RemoveUserOrGroupPermissionFromFolder;

            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            var folder = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            var userOrGroup = ServiceObjectHelper.UserOrGroup(Properties.Resources.label_UserAndOrGroup);
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.Validation.RequiredProperties.Add(userOrGroup);
            objMethod.InputProperties.Add(folder);
            objMethod.InputProperties.Add(userOrGroup);

            return objMethod;
        }

        /// <summary>
        /// Builds an Update method whose only required input is the folder; it declares no return
        /// properties.
        /// </summary>
        private Method DefineStopInheritingPermissionOnFolder()
        {
            Method objMethod = new Method("StopInheritingPermissionOnFolder");

            objMethod.Type = MethodType.Update;
            objMethod.MetaData.DisplayName = Properties.Resources.label_StopInheritingPermissionOnFolder;

            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            var folder = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.InputProperties.Add(folder);

            return objMethod;
        }

        /// <summary>
        /// Builds a Read method that takes a folder and returns rows pairing a user-or-group
        /// display value with a permission-level display value, taken from two internal fields.
        /// </summary>
        private Method DefineGetPermissionsOnFolder()
        {
            Method objMethod = new Method("GetPermissionsOnFolder");

            objMethod.Type = MethodType.Read;
            objMethod.MetaData.DisplayName = Properties.Resources.label_GetPermissionsOnFolder;
            if (SharePointService.Configuration.Dynamic)
            {
                objMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            var folder = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            objMethod.Validation.RequiredProperties.Add(folder);
            objMethod.InputProperties.Add(folder);
            objMethod.ReturnProperties.Add(_smoSPFields.First(field => field.InternalName.Equals("K2_Int_UserAndOrGroupDisplay")).GetProperty());
            objMethod.ReturnProperties.Add(_smoSPFields.First(field => field.InternalName.Equals("K2_Int_PermissionLevelDisplay")).GetProperty());

            return objMethod;
        }

        #endregion

        /// <summary>
        /// Get the folder relative path of specified folder that extracted from folder full path. 
        /// </summary>
        /// <param name="list"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static  string GetFolderPath(List list, Folder folder)
        {
            // Both ServerRelativeUrl values must already be loaded on the client context before
            // this is called.
            var folderFullPath = folder.ServerRelativeUrl;
            // Replace removes every occurrence of the root URL, not just the prefix. Example: root
            // "/sites/a/Lists/Docs" and folder "/sites/a/Lists/Docs/Sub/Inner" leave "/Sub/Inner".
            var folderUrl = folderFullPath.Replace(list.RootFolder.ServerRelativeUrl, string.Empty);
            // Drops the leading slash, giving "Sub/Inner" in the example. The folder must lie
            // below the root: for the root folder itself the remainder is empty, and Substring(1,
            // -1) throws ArgumentOutOfRangeException.
            folderUrl = folderUrl.Substring(1, folderUrl.Length - 1);
            return folderUrl;
        }

        /// <summary>
        /// Create the result table for REST based requests to SharePoint.
        /// </summary>
        /// <param name="restItems"></param>
        /// <param name="operationContext"></param>
        /// <returns></returns>
        internal DataTable BuildRESTResultTable(List<List<RuntimeField>> restItems, IOperationContext operationContext)
        {
            // Plan data is read dynamically, so member access is resolved at run time.
            dynamic objPlanData = operationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // Defaults to false when the execution plan carries no threshold flag.
            bool isLookupThresholdSafe = false;

            // Checks that the member exists before reading it, so plans without the flag never
            // touch a missing member.
            if (operationContext.ExecutionPlan.ClientExecutionPlanContext.PropertyExistsInPlanData("IsLookupThresholdSafe"))
                isLookupThresholdSafe = objPlanData.IsLookupThresholdSafe;

            // Columns come from the executing method's return properties, so the table shape
            // matches the SmartObject method, not the REST payload.
            DataTable dataTable = RuntimeHelper.InstantiateResultTable(operationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            // Each inner list holds the runtime fields of one item; an empty outer list yields a
            // table with columns and no rows.
            foreach (var restItem in restItems)
            {
                // The threshold flag is passed through so each row is built with the same lookup
                // handling.
                CreateTableRowForRESTFields(dataTable, operationContext, restItem, isLookupThresholdSafe);
            }

            // SortDataTable returns a table, so the result is reassigned. Sorting depends on the
            // service package settings.
            dataTable = dataTable.SortDataTable(operationContext.ServiceAssemblyBase.ServicePackage);

            return dataTable;
        }

        /// <summary>
        /// Create the result table that match the smartobject method properties. 
        /// </summary>
        /// <param name="listItemColl"></param>
        /// <param name="executionContextInfo"></param>
        /// <returns></returns>
        internal DataTable BuildReturnResultTable(IList<Microsoft.SharePoint.Client.ListItem> listItemColl, IOperationContext executionContextInfo)
        {            
            // The table is created before the empty check, so null or empty input still returns
            // the expected columns with no rows.
            DataTable dtblResult = RuntimeHelper.InstantiateResultTable(executionContextInfo.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            if (listItemColl == null || !listItemColl.Any()) return dtblResult;

            foreach (ListItem objListItem in listItemColl)
            {
                // Each ListItem is mapped onto the return-property columns; its requested fields
                // must have been loaded for the row helper to read them.
                CreateTableRowForFields(dtblResult, objListItem, executionContextInfo.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            // Sorted the same way as the REST path, so both result builders order rows
            // consistently.
            dtblResult = dtblResult.SortDataTable(executionContextInfo.ServiceAssemblyBase.ServicePackage);

            return dtblResult;
        }

        /// <summary>
        /// Create the result table that holds the recycle bin item id. 
        /// </summary>
        /// <param name="recycleBinItemGuid"></param>
        /// <returns></returns>
        internal DataTable BuildReturnRecycleReturnTable(Guid recycleBinItemGuid)
        {
            // Invariant culture keeps value formatting independent of the server's locale.
            var dtblResult = new DataTable { Locale = CultureInfo.InvariantCulture };

            // A default (all-zero) Guid means no recycle bin item, and the caller gets a table
            // with neither columns nor rows.
            if (recycleBinItemGuid.Equals(default(Guid)))
                return dtblResult;

            // The column is added without a data type, so DataTable gives it the string type.
            dtblResult.Columns.Add(PropertyDefinitions.RecycleBinItemId.Name);
            DataRow dataRow = dtblResult.NewRow();
            // One row holding the recycle bin item id is the only content of the returned table.
            dataRow[PropertyDefinitions.RecycleBinItemId.Name] = recycleBinItemGuid;
            dtblResult.Rows.Add(dataRow);

            return dtblResult;
        }
        #endregion
    }
}
