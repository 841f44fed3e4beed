/*
 * Builds execution plans that delete a document set from a SharePoint list, finding the item
 * either by its link file name within a folder or by its numeric item id. Each method takes the
 * list id from the shared plan data and validates its input. It then sets that data's file system
 * object type to Invalid and queues three commands in order: load the list, load the item, delete
 * it.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Plans
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
    using SourceCode.SmartObjects.Services.SharePoint.Properties;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    #endregion

    internal class DeletePlanIndex : SPListItemPlanBase
    {
        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties,
            IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        public IExecutionPlan DeleteDocumentSetExecutionPlan()
        {
            var data = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            var linkFilename = InputProperties.GetPropertyStringValue( "LinkFilename");
            var folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            Guid listId = data.ListId;
            // A null or empty link file name throws before any command is created, so no plan is
            // returned.
            if (String.IsNullOrEmpty(linkFilename))
            {
                throw new ArgumentException(String.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            // This is set on the shared plan data before the commands are created from the same
            // context.
            data.FileSystemObjectType = FileSystemObjectType.Invalid;

            var getListByIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            var getListItemByNameCommand = ReadCommands.GetListItemByNameCommand(
                this.ClientExecutionPlanContext, linkFilename, folderName, false, true);
            var deleteListItemCommand = DeleteCommands.DeleteListItemCommand(ClientExecutionPlanContext, false, true);

            // Keep this order: the item lookup and the delete follow the list lookup.
            plan.Commands.Add(getListByIdCommand);
            plan.Commands.Add(getListItemByNameCommand);
            plan.Commands.Add(deleteListItemCommand);

            return plan;
        }


        public IExecutionPlan DeleteDocumentSetByIdExecutionPlan()
        {
            var data = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            var strId = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            Guid listId = data.ListId;
            int id;

            // The id must parse as an int: "12" passes, while "12a" or an empty value throws
            // ArgumentException.
            if (!int.TryParse(strId, out id))
            {
                throw new ArgumentException(String.Format(Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
            }

            data.FileSystemObjectType = FileSystemObjectType.Invalid;

            var getListByIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            // An empty string is passed where the name-based lookup takes the folder name.
            var getListItemByIdCommand = ReadCommands.GetListItemByIdCommand(
                this.ClientExecutionPlanContext, id, String.Empty, false, true);
            var deleteListItemCommand = DeleteCommands.DeleteListItemCommand(ClientExecutionPlanContext, false, true);

            // Same order as in the name-based plan: list, then item, then delete.
            plan.Commands.Add(getListByIdCommand);
            plan.Commands.Add(getListItemByIdCommand);
            plan.Commands.Add(deleteListItemCommand);

            return plan;
        }
    }
}
