/*
 * Builds read commands for folders, each wrapping a list function as a query bound to the plan
 * context. Inputs are written into the shared plan data instead of being passed to the functions,
 * so calling a second builder on the same context replaces the FolderPath the first one set.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using Folder = Microsoft.SharePoint.Client.Folder;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    public static class ReadCommands
    {
        public static SPClientCommand GetFolder(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, string listServerRelativeUrl, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.FolderPath = folderPath;
            // The list's server-relative URL is stored under RelativeSiteUrl, not under a
            // list-specific key.
            clientExecutionPlanContext.PlanData.RelativeSiteUrl = listServerRelativeUrl;

            var funcToCall = new RunResultQuery<Folder>(new ListFunctions().GetFolder);

            SPClientCommand command = new SPClientCommand(isTerminal, funcToCall, clientExecutionPlanContext);

            return command;
        }

        public static SPClientCommand GetFolderByServerRelativeUrl(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // Takes the path already held in PlanData.Folder, so that value must be set before
            // this builder is called; it overwrites any earlier FolderPath.
            clientExecutionPlanContext.PlanData.FolderPath = clientExecutionPlanContext.PlanData.Folder;

            var funcToCall = new RunResultQuery<Folder>(new ListFunctions().GetFolderByServerRelativeUrl);

            SPClientCommand command = new SPClientCommand(isTerminal, funcToCall, clientExecutionPlanContext);
            return command;
        }
    

        /// <summary>
        /// Reads every folder of the list into PlanData.Folders, with their list items when
        /// loadFolderItems is set, for the folder commands that act on one of them.
        /// </summary>
        public static SPClientCommand GetAllFoldersAllLevelsDeep(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal, bool loadFolderItems = false)
        {
            // Stored even when false, so a flag left by an earlier command on the same context is
            // reset.
            clientExecutionPlanContext.PlanData.LoadFolderItems = loadFolderItems;

            var funcToCall = new RunResultQuery<System.Collections.Generic.List<Folder>>(new ListFunctions().GetAllFoldersAllLevelsDeep);

            return new SPClientCommand(isTerminal, funcToCall, clientExecutionPlanContext);
        }
    }
}
