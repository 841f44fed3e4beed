/*
 * Builds, without running it, an execution plan that creates a SharePoint document set. Folder
 * name, link file name and description are read from the input properties and written into the
 * context's dynamic PlanData. The same PlanData also receives the runtime fields, content type IDs
 * and the folder properties to load. Three commands, each built from that same context, are then
 * queued in order: get the list by ID, create the document set, and load the list item.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class CreatePlanIndex : SPListItemPlanBase
    {
        /// <summary>
        /// Passes every argument unchanged to the base class, which exposes the context, input
        /// properties and service properties used below.
        /// </summary>
        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        public IExecutionPlan CreateDocumentSetExecutionPlan()
        {
            // PlanData is dynamic, so its members bind at runtime; ListId must already be set on
            // it and convert to Guid, or the assignment below throws.
            dynamic planData = ClientExecutionPlanContext.PlanData;
            SPExecutionPlan plan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Folder Name
            string name = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            // Link File Name
            string linkFileName = InputProperties.GetPropertyStringValue("LinkFilename");

            // Description
            string description = InputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);

            // Get List
            Guid listId = planData.ListId;

            // Plan data
            planData.Queryfields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(ClientExecutionPlanContext.Context, InputProperties);
            // The folder name input is stored as FolderPath.
            planData.FolderPath = name;
            planData.LinkFileName = linkFileName;
            planData.Description = description;
            planData.Context = ClientExecutionPlanContext.Context;
            planData.InputFields = InputProperties;
            planData.FileSystemObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Invalid;
            // Both content type IDs come from service configuration, not from the inputs.
            planData.ContentTypeID = ServiceProperties["ContentTypeId"];
            planData.DefaultContentTypeID = ServiceProperties["DefaultContentTypeId"];
            // Limits which Folder properties are requested: only ServerRelativeUrl and Name.
            planData.FolderRetrievals = new Expression<Func<Microsoft.SharePoint.Client.Folder, object>>[]
            {
                f => f.ServerRelativeUrl,
                f => f.Name
            };

            var getListByIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);

            // Create Document Set
            var createDocumentSetCommand = CreateCommands.CreateDocumentSet(ClientExecutionPlanContext, true);

            // Get List Item
            var getListItemCommand = ReadCommands.LoadListItemCommand(ClientExecutionPlanContext, true);

            // Add commands to execution plan
            plan.Commands.Add(getListByIdCommand);
            // Queued after the list lookup and before the item load.
            plan.Commands.Add(createDocumentSetCommand);
            plan.Commands.Add(getListItemCommand);

            // Returned unexecuted; the caller runs the commands.
            return plan;
        }
    }
}
