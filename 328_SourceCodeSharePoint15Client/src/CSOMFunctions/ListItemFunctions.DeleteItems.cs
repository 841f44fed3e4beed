/*
 * Deletes SharePoint list items through the client object model, either as execution-plan steps or
 * directly by id, and fetches items from the current list. The plan-driven methods read their
 * inputs from the dynamic PlanData of an IClientExecutionPlanContext. They call ExecuteQuery only
 * when the context is terminal; otherwise the delete is left queued on the shared ClientContext
 * without being sent. Terminal single-item deletes run inside an ExceptionHandlingScope, so a
 * server-side failure is reported through HasException instead of failing the query, and
 * IgnoreMissingItem then decides between logging and throwing.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : ListItemBaseFunctions
    {
        /// <summary>
        /// When null, GetListItems passes FileSystemObjectType.File to the base query; when set, it
        /// calls the base overload that takes no FileSystemObjectType argument.
        /// </summary>
        internal ContentType ContentType;

        public void DeleteListItemById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic deletePlanItemData = clientExecutionPlanContext.PlanData;
            int listItemId = deletePlanItemData.ListItemId;
            bool ignoreMissingItem = deletePlanItemData.IgnoreMissingItem;

            List deleteItemList = deletePlanItemData.List;

            if (clientExecutionPlanContext.IsTerminal)
            {
                // Catch and finally are empty, so any server error inside the try is absorbed on
                // the server and only shows up afterwards as HasException, not as an exception
                // from ExecuteQuery.
                var exceptionHandlingScope = new ExceptionHandlingScope(clientExecutionPlanContext.Context.ClientContext);
                using (exceptionHandlingScope.StartScope())
                {
                    using (exceptionHandlingScope.StartTry())
                    {
                        deleteItemList.GetItemById(listItemId).DeleteObject();
                    }
                    using (exceptionHandlingScope.StartCatch())
                    {
                    }
                    using (exceptionHandlingScope.StartFinally())
                    {
                    }
                }
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                // HasException is only meaningful after ExecuteQuery has run. Any failure of the
                // delete lands here, not just a missing id, but all of them are reported with the
                // not-found message.
                if (exceptionHandlingScope.HasException)
                {
                    if (ignoreMissingItem)
                    {
                        clientExecutionPlanContext.Logger.LogErrorMessage("Delete List Item by Id", string.Format(Resources.log_ItemToDeleteNotFound, "Item Id " + listItemId));
                        return;
                    }
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ItemWithIdNotFound, listItemId));
                }
            }
            else
            {
                // Non-terminal steps only queue the delete with no scope. An error surfaces when
                // the batch is eventually executed.
                deleteItemList.GetItemById(listItemId).DeleteObject();
            }
        }

        public void DeleteListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic deletePlanItemData = clientExecutionPlanContext.PlanData;
            ListItem deleteItem = deletePlanItemData.ListItem;
            bool ignoreMissingItem = deletePlanItemData.IgnoreMissingItem;

            // A null ListItem in the plan data is treated as a missing item. This check happens
            // before any request is queued.
            if (deleteItem == null)
            {
                if (ignoreMissingItem)
                    {
                        clientExecutionPlanContext.Logger.LogErrorMessage("Delete List Item", string.Format(Resources.log_ItemToDeleteNotFound, "Item Id Unknown"));
                        return;
                    }
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ItemWithIdNotFound, "Unknown"));
            }

            if (clientExecutionPlanContext.IsTerminal)
            {
                var exceptionHandlingScope = new ExceptionHandlingScope(clientExecutionPlanContext.Context.ClientContext);
                using (exceptionHandlingScope.StartScope())
                {
                    using (exceptionHandlingScope.StartTry())
                    {
                        deleteItem.DeleteObject();
                    }
                    using (exceptionHandlingScope.StartCatch())
                    {
                    }
                    using (exceptionHandlingScope.StartFinally())
                    {
                    }
                }
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                if (exceptionHandlingScope.HasException)
                {
                    if (ignoreMissingItem)
                    {
                        clientExecutionPlanContext.Logger.LogErrorMessage("Delete List Item", string.Format(Resources.log_ItemToDeleteNotFound, "Item Id " + deleteItem.Id));
                        return;
                    }
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ItemWithIdNotFound, deleteItem.Id));
                }
            }
            else
            {
                // The delete is only queued here, as in the by-id variant.
                deleteItem.DeleteObject();
            }
        }
        
        public void DeleteListItem(int listItemId)
        {
            // Missing items are not ignored by default, so an absent id throws.
            DeleteListItem(listItemId, false);
        }

        public void DeleteListItem(int listItemId, bool ignoreMissingItem)
        {
            // A null result means the item was not found. It is handled the same way as the
            // plan-based deletes, but without logging.
            var deleteItem = GetListItem(listItemId, true);
            if (deleteItem == null)
            {
                if (ignoreMissingItem)
                {
                    return;
                }
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ItemWithIdNotFound, listItemId));
            }
            deleteItem.DeleteObject();
            // Unlike the plan methods, this overload always sends the request immediately.
            Context.ClientContext.ExecuteQuery();
        }

        public void DeleteListItems(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic deletePlanItemsData = clientExecutionPlanContext.PlanData;
            List<ListItem> deleteItems = deletePlanItemsData.ListItems;

            // A null list is logged and nothing is sent. An empty list still reaches ExecuteQuery
            // with no deletes of its own queued.
            if (deleteItems == null)
            {
                clientExecutionPlanContext.Logger.LogErrorMessage("Delete List Items", string.Format("ListItems is null"));
                return;
            }

            foreach (var item in deleteItems)
            {
                item.DeleteObject();
            }

            // All queued deletes go to the server in one round trip with no exception scope, so a
            // failing item makes ExecuteQuery throw.
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        public IList<ListItem> GetListItems()
        {
            // Uses an empty folder, a rowLimit of 0 and a non-recursive query, with no paging
            // start.
            return GetListItems(string.Empty, 0, false);
        }

        public IList<ListItem> GetListItems(string folder, uint rowLimit, bool recursiveAll, uint? pagingIdStartingPosition = null)
        {
            if (ContentType == null)
            {
                // The two base calls differ only in the FileSystemObjectType argument. Both pass
                // null for the first and last parameters and false for the third.
                return base.GetListItems(null, folder, false, rowLimit, FileSystemObjectType.File, recursiveAll, pagingIdStartingPosition, null);
            }
            else
            {
                return base.GetListItems(null, folder, false, rowLimit, recursiveAll, pagingIdStartingPosition, null);
            }
        }
    }
}
