/*
 * Builds the delete commands for list item plans. Each factory stores its arguments on the
 * execution context's dynamic PlanData, binds a void CSOM query delegate from a new
 * ListItemFunctions instance, and wraps the delegate and the same context in an SPClientCommand.
 */
using System.Dynamic;
using SourceCode.SharePoint15.Client;

using SourceCode.SmartObjects.Services.SharePoint.Types;

using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
    public static class DeleteCommands
    {
        #region Delete ListItem

        /// <summary>
        /// The id and missing-item flag are written onto the shared PlanData before the command is
        /// built, so they travel with the context object that the command receives.
        /// </summary>
        public static SPClientCommand DeleteListItemByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, int listItemId, bool ignoreMissingItem, bool isTerminal)
        {
            dynamic parameters = clientExecutionPlanContext.PlanData;
            parameters.ListItemId = listItemId;
            parameters.IgnoreMissingItem = ignoreMissingItem;

            CSOMFunctions.RunVoidQuery commandDelegate = new CSOMFunctions.ListItemFunctions().DeleteListItemById;

            return new SPClientCommand(isTerminal, commandDelegate, clientExecutionPlanContext);
        }

        /// <summary>
        /// Unlike the by-id variant, this sets only IgnoreMissingItem and adds no ListItemId.
        /// </summary>
        public static SPClientCommand DeleteListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool ignoreMissingItem, bool isTerminal)
        {
            dynamic parameters = clientExecutionPlanContext.PlanData;
            parameters.IgnoreMissingItem = ignoreMissingItem;

            CSOMFunctions.RunVoidQuery commandDelegate = new CSOMFunctions.ListItemFunctions().DeleteListItem;

            return new SPClientCommand(isTerminal, commandDelegate, clientExecutionPlanContext);
        }

        /// <summary>
        /// This sets no PlanData values, and the command is always created as terminal.
        /// </summary>
        public static SPClientCommand DeleteListItemsCommand(ClientExecutionPlanContext clientExecutionPlanContext)
        {
            CSOMFunctions.RunVoidQuery commandDelegate = new CSOMFunctions.ListItemFunctions().DeleteListItems;

            return new SPClientCommand(true, commandDelegate, clientExecutionPlanContext);
        }

        #endregion
    }
}
