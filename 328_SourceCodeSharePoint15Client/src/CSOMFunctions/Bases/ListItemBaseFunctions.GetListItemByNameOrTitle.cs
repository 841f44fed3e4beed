/*
 * Looks up a single list item either by its file name or by its title. Both methods overwrite the
 * shared PlanData with a one-row, non-recursive query on one scalar field, then delegate to
 * GetListItemByScalarField. The field name, value and type left in PlanData stay changed after the
 * call.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Extensions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        public ListItem GetListItemByName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;

            planData.RowLimit = 1u;
            planData.RecursiveAll = false;

            // The file name is matched through the LinkFilename field, whose type is passed as
            // Computed rather than Text.
            planData.ScalarFieldName = "LinkFilename";
            planData.ScalarFieldValue = planData.ListItemName;
            planData.ScalarFieldType = "Computed";

            return GetListItemByScalarField(clientExecutionPlanContext);
        }

        public ListItem GetListItemByTitle(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;

            planData.RowLimit = 1u;
            planData.RecursiveAll = false;

            planData.ScalarFieldName = "Title";
            planData.ScalarFieldValue = planData.ListItemTitle;
            planData.ScalarFieldType = "Text";

            return GetListItemByScalarField(clientExecutionPlanContext);
        }
    }
}
