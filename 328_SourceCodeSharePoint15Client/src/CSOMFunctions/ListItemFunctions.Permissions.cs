using Microsoft.SharePoint.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SmartObjects.Client.Filters;
using System.Collections.Generic;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : ListItemBaseFunctions
    {
        /// <summary>
        /// Gets the permissions for a list item.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <returns></returns>
        public RoleAssignmentCollection GetPermissions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // PlanData is dynamic, so a missing or wrongly typed ListItem fails at run time rather
            // than at compile time.
            dynamic planData = clientExecutionPlanContext.PlanData;

            // Gets an instance of ListItem
            ListItem listItem = planData.ListItem;

            // Return the collection of RoleAssignment that represent permissions
            // on the securable object.
            return listItem.RoleAssignments;
        }

        /// <summary>
        /// Removes the Group or User permission for a List Item.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        public void RemoveGroupOrUserPermissionForListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            ListItem listItemObj = planData.ListItem;
            // UpdateSecurableObjectRoleAssignments reads the target from planData.SecurableObject,
            // so it must be set to the list item before the call.
            planData.SecurableObject = listItemObj;
            SecurableObjectFunctions.UpdateSecurableObjectRoleAssignments(clientExecutionPlanContext, true);
        }

        /// <summary>
        /// Stops the inheriting permissions.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        public void StopInheritingPermissions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // BreakRoleInheritance(true, false) copies the parent's role assignments onto the item
            // and does not clear unique permissions on child objects.
            dynamic planData = clientExecutionPlanContext.PlanData;
            ListItem listItemObj = planData.ListItem;
            
            // Breaks role inheritance of the site security for an individual list item,
            // with copy role assigments argument
            listItemObj.BreakRoleInheritance(true, false);

            // The CSOM calls above are only queued on the client context; on the final plan step
            // ExecuteQuery sends the whole batch, so earlier steps rely on this one to commit
            // their changes.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Deletes the unique permissions.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        public void DeleteUniquePermissions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            ListItem listItemObj = planData.ListItem;

            // Resets the role inheritance of a site security for an individual list item
            listItemObj.ResetRoleInheritance();

            // ResetRoleInheritance is only queued until the terminal step runs ExecuteQuery;
            // non-terminal steps leave the reset pending in the shared client context.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }
    }
}
