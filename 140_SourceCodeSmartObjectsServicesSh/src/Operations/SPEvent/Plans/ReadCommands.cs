/*
 * Builds the client command that reads a list's event receivers. It sets a default retrieval on
 * EventReceivers in the shared plan data only if none exists. It then wraps a RunResultQuery over
 * GetEventReceivers in an SPClientCommand.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Plans
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint15.Client;

    public static class ReadCommands
    {
        /// <summary>
        /// Generate GetEventReceivers Command
        /// </summary>
        /// <param name="clientExecutionPlanContext">ClientExecutionPlanContext</param>
        /// <param name="isTerminal">isTerminal?</param>
        /// <returns></returns>
        public static SPClientCommand GetEventReceiversCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;
            // Retrievals written earlier, such as by ReadPlanIndex, are kept, so this default
            // applies only when the plan data has none.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                planData.ListRetrievals = new Expression<Func<List, object>>[] { l => l.EventReceivers };
            }

            var command = new SourceCode.SharePoint15.Client.CSOMFunctions.RunResultQuery<IEnumerable<EventReceiverDefinition>>(
                new SourceCode.SharePoint15.Client.CSOMFunctions.RemoteEventReceiverFunctions().GetEventReceivers);

            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }
    }
}
