using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    /// <summary>
    /// Builds the command that deletes the list an earlier command of the plan read.
    /// </summary>
    public static class DeleteCommands
    {
        public static SPClientCommand DeleteListCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            return new SPClientCommand(isTerminal, new RunVoidQuery(new ListFunctions().DeleteList), clientExecutionPlanContext);
        }
    }
}
