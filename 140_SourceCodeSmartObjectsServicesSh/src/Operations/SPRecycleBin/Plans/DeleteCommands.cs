/*
 * Builds the command that deletes a recycle bin item by wrapping the DeleteRecycleBinItem function
 * of a new RecycleBinFunctions as a void query over the shared plan context.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans
{
    using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
    public static class DeleteCommands
    {

        public static SPClientCommand DeleteRecycleBinItemByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runQueryDelegate = new CSOMFunctions.RunVoidQuery(new CSOMFunctions.RecycleBinFunctions().DeleteRecycleBinItem);
            return new SPClientCommand(isTerminal, runQueryDelegate, clientExecutionPlanContext);
        }
    }
}
