/*
 * Loads a list item through the client context, adding FileRef and ID to the caller's requested
 * retrievals. The query runs only when the plan context is terminal. Afterwards date-time values
 * are formatted, recurring events are handled when a RecurrenceId is present, and the result is
 * written back to PlanData.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.BaseFunctions;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        public ListItem LoadListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;

            ListItem listItem = planData.ListItem;
            List list = planData.List;

            Expression<Func<ListItem, object>>[] retrievals = planData.ListItemRetrievals;
            // ToList copies the array, so appending the extra fields leaves
            // PlanData.ListItemRetrievals unchanged.
            var listItemRetrievals = retrievals.ToList();

            listItemRetrievals.AddRange(new Expression<Func<ListItem, object>>[]
                                        {
                                            item => item["FileRef"],
                                            item => item["ID"]
                                        });

            clientExecutionPlanContext.Context.ClientContext.Load(listItem, listItemRetrievals.ToArray());

            // A non-terminal plan leaves the load queued, returns null and does not update
            // PlanData.
            if (clientExecutionPlanContext.IsTerminal)
                ((ClientRuntimeContext)clientExecutionPlanContext.Context.ClientContext).ExecuteQuery();
            else
                return null;

            listItem = FormatDateTimeFieldValues(listItem);

            if (clientExecutionPlanContext.PropertyExistsInPlanData("RecurrenceId"))
                HandleRecurringCalendarEvents(planData.RecurrenceId, listItem);

            planData.ListItem = listItem;

            return listItem;
        }
    }
}
