/*
 * Assembles a two-step plan that first loads the list named by the plan data's list id and then
 * creates a folder in it, at the path taken from the input properties. Before adding each command,
 * it fills the shared plan data with the fields to load for the list, the new folder and the web,
 * so the commands built here all read and write one context. Only the folder command is marked
 * terminal.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class CreatePlanIndex : SPListItemPlanBase
    {
        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties,
                               IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(
                clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        public IExecutionPlan CreateFolderExecutionPlan()
        {
            var folderPath = InputProperties.GetFolderValue();

            var spPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            System.Guid listId = ClientExecutionPlanContext.PlanData.ListId;

            // Retrievals already set by the caller are kept; the defaults load the list id and its
            // root folder's name and server-relative URL.
            if (!ClientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                ClientExecutionPlanContext.PlanData.ListRetrievals = new System.Linq.Expressions.Expression<System.Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Id, l => l.RootFolder, l => l.RootFolder.Name, l => l.RootFolder.ServerRelativeUrl
                };
            }
            // Set unconditionally, so a missing list is not ignored by this plan.
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;

            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, true);
            spPlan.Commands.Add(getListCommand);

            // Unlike the list retrievals, these replace any values set earlier on the context.
            ClientExecutionPlanContext.PlanData.FolderRetrievals = new System.Linq.Expressions.Expression<System.Func<Microsoft.SharePoint.Client.Folder, object>>[]
            {
                f => f.ServerRelativeUrl, f => f.Name
            };
            ClientExecutionPlanContext.PlanData.WebRetrievals = new System.Linq.Expressions.Expression<System.Func<Microsoft.SharePoint.Client.Web, object>>[]
            {
                w => w.ServerRelativeUrl
            };

            SPClientCommand createFolderCommand = CreateCommands.CreateFolderCommand(
                ClientExecutionPlanContext, folderPath, true);

            spPlan.Commands.Add(createFolderCommand);

            return spPlan;
        }
    }
}
