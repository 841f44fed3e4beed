/*
 * Builds the command that creates a SharePoint group. The title, the description and the full list
 * of properties to retrieve are written into the context's shared plan data. The command then
 * wraps the GroupFunctions create delegate together with that same context.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using Group = Microsoft.SharePoint.Client.Group;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    public static class CreateCommands
    {
        public static SPClientCommand CreateGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext, string title, string description, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.GroupTitle = title;
            planData.Description = description;
            planData.GroupRetrievals = PropertyRetrievals.GetGroupRetrievals();

            // The delegate is bound to a new GroupFunctions instance, and isTerminal is passed on
            // unchanged to the command.
            RunResultQuery<Group> runCommand = new GroupFunctions().CreateGroup;

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }
    }
}
