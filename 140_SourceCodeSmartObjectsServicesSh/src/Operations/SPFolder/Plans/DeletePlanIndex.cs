/*
 * Extends the plan built by the read plan for folders with two more commands, one that looks up
 * the folder by its server-relative URL and one that deletes it, all sharing one context.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using System.Collections.Generic;
using Folder = Microsoft.SharePoint.Client.Folder;


namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class DeletePlanIndex : SPListItemPlanBase
    {
        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties,
                               IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(
                clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        public IExecutionPlan DeleteFolderExecutionPlan()
        {
            IExecutionPlan spPlan = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters).PrepareFolderExecutionPlan();

            // Read after the read plan is prepared, from the same plan data that the lookup
            // command copies into FolderPath.
            string folderPath = ClientExecutionPlanContext.PlanData.Folder;

            // Caller-supplied folder retrievals are kept; otherwise only the folder's URL and name
            // are loaded.
            if (!ClientExecutionPlanContext.PropertyExistsInPlanData("FolderRetrievals"))
                ClientExecutionPlanContext.PlanData.FolderRetrievals = new System.Linq.Expressions.Expression<System.Func<Folder, object>>[]
                {
                    f => f.ServerRelativeUrl, f => f.Name
                };

            // Create a command that determines the folder
            SPClientCommand serviceFunctionCommand = ReadCommands.GetFolderByServerRelativeUrl(ClientExecutionPlanContext, true);
            spPlan.Commands.Add(serviceFunctionCommand);

            // The delete receives the path as an argument, while the lookup above takes it from
            // plan data.
            SPClientCommand command = DeleteCommands.DeleteFolderCommand(ClientExecutionPlanContext, folderPath, true);
            spPlan.Commands.Add(command);

            return spPlan;
        }
    }
}
