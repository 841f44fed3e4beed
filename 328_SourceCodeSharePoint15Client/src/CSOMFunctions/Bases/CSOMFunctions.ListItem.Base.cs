/*
 * Retrieves SharePoint list items through the client object model, driven by a dynamic plan-data
 * object shared on the execution plan context. The name and title lookups write a one-row query on
 * a single field into plan data and hand off to GetListItemByScalarField. LoadListItem queues a
 * load of the item with the requested fields plus FileRef and ID, and runs the query only when the
 * context is terminal. It then formats date values, handles any recurrence ID and stores the item
 * back in plan data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
	public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        #region CSOM Methods
        public ListItem GetListItemByName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // A row limit of 1 means at most one matching item is fetched.
            planData.RowLimit = 1u;
            planData.RecursiveAll = false;
            planData.ScalarFieldName = "LinkFilename";
            planData.ScalarFieldValue = planData.ListItemName;
            planData.ScalarFieldType = "Computed";
            
            return GetListItemByScalarField(clientExecutionPlanContext);
        }

        public ListItem GetListItemByTitle(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.RowLimit = 1u;
            planData.RecursiveAll = false;
            planData.ScalarFieldName = "Title";
            planData.ScalarFieldValue = planData.ListItemTitle;
            planData.ScalarFieldType = "Text";
            
            return GetListItemByScalarField(clientExecutionPlanContext);
        }

        /// <summary>
        ///     The default retrieval method loading the item as well as the item's URI
        /// </summary>
        public ListItem LoadListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            ListItem listItem = planData.ListItem;
            List list = planData.List;

            Expression<Func<ListItem, object>>[] retrievals = planData.ListItemRetrievals;

            var expressionList = retrievals.ToList();

            Expression<Func<ListItem, object>>[] expressions =
            {
                item => item["FileRef"],
                item => item["ID"]
            };

            // FileRef and ID are appended to the caller's retrievals, so they are loaded even when
            // ListItemRetrievals omits them.
            expressionList.AddRange(expressions);

            clientExecutionPlanContext.Context.ClientContext.Load(listItem, expressionList.ToArray());

            // When the context is not terminal, the load stays queued without ExecuteQuery and
            // null is returned, so formatting and the plan-data update are skipped.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            else
            {
                return null;
            }

            listItem = FormatDateTimeFieldValues(listItem);

            if (clientExecutionPlanContext.PropertyExistsInPlanData("RecurrenceId"))
            {
                HandleRecurringCalendarEvents(planData.RecurrenceId, listItem);
            }

            // The loaded and formatted item replaces the one held in plan data.
            planData.ListItem = listItem;

            return listItem;
        }
        #endregion
    }
}
