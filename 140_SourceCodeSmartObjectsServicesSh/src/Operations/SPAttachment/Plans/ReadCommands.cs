/*
 * Wraps the attachment query from ListItemFunctions in an SPClientCommand, so an execution plan
 * can add it after the commands that load the list and the item.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPAttachment.Plans
{
    public static class ReadCommands
    {
        public static SPClientCommand GetListItemAttachments(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            RunResultQuery<IList<FileInfoStruct>> function = new ListItemFunctions().GetAttachments;

            return new SPClientCommand(isTerminal, function, clientExecutionPlanContext);
        }
    }
}
