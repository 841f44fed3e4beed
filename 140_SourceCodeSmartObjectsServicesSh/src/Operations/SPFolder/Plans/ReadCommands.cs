using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using Folder = Microsoft.SharePoint.Client.Folder;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    public static class ReadCommands
    {
        /// <summary>
        /// Folder path and list URL are written to shared plan data; the next command built on the
        /// same context overwrites them.
        /// </summary>
        public static SPClientCommand GetFolder(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, string listServerRelativeUrl, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.FolderPath = folderPath;
            clientExecutionPlanContext.PlanData.RelativeSiteUrl = listServerRelativeUrl;

            var funcToCall = new RunResultQuery<Folder>(new ListFunctions().GetFolder);

            SPClientCommand command = new SPClientCommand(isTerminal, funcToCall, clientExecutionPlanContext);

            return command;
        }

        /// <summary>
        /// Relies on PlanData.Folder being set already; it is copied into FolderPath, which the
        /// folder functions read.
        /// </summary>
        public static SPClientCommand GetFolderByServerRelativeUrl(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.FolderPath = clientExecutionPlanContext.PlanData.Folder;

            var funcToCall = new RunResultQuery<Folder>(new ListFunctions().GetFolderByServerRelativeUrl);

            SPClientCommand command = new SPClientCommand(isTerminal, funcToCall, clientExecutionPlanContext);
            return command;
        }
    }
}
