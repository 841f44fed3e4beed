/*
 * Builds read commands for recycle bin items, one for a single item by id and one for a list. Each
 * wraps a RecycleBinFunctions method as a result query over the shared plan context. Before making
 * the command, each method writes its inputs into the context's PlanData. It adds the default
 * field retrievals only when no RecycleBinItemRetrievals entry exists yet, so a value set earlier
 * by the caller is kept.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans
{
    using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
    public static class ReadCommands
    {
        public static SPClientCommand GetRecycleBinItemByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, Guid recycleBinItemId, bool isTerminal = true)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // The id is passed on through PlanData, not through the delegate. The delete and
            // restore commands built after this one in the same plan take no id of their own.
            planData.RecycleBinItemId = recycleBinItemId;

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("RecycleBinItemRetrievals"))
            {
                Expression<Func<RecycleBinItem, object>>[] recycleBinItemRetrievals = PropertyRetrievals.GetDefaultRecycleBinRetrievals();
                planData.RecycleBinItemRetrievals = recycleBinItemRetrievals;
            }

            var runQueryDelegate = new CSOMFunctions.RunResultQuery<RecycleBinItem>(new CSOMFunctions.RecycleBinFunctions().GetRecycleBinItemById);
            return new SPClientCommand(isTerminal, runQueryDelegate, clientExecutionPlanContext);
        }

        public static SPClientCommand GetRecycleBinItemsCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<QueryField> queryFields, bool isTerminal)
        {

            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.QueryFields = queryFields;

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("RecycleBinItemRetrievals"))
            {
                Expression<Func<RecycleBinItem, object>>[] recycleBinItemRetrievals = PropertyRetrievals.GetDefaultRecycleBinRetrievals();
                planData.RecycleBinItemRetrievals = recycleBinItemRetrievals;
            }

            // One RecycleBinFunctions instance both builds the query and supplies the delegate
            // that runs it.
            var recycleBinFunctions = new CSOMFunctions.RecycleBinFunctions();
            // Built after QueryFields and the retrievals are written, so the context passed in
            // already holds them.
            IQueryable<RecycleBinItem> recycleBinItemsQuery = recycleBinFunctions.GetRecycleBinItemsQuery(clientExecutionPlanContext);
            planData.RecycleBinItemsQuery = recycleBinItemsQuery;

            var runQueryDelegate = new CSOMFunctions.RunResultQuery<IEnumerable<RecycleBinItem>>(recycleBinFunctions.GetRecycleBinItems);
            return new SPClientCommand(isTerminal, runQueryDelegate, clientExecutionPlanContext);
        }
    }
}
