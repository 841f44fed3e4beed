/*
 * Factories for the two delete commands in this area: each wraps a void query over a delete
 * function (for a subsite or for recycle-bin items) and binds it to the given context. Neither
 * writes to plan data, so any target must already be on that context.
 */
using System.Web;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    public static class DeleteCommands
    {
        public static SPClientCommand DeleteSubSiteCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var voidQuery = new RunVoidQuery(new WebFunctions().DeleteSubWeb);
            var spClientCommand = new SPClientCommand(isTerminal, voidQuery, clientExecutionPlanContext);
            return spClientCommand;
        }

        public static SPClientCommand DeleteRecycleBinItemsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var voidQuery = new RunVoidQuery(new RecycleBinFunctions().DeleteRecycleBinItems);
            var spClientCommand = new SPClientCommand(isTerminal, voidQuery, clientExecutionPlanContext);
            return spClientCommand;
        }
    }
}
