/*
 * Pairs a settable list of SharePoint client commands with the client execution plan context.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations
{
    public interface IExecutionPlan
    {
        IList<ISPClientCommand> Commands { get; set; }
        IClientExecutionPlanContext ClientExecutionPlanContext { get; set; }
    }
}
