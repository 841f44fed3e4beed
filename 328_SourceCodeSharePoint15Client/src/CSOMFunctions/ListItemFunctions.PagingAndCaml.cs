/*
 * Fetches SharePoint list items over CSOM for an execution plan, reading every input from the
 * plan's dynamic PlanData and writing TotalRecordCount back into it. One method builds a paging
 * and sorting CAML query from a precomputed PagingIndex, and the other runs a CAML query already
 * held in the plan data. Both send the query to the server only when the context is terminal;
 * otherwise they return an empty list. Loaded items have their date-time values formatted before
 * they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.Paging;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : ListItemBaseFunctions
    {
        public IList<ListItem> GetPagedAndSortedListItems(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic dpd = clientExecutionPlanContext.PlanData;

            PagingIndex pagingIndex = dpd.PagingIndex;
            uint positionIndex = (uint)pagingIndex.PagingStartingVector.PagingIndexStartingPosition;
            IDictionary<uint, uint> pageIndex = pagingIndex.ItemPositionIndex;

            List list = dpd.List;

            string listItemFolder = dpd.FolderServerRelativeUrl;
            uint pageNumber = (uint)dpd.PageNumber;
            uint pageSize = (uint)dpd.PageSize;
            Expression<Func<ListItem, object>>[] listItemRetrievals = dpd.ListItemRetrievals;
            // Set before the range check, so the total is in the plan data even when the page is
            // rejected.
            dpd.TotalRecordCount = pageIndex.Count;

            // A page that starts past the indexed items yields null. Example with pageSize 10 and
            // 25 items: page 3 gives 30 - 25 = 5, which is not above 10, so it proceeds; page 4
            // gives 15, so it returns null.
            if (((long)(pageNumber * pageSize) - pageIndex.Count) > pageSize)
            {
                return null;
            }

            // The internal name of every list field goes to the query builder, together with the
            // starting position and the position index.
            var listItemRetrievalFieldNames = list.Fields.Select((field => field.InternalName)).ToList();

            CamlQuery camlQuery = CamlQueryFunctions.CreatePagingAndSortingCamlQuery(null, pageSize, list, listItemFolder,
                true, positionIndex, listItemRetrievalFieldNames, pageIndex);

            IQueryable<ListItem> listItemsQueryable = list.GetItems(camlQuery).IncludeWithDefaultProperties(
                listItemRetrievals);

            IList<ListItem> listItems = new List<ListItem>();

            // When the context is not terminal, the queryable is built but never loaded, and the
            // list stays empty.
            if (clientExecutionPlanContext.IsTerminal)
            {
                IEnumerable<ListItem> results = clientExecutionPlanContext.Context.ClientContext.LoadQuery(
                   listItemsQueryable);
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                dpd.TotalRecordCount = (int)pagingIndex.ItemPositionIndex.Count;

                foreach (var item in results)
                {
                    // Date-time values are formatted in place on each item before it is collected.
                    FormatDateTimeFieldValues(item);
                    listItems.Add(item);
                }
            }

            return listItems;
        }

        public IList<ListItem> GetListItemsWithCustomCamlQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic dpd = clientExecutionPlanContext.PlanData;

            CamlQuery camlQuery = dpd.CamlQuery;
            List list = dpd.List;
            Expression<Func<ListItem, object>>[] listItemRetrievals = dpd.ListItemRetrievals;

            var queryable = list.GetItems(camlQuery).IncludeWithDefaultProperties(listItemRetrievals);

            IList<ListItem> listItems = new List<ListItem>();

            if (clientExecutionPlanContext.IsTerminal)
            {
                var results = clientExecutionPlanContext.Context.ClientContext.LoadQuery(queryable);
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                foreach (var item in results)
                {
                    FormatDateTimeFieldValues(item);
                    listItems.Add(item);
                }
            }

            // The total is the size of the paging index, not the number of items returned, and it
            // is set only when the plan data holds a PagingIndex.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("PagingIndex"))
            {
                PagingIndex pagingIndex = dpd.PagingIndex;
                dpd.TotalRecordCount = (int)pagingIndex.ItemPositionIndex.Count;
            }

            return listItems;

        }
    }
}
