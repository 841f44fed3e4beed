/*
 * Looks up single SharePoint list items for steps of a client execution plan, reading their inputs
 * from, and writing settings and results back to, the plan's dynamically typed PlanData. The
 * ID-based foreign lookup and the title lookup only fill PlanData with scalar-field query settings
 * (field name, value, field type, row limit of 1, recursion flag) and hand the work to
 * GetListItemByScalarField. GetMinimalListItemById instead takes the item straight from the List
 * object in PlanData. The found item is stored back in PlanData under ForeignListItem or ListItem,
 * so later plan steps can use it.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.SharePoint15.Client.Extensions;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ClientListItem = Microsoft.SharePoint.Client.ListItem;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        #region Operations | Methods

        #region GetListItemByIdForForeignContext

        /// <summary>
        /// GetListItemByIdForForeignContext
        /// </summary>
        public ClientListItem GetListItemByIdForForeignContext(
            IClientExecutionPlanContext clientExecutionPlanContext)
        {
            object planData = clientExecutionPlanContext.PlanData;
            var context = clientExecutionPlanContext.Context;

            // The lookup must run against the foreign site, so the plan's context is swapped for
            // ForeignContext here; the original, saved just above, is put back after the lookup.
            clientExecutionPlanContext.Context = ((dynamic)planData).ForeignContext;

            ((dynamic)planData).ListItemId = ((dynamic)planData).ForeignListItemId;
            ((dynamic)planData).RowLimit = 1u;
            ((dynamic)planData).RecursiveAll = true;
            ((dynamic)planData).ScalarFieldName = "ID";
            ((dynamic)planData).ScalarFieldValue = ((dynamic)planData).ListItemId;
            ((dynamic)planData).ScalarFieldType = "Counter";

            // The query matches the Counter-typed ID field against the foreign item id, asks for
            // one row and sets RecursiveAll on.
            var listItem = GetListItemByScalarField(clientExecutionPlanContext);

            ((dynamic)planData).ForeignListItem = listItem;

            // Restoring the context keeps later plan steps working against the plan's own site.
            clientExecutionPlanContext.Context = context;

            return listItem;
        }

        #endregion

        #region GetMinimalListItemById

        /// <summary>
        /// GetMinimalListItemById
        /// </summary>
        public ClientListItem GetMinimalListItemById(
            IClientExecutionPlanContext clientExecutionPlanContext)
        {
            object planData = clientExecutionPlanContext.PlanData;

            int listItemId = ((dynamic)planData).ListItemId;

            // GetItemById only builds a client-side item reference; this method loads no fields
            // and sends no request.
            ClientListItem listItem = ((List)((dynamic)planData).List).GetItemById(listItemId);

            ((dynamic)planData).ListItem = listItem;

            return listItem;
        }

        #endregion

        public ClientListItem GetListItem(string name, string folderPath, bool recursiveAll, params Expression<Func<ClientListItem, object>>[] retrievals)
        {
            // Forwards to the overload with its extra flag set to false.
            return this.GetListItem(name, folderPath, recursiveAll, false, retrievals);
        }

        #region GetListItemByFieldTitle

        /// <summary>
        /// GetListItemByFieldTitle
        /// </summary>
        public ClientListItem GetListItemByFieldTitle(
            IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // The matched field comes from FieldName rather than being fixed, and is compared as
            // Text against ListItemTitle with RecursiveAll off and an empty folder URL.
            object planData = clientExecutionPlanContext.PlanData;

            ((dynamic)planData).RowLimit = 1u;
            ((dynamic)planData).RecursiveAll = false;
            ((dynamic)planData).ScalarFieldName = ((dynamic)planData).FieldName;
            ((dynamic)planData).ScalarFieldValue = ((dynamic)planData).ListItemTitle;
            ((dynamic)planData).ScalarFieldType = "Text";
            ((dynamic)planData).FolderServerRelativeUrl = string.Empty;

            // Unlike the foreign lookup, the result is returned without being stored in PlanData
            // here.
            return GetListItemByScalarField(clientExecutionPlanContext);
        }

        #endregion

        #endregion
    }
}
