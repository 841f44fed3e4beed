/*
 * Assembles the execution plan that saves a document into a list. It validates the input
 * properties, writes what later steps need into the shared dynamic plan data, and queues commands
 * in this order: read the list by id, find the item by link filename within the folder, read the
 * document, optionally check it out, then save. The commands share the context, so values written
 * to its plan data here are left for them to use.
 */
using Microsoft.SharePoint.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class CreatePlanIndex : SPListItemPlanBase
    {
        #region Constructor

        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters) { }

        #endregion

        #region Save Document Execution Plan

        /// <summary>
        /// Throws ArgumentException when LinkFilename or FileLocation is null or empty, before any
        /// command is created; the folder name is not checked and may be empty.
        /// </summary>
        public IExecutionPlan SaveDocumentExcecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;

            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            string linkFilename = InputProperties.GetPropertyStringValue("LinkFilename");
            if (string.IsNullOrEmpty(linkFilename))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            string folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            string sourceFilePath = InputProperties.GetPropertyStringValue(PropertyDefinitions.FileLocation.Name);
            if (string.IsNullOrEmpty(sourceFilePath))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.FileLocation.Name));
            }
            planData.FileLocation = sourceFilePath;

            // A missing CheckOutDocument property counts as false, so by default no check-out
            // command is queued.
            bool checkedOut = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.CheckOutDocument.Name, InputProperties, false);

            // always use check-in version
            planData.UseCheckedOutVersion = false;

            // ListId must already be in plan data; the dynamic value is converted to Guid at
            // runtime.
            Guid listId = planData.ListId;

            SPClientCommand getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);

            // These expressions, kept in plan data, name the item properties to load: content
            // type, file, the file's item fields and the parent list's base type.
            planData.ListItemRetrievals = new Expression<Func<ListItem, object>>[] {
                item => item.ContentType,
                item => item.File,
                item => item.File.ListItemAllFields,
                item => item.File.ListItemAllFields.ParentList.BaseType,
            };
            SPClientCommand getListItemCommand = SPListItem.Plans.ReadCommands
                .GetListItemByNameCommand(ClientExecutionPlanContext, linkFilename, folderName, false, true);

            // The unqualified ReadCommands here is the class in this namespace; the list and
            // list-item versions above are qualified to tell them apart.
            SPClientCommand getDocumentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);

            SPClientCommand saveDocumentCommand = CreateCommands.SaveDocumentCommand(ClientExecutionPlanContext, true);

            executionPlan.Commands.Add(getListCommand);
            executionPlan.Commands.Add(getListItemCommand);
            executionPlan.Commands.Add(getDocumentCommand);
            // When check-out is requested, it is queued between the document read and the save.
            if (checkedOut)
            {
                executionPlan.Commands.Add(UpdateCommands.CheckOutDocumentCommand(ClientExecutionPlanContext, true));
            }
            executionPlan.Commands.Add(saveDocumentCommand);

            return executionPlan;
        }

        #endregion
    }
}
