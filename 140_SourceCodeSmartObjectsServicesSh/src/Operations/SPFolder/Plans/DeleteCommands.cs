using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    /// <summary>
    /// Command Class for Deleting a Folder
    /// </summary>
    public static class DeleteCommands
    {
        /// <summary>
        /// Command to delete the folder at folderPath of the plan's list.
        /// </summary>
        public static SPClientCommand DeleteFolderCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.FolderPath = folderPath;

            RunVoidQuery runVoidQuery = new ListFunctions().DeleteFolder;
            return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
        }
    }
}
