/*
 * Builds the command that restores a recycle bin item by wrapping the RestoreItem function of a
 * new RecycleBinFunctions as a void query over the shared plan context. isTerminal defaults to
 * true.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans
{
    using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
    public static class UpdateCommands
    {

        public static SPClientCommand RestoreRecycleBinItemByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal = true)
        {
            var runQueryDelegate = new CSOMFunctions.RunVoidQuery(new CSOMFunctions.RecycleBinFunctions().RestoreItem);
            return new SPClientCommand(isTerminal, runQueryDelegate, clientExecutionPlanContext);
        }
    }
}
