/*
 * Builds the plan command that registers a remote event receiver, binding RegisterEventReceiver on
 * the plan context's client context as a void query delegate.
 */
using System;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Plans
{
    public static class CreateCommands
    {
        public static SPClientCommand RegisterEventCommand(ClientExecutionPlanContext clientExecutionPlanContext, Boolean isTerminal)
        {
            RemoteEventReceiverFunctions remoteEventReceiverFunctions = 
                new RemoteEventReceiverFunctions(clientExecutionPlanContext.Context);

            // Method group conversion: nothing runs here; the delegate is handed to
            // SPClientCommand along with isTerminal and the plan context.
            RunVoidQuery runVoidQuery = remoteEventReceiverFunctions.RegisterEventReceiver;

            SPClientCommand clientCommand = new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
            return clientCommand;
        }
    }
}
