/*
 * Works out where a requested page starts in a SharePoint list, either from a position index built
 * through OData REST queries or from items already loaded through CSOM into an execution plan.
 * Both paths produce a map from 1-based position to item Id. When that map is empty they return
 * zeroed start positions; otherwise PagingStartingVector fills in the start Id and start index
 * from the page number and size, updating the index by ref. A third method stores a list item as
 * the plan's securable object and then hands off to the shared role-assignment update.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Shared.Paging;
using SourceCode.SharePoint15.Client.Shared.REST;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions: ListItemBaseFunctions
    {
        public PagingIndex CalculatePagingStartPositionREST(Guid listId, UInt32 pageNumber, UInt32 pageSize, Dictionary<string, string> orderByFields, IList<RuntimeField> inputPropertyFilterFields, IList<RuntimeField> methodFilterFields, string methodFilter, string listServerRelativeUrl, string folder, bool isLibrary, int serviceTimeout = 0, string siteUrl = null, string oAuthToken = null, List list = null, bool recursiveAll = false, bool isDocSetQuery = false)

        {
            var oDataOperations = new ODataOperations(serviceTimeout, siteUrl);
            var pagingIndex = new PagingIndex { ItemPositionIndex = oDataOperations.CreatePagingIndexDictionary(listId, oAuthToken, orderByFields, inputPropertyFilterFields, methodFilterFields, methodFilter, listServerRelativeUrl, folder, isLibrary, list, recursiveAll, isDocSetQuery) };

            // An empty index means nothing matched the filters, so both start positions are zero
            // and the paging calculations are skipped.
            if (pagingIndex.ItemPositionIndex.Count <= 0)
            {
                pagingIndex.PagingStartingVector.PagingIdStartingPosition = 0;
                pagingIndex.PagingStartingVector.PagingIndexStartingPosition = 0;
                return pagingIndex;
            }

            PagingStartingVector.CalculatePagingStartIdPosition(pageNumber, pageSize, ref pagingIndex);
            PagingStartingVector.CalculatePagingIndexStartingPosition(pageNumber, pageSize, ref pagingIndex);

            return pagingIndex;
        }

        public PagingIndex CalculatePagingStartPositionCSOM(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Plan data is dynamic, so PageNumber, PageSize and ListItems must be present on it,
            // or access fails at runtime.
            dynamic planData = clientExecutionPlanContext.PlanData;

            var pageNumber = (uint)planData.PageNumber;
            var pageSize = (uint)planData.PageSize;

            var pagingIndex = new PagingIndex();

            ListItemCollection siteListItems = planData.ListItems;

            if (siteListItems.Count <= 0)
            {
                pagingIndex.PagingStartingVector.PagingIdStartingPosition = 0;
                pagingIndex.PagingStartingVector.PagingIndexStartingPosition = 0;
                // In this empty case the zeroed index is also stored back on the plan data.
                planData.PagingIndex = pagingIndex;
                return pagingIndex;
            }

            Dictionary<uint, uint> itemPositionIndex = new Dictionary<uint, uint>();
            var contextCs = (ClientExecutionPlanContext)clientExecutionPlanContext;

            var inputOrderByPre = false;
            // The existence check runs first so that reading the optional PreOrderd member cannot
            // fail; when the flag is true, the DESC reversal below is skipped.
            if (contextCs.PropertyExistsInPlanData("PreOrderd") && planData.PreOrderd == true)
            {
                inputOrderByPre = true;
            }

            // Positions start at 1. For example, items with Ids 7, 3 and 9 give {1:7, 2:3, 3:9}.
            for (uint indexCount = 0; indexCount < siteListItems.Count; indexCount++)
            {
                itemPositionIndex.Add(indexCount + 1, (uint)siteListItems[(int)indexCount].Id);
            }

            if (contextCs.PropertyExistsInPlanData("OrderBy") && (planData.OrderBy != null)
                                                               && (!inputOrderByPre))
            {
                Dictionary<string, string> orderByFieldIndex = planData.OrderBy;
                var orderByKeyValuePair = new KeyValuePair<string, string>();
                // Only the last pair survives this loop, so only the last order-by field's
                // direction is checked.
                foreach (var pair in orderByFieldIndex)
                {
                    orderByKeyValuePair = pair;
                }

                if (string.Equals(orderByKeyValuePair.Value, "DESC", StringComparison.OrdinalIgnoreCase))
                {
                    // Each position keeps its Id and only the enumeration order is reversed, e.g.
                    // {3:9, 2:3, 1:7}.
                    itemPositionIndex = itemPositionIndex.Reverse().ToDictionary(x => x.Key, x => x.Value);
                }
            }

            pagingIndex.ItemPositionIndex = itemPositionIndex;

            PagingStartingVector.CalculatePagingStartIdPosition(pageNumber, pageSize, ref pagingIndex);
            PagingStartingVector.CalculatePagingIndexStartingPosition(pageNumber, pageSize, ref pagingIndex);

            return pagingIndex;
        }

        public void AddGroupOrUserPermissionForListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            ListItem listItem = planData.ListItem;
            // The item is placed on plan data as SecurableObject before the shared update runs
            // with the same context.
            planData.SecurableObject = listItem;

            SecurableObjectFunctions.UpdateSecurableObjectRoleAssignments(clientExecutionPlanContext, false);
        }
    }
}
