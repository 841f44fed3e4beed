/*
 * Builds the plan command that creates a folder. The path is written into the shared plan data
 * rather than passed to the create function, which is wrapped as a folder-returning query bound to
 * the same context.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    public static class CreateCommands
    {
        public static SPClientCommand CreateFolderCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.FolderPath = folderPath;

            var funcToCall = new RunResultQuery<Microsoft.SharePoint.Client.Folder>(new ListBaseFunctions().CreateFolder);

            SPClientCommand command = new SPClientCommand(isTerminal, funcToCall, clientExecutionPlanContext);

            return command;
        }
    }
}
