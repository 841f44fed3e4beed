/*
 * Turns a SmartObject method name into an execution plan. Create switches on the name and, for
 * each known list-item or folder method, builds a read, create, update or delete plan index from
 * the context, service properties, input properties and parameters held by the base class, then
 * calls the one factory method on that index that matches the name. Folder methods use the
 * plan-index classes from the SPFolder namespace, and the other cases use the list-item classes
 * imported here. A fixed group of methods yields null. Any other name is searched for a create or
 * update token: what is left of the name becomes the target list, and a name with no token raises
 * an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SharePoint15.Client.Npx;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.Npx;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using Methods = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ListItemMethod;
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders
{
    /// <summary>
    /// Declares no fields of its own, so everything Create reads comes through the members
    /// MethodName, ClientExecutionPlanContext, ServiceProperties, InputProperties and Parameters,
    /// which it accesses but does not declare.
    /// </summary>
    class ListItemExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        #region Constructor

        /// <summary>
        /// Passes all five arguments to the base constructor unchanged and validates none of them.
        /// A null method name therefore goes unnoticed here and only fails later, when Create
        /// reaches the default branch and calls ToLowerInvariant on it.
        /// </summary>
        internal ListItemExecutionPlanBuilder(
            IClientExecutionPlanContext clientExecutionPlanContext,
            string methodName,
            IList<Property> inputProperties,
            IList<MethodParameter> parameters,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(
                clientExecutionPlanContext,
                methodName,
                inputProperties,
                parameters,
                serviceAssemblyBase)
        {
        }
        #endregion

        #region IExecutionPlanBuilder Members

 
        /// <summary>
        /// Builds a new plan index object on every call and returns whatever plan that index
        /// produces. It returns null for the unsupported group near the end and throws for names it
        /// cannot match at all.
        /// </summary>
        public IExecutionPlan Create()
        {
            // Case labels match the ListItemMethod constants exactly, including case. Only the
            // default branch below compares names without regard to case. A null name matches no
            // label and goes to default.
            switch (MethodName)
            {
                // All list-item read methods construct the same ReadPlanIndex from the same four
                // arguments and differ only in which factory method they call. Adding a read
                // method means adding a case here and a matching method on ReadPlanIndex.
                case Methods.GetListItem:
                    var getListItemByIdPlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemByIdPlan.GetListItemByIdPlan();

                case Methods.GetListItems:
                    var getListItemsPlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemsPlan.GetListItemsPlan();

                case Methods.GetListItemsByView:
                    var getListItemsWithViewPlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemsWithViewPlan.GetListItemsByViewExecutionPlan();

                case Methods.GetListItemsWithMethodOptions:
                    var getListItemsWithMethodOptionsPlan = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemsWithMethodOptionsPlan.GetListItemsWithMethodOptionsExecutionPlan();

                case Methods.GetListItemsForLookup:
                    var getListItemsForLookupsPlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemsForLookupsPlan.GetListItemsForLookupPlan();

                case Methods.GetListItemByName:
                    var getListItemByNamePlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemByNamePlan.GetListItemByNamePlan();

                // Both labels fall through to one plan, so the two method names give identical
                // title-lookup behaviour.
                case Methods.GetListItemmByTitle: 
                case Methods.GetListItemByTitle:
                    var getListItemByTitlePlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemByTitlePlan.GetListItemByTitlePlan();

                // Calls the parameterless CreateListItemPlan. The pattern branches in default call
                // the overload that takes a list name taken from the method name.
                case Methods.CreateListItem:
                    var createListItemPlanIndex = new CreatePlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return createListItemPlanIndex.CreateListItemPlan();

                // Calls the parameterless UpdateListItemByIdPlan. The update pattern branches in
                // default use the overload that takes a list name.
                case Methods.UpdateListItem:
                    var updateListItemByIdPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return updateListItemByIdPlanIndex.UpdateListItemByIdPlan();

                case Methods.GetListItemByTitleWithoutLookupValues:
                    var getListItemTitleWithoutLookupValues = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemTitleWithoutLookupValues.GetListItemByTitleWithoutLookupValuesPlan();

                case Methods.RenderListFormDataForLookups:
                    var getRenderedListForLookupsPlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getRenderedListForLookupsPlan.GetRenderListFormDataFormLookupsExecutionPlan();

                case Methods.GetListItemByIdWithoutLookupValues:
                    var getListItemByIdWithoutLookupValuesPlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemByIdWithoutLookupValuesPlan.GetListItemByIdWithoutLookupValuesPlan();

                case Methods.GetListItemByNameWithoutLookupValues:
                    var getListItemByNameWithoutLookupValues = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemByNameWithoutLookupValues.GetListItemByNameWithoutLookupValuesPlan();

                case Methods.GetListItemsWithoutLookupValues:
                    var getListItemsWithoutLookupValues = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, this.InputProperties, this.Parameters);
                    return getListItemsWithoutLookupValues.GetListItemsWithoutLookupValuesPlan();

                // The time-zone lookup is not about any one item, but it still goes through the
                // list-item ReadPlanIndex with the same inputs.
                case Methods.GetSharePointTimeZone:
                    var getSharePointTimeZone = new ReadPlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return getSharePointTimeZone.GetSharePointTimeZonePlan();

                // Deletion uses the list-item DeletePlanIndex. The DeleteFolder case further down
                // uses the folder namespace's DeletePlanIndex instead.
                case Methods.DeleteListItem:
                    var deleteListItemByIdPlanIndex = new DeletePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return deleteListItemByIdPlanIndex.DeleteListItemPlan();

                // Permission changes on list items are built by the list-item UpdatePlanIndex
                // rather than by a separate permissions index.
                case Methods.AddGroupOrUserPermissionToListItemById:
                    var addUserAndGroupPermissionToListItemPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return addUserAndGroupPermissionToListItemPlanIndex.AddGroupOrUserPermissionToListItemById();


                // The fully qualified name selects the SPFolder UpdatePlanIndex. Written without
                // its namespace, UpdatePlanIndex resolves to the imported SPListItem.Plans class,
                // which would bind the folder method to the list-item index.
                case Methods.AddGroupOrUserPermissionToFolder:
                    var addUserAndGroupPermissionToFolderPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return addUserAndGroupPermissionToFolderPlanIndex.AddGroupOrUserPermissionToFolder();

                // Removing a permission from an item goes back to the list-item UpdatePlanIndex;
                // the folder variant follows in the next case.
                case Methods.RemoveGroupOrUserPermissionFromListItemById:
                    var removeUserOrGroupPermissionToListItemPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return removeUserOrGroupPermissionToListItemPlanIndex.RemoveUserOrGroupPermissionFromListItemByIdExecutionPlan();

                case Methods.RemoveGroupOrUserPermissionFromFolder:
                    var removeUserOrGroupPermissionToFolderPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return removeUserOrGroupPermissionToFolderPlanIndex.RemoveGroupOrUserPermissionFromFolder();

                case Methods.StopInheritingPermissionOnListItemById:
                    var stopInheritingPermissionOnListItemPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return stopInheritingPermissionOnListItemPlanIndex.StopInheritingPermissionOnListItemByIdExecutionPlan();

                case Methods.StopInheritingPermissionOnFolder:
                    var stopInheritingPermissionOnFolderPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return stopInheritingPermissionOnFolderPlanIndex.StopInheritingPermissionOnFolder();

                case Methods.DeleteUniquePermissionFromFolder:
                    var deleteFolderUniquePermissionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return deleteFolderUniquePermissionPlanIndex.DeleteUniquePermissionsFromFolder();

                // Recycle and restore are treated as updates and built by the list-item
                // UpdatePlanIndex, not by DeletePlanIndex.
                case Methods.RecycleListItem:
                    var recycleListItemExecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return recycleListItemExecutionPlanIndex.RecycleListItemExcecutionPlan();

                case Methods.RestoreListItem:
                    var restoreListItemExecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return restoreListItemExecutionPlanIndex.RestoreListItemExcecutionPlan();

                case Methods.DeleteUniquePermissionFromListItemById:
                    var deleteListItemUniquePermissionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return deleteListItemUniquePermissionPlanIndex.DeleteUniquePermissionsOnListItemByIdExecutionPlan();

                // Copy and move, in both their plain and From forms, are all built by the
                // list-item UpdatePlanIndex.
                case Methods.CopyListItem:
                    var copyListItemExecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return copyListItemExecutionPlanIndex.CopyListItemExecutionPlan();

                case Methods.CopyListItemFrom:
                    var copyListItemFromExecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return copyListItemFromExecutionPlanIndex.CopyListItemFromExecutionPlan();

                case Methods.MoveListItem:
                    var moveListItemExecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return moveListItemExecutionPlanIndex.MoveListItemExecutionPlan();

                case Methods.MoveListItemFrom:
                    var moveListItemFromExecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return moveListItemFromExecutionPlanIndex.MoveListItemFromExecutionPlan();

                // Folder recycle, restore, create, rename and delete each use the folder-namespace
                // index of the matching kind.
                case Methods.RecycleFolder:
                    var recycleFolderExcecutionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return recycleFolderExcecutionPlanIndex.RecycleFolderExecutionPlan();

                // Despite the method name GetFolders, the plan requested is the one for folders at
                // all levels deep, built by the folder ReadPlanIndex.
                case Methods.GetFolders:
                    var getAllFoldersAllLevelsDeepExecutionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.ReadPlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return getAllFoldersAllLevelsDeepExecutionPlanIndex.GetAllFoldersAllLevelsDeepExecutionPlan();

                case Methods.RestoreFolder:
                    var restoreFolderExecutionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return restoreFolderExecutionPlanIndex.RestoreFolderExecutionPlan();

                case Methods.CreateFolder:
                    var createFolderExecutionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.CreatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return createFolderExecutionPlanIndex.CreateFolderExecutionPlan();

                case Methods.RenameFolder:
                    var renameFolderExecutionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return renameFolderExecutionPlanIndex.RenameFolderExecutionPlan();

                case Methods.DeleteFolder:
                    var deleteFolderExcecutionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.DeletePlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return deleteFolderExcecutionPlanIndex.DeleteFolderExecutionPlan();

                // The full namespace here names the same list-item ReadPlanIndex that the
                // unqualified read cases above use.
                case Methods.GetVersions:
                    var getVersionsExecutionPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadPlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return getVersionsExecutionPlanIndex.GetVersionsExecutionPlan();

                // Permission reads split the same way as permission writes: folder reads use the
                // folder ReadPlanIndex and item reads use the list-item ReadPlanIndex.
                case Methods.GetPermissionsOnFolder:
                    var readPermissionOnFolderPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans.ReadPlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return readPermissionOnFolderPlanIndex.GetPermissionsOnFolder();
                case Methods.GetPermissionsOnListItemById:
                    var readpermissionOnItemPlanIndex = new SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadPlanIndex(ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, this.Parameters);
                    return readpermissionOnItemPlanIndex.GetPermissionsOnListItemByIdExecutionPlan();

                //There is currently no support for the methods below
                case Methods.GetAttachment:
                case Methods.AddAttachment:
                case Methods.RemoveAttachment:
                case Methods.RemoveAllAttachments:
                case Methods.GetAttachmentList:
                case Methods.GetAttachments:
                case Methods.CopyFolder:
                case Methods.MoveFolder:
                case Methods.ApproveContent:
                    // Every label in this group shares this return, so callers receive null rather
                    // than an exception and must check for it before using the plan.
                    return null;

                // Reached by any name not listed above, including a null name. The checks run in a
                // fixed order: create list item, create calendar event, update list item, update
                // calendar event. A name that contains more than one token takes the first branch
                // that matches.
                default:

                    // Detection lowers the name before searching, so the token is found in any
                    // casing. The length test runs Replace on the original, unlowered name. For
                    // example, AnnouncementsCreateListItem contains no all-lowercase token, so the
                    // length stays at 27, the test passes and the branch is taken.
                    if (MethodName.ToLowerInvariant().Contains("createlistitem") && MethodName.Replace("createlistitem", string.Empty).Length > 0)
                    {
                        // Removes every occurrence of the exact casing CreateListItem. For
                        // AnnouncementsCreateListItem this leaves Announcements, which is passed
                        // to CreateListItemPlan as the target list.
                        string listName = this.MethodName.Replace("CreateListItem", string.Empty);
                        var createListItemByListNamePlanIndex = new CreatePlanIndex(this.ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, Parameters);
                        return createListItemByListNamePlanIndex.CreateListItemPlan(listName);
                    }
                    // Calendar events are created through the same CreateListItemPlan overload as
                    // list items, with the calendar name taken from the method name.
                    if (MethodName.ToLowerInvariant().Contains("createcalendarevent") && MethodName.Replace("createcalendarevent", string.Empty).Length > 0)
                    {
                        // For MeetingsCreateCalendarEvent, removing CreateCalendarEvent leaves
                        // Meetings, which becomes the list the item is created in.
                        string calendarName = this.MethodName.Replace("CreateCalendarEvent", string.Empty);
                        var createListItemByListNamePlanIndex = new CreatePlanIndex(this.ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, Parameters);
                        return createListItemByListNamePlanIndex.CreateListItemPlan(calendarName);
                    }
                    // Tested only after both create tokens have failed to match, and detected
                    // case-insensitively in the same way as the create branches.
                    if (MethodName.ToLowerInvariant().Contains("updatelistitem") && MethodName.Replace("updatelistitem", string.Empty).Length > 0)
                    {
                        // For TasksUpdateListItem, removing UpdateListItem leaves Tasks, which is
                        // passed to the UpdateListItemByIdPlan overload that takes a list name.
                        string listName = this.MethodName.Replace("UpdateListItem", string.Empty);
                        var updateListItemPlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, Parameters);
                        return updateListItemPlanIndex.UpdateListItemByIdPlan(listName);
                    }
                    // Calendar updates reuse the list-item update plan, just as calendar creation
                    // reuses the create plan.
                    if (MethodName.ToLowerInvariant().Contains("updatecalendarevent") && MethodName.Replace("updatecalendarevent", string.Empty).Length > 0)
                    {
                        // For MeetingsUpdateCalendarEvent this yields Meetings as the list whose
                        // item is updated.
                        string calendarName = this.MethodName.Replace("UpdateCalendarEvent", string.Empty);
                        var updateListItemPlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.ServiceProperties, this.InputProperties, Parameters);
                        return updateListItemPlanIndex.UpdateListItemByIdPlan(calendarName);
                    }

                    // Any name that matched no case and no token ends here. The resource format
                    // string receives the method name, so the error identifies which name failed
                    // to resolve.
                    throw new System.ArgumentException(String.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }

        #endregion
    }
}
