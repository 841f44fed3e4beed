/*
 * Adds list item lookups to the ListItemBaseFunctions partial class. Each lookup reads its inputs
 * from the plan's dynamic PlanData and writes its settings and results back into it. The
 * foreign-id and field-title lookups fill the scalar-field settings (row limit, recursion, field
 * name, value and type) and then delegate to GetListItemByScalarField, so those settings must be
 * in place before that call. The minimal lookup calls List.GetItemById directly instead.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SharePoint = Microsoft.SharePoint.Client;
using Utilities = Microsoft.SharePoint.Client.Utilities;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        /// <summary>
        /// Get server object
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public SharePoint.ListItem GetListItemByIdForForeignContext( IClientExecutionPlanContext clientExecutionPlanContext )
        {
            dynamic dataContext = clientExecutionPlanContext.PlanData;
            // The caller's context is saved here so it can be put back before returning.
            Context currentContext = clientExecutionPlanContext.Context;

            // Switching the context before the query makes the lookup run against the foreign
            // context instead of the current one.
            clientExecutionPlanContext.Context = dataContext.ForeignContext;
            dataContext.ListItemId = dataContext.ForeignListItemId;
            dataContext.RowLimit = 1u;
            dataContext.RecursiveAll = true;
            dataContext.ScalarFieldName = "ID";
            // The ID counter field is matched against the foreign id. For example,
            // ForeignListItemId 7 becomes both ListItemId and ScalarFieldValue 7, with at most one
            // row. ListItemId in the shared PlanData stays overwritten after return.
            dataContext.ScalarFieldValue = dataContext.ListItemId;
            dataContext.ScalarFieldType = "Counter";

            SharePoint.ListItem localListItem = GetListItemByScalarField( clientExecutionPlanContext );

            dataContext.ForeignListItem = localListItem;

            clientExecutionPlanContext.Context = currentContext;
            return localListItem;
        }

        /// <summary>
        /// Get list item by Id
        /// Minimal, try to be fast
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public SharePoint.ListItem GetMinimalListItemById( IClientExecutionPlanContext clientExecutionPlanContext )
        {
            dynamic dataContext = clientExecutionPlanContext.PlanData;

            int ListItemId = dataContext.ListItemId;

            // The item comes from the list already held in PlanData. It is stored as
            // PlanData.ListItem for later steps.
            SharePoint.ListItem localListItem = dataContext.List.GetItemById( ListItemId );
            dataContext.ListItem = localListItem;

            return localListItem;
        }        

        public SharePoint.ListItem GetListItem( string name,
            string folderPath,
            bool recursiveAll,
            params Expression<Func<SharePoint.ListItem, object>>[] retrievals )
        {
            // Delegates to the five-argument overload, passing false as its fourth argument.
            return GetListItem( name, folderPath, recursiveAll, false, retrievals );
        }

        /// <summary>
        /// Get first list item whose field matches the title, without RecursiveAll
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public SharePoint.ListItem GetListItemByFieldTitle( IClientExecutionPlanContext clientExecutionPlanContext )
        {
            dynamic dataContext = clientExecutionPlanContext.PlanData;

            dataContext.RowLimit = 1u;
            dataContext.RecursiveAll = false;
            dataContext.ScalarFieldName = dataContext.FieldName;
            dataContext.ScalarFieldValue = dataContext.ListItemTitle;
            dataContext.ScalarFieldType = "Text";
            // This is reset so a folder URL left in PlanData by an earlier step is not reused for
            // this lookup.
            dataContext.FolderServerRelativeUrl = string.Empty;

            return GetListItemByScalarField( clientExecutionPlanContext );
        }
    }
}
