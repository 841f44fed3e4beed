/*
 * Builds the command that deletes a group, wrapping the GroupFunctions delete delegate, which
 * returns no result, with the shared context.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    public static class DeleteCommands
    {
        public static SPClientCommand DeleteGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            RunVoidQuery runCommand = new GroupFunctions().DeleteGroup;
            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }
    }
}
