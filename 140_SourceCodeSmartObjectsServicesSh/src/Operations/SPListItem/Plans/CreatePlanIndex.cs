/*
 * Builds an execution plan that reads a SharePoint list and then creates an item in it from the
 * populated inputs. CreateListItemPlan records list-read settings in the shared PlanData, adds a
 * read command chosen by title or id, then adds the item-creation command, which reads the same
 * PlanData.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using System;
using SourceCode.SharePoint15.Client;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using Microsoft.SharePoint.Client.Taxonomy;
using Field = Microsoft.SharePoint.Client.Field;
using Microsoft.SharePoint.Client;
using SPList = Microsoft.SharePoint.Client.List;
using System.Data.SqlClient;
using Microsoft.SharePoint.Client.Utilities;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class CreatePlanIndex : SPListItemPlanBase
    {
        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters) { }
    

        /// <summary>
        /// Reads the list, then creates the item from the inputs in the Folder input. The list is
        /// the plan's list; a list-specific method names its list, which is read by title when
        /// the plan has no list id.
        /// </summary>
        public IExecutionPlan CreateListItemPlan(string listName = null)
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();

            // A title lookup is used only when listName is non-empty and PlanData has no ListId.
            // In every other case PlanData.ListId is cast to Guid. For example, listName "Tasks"
            // with no ListId reads by title, while "Tasks" with a ListId reads by id.
            executionPlan.Commands.Add(!string.IsNullOrEmpty(listName) && !ClientExecutionPlanContext.PropertyExistsInPlanData("ListId")
                ? SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByTitleCommand(ClientExecutionPlanContext, listName, false, false)
                : SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, false, false));

            // Only populated inputs become runtime fields; the full InputProperties list is still
            // passed along separately.
            var fields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(ClientExecutionPlanContext.Context, InputProperties);
            // Passing true makes this the terminal command that commits the client context. A null
            // or empty folder value is not stored in PlanData.
            executionPlan.Commands.Add(CreateCommands.CreateListItem(ClientExecutionPlanContext, InputProperties, fields, true, InputProperties.GetFolderValue()));
            executionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;
            return executionPlan;
        }
    }
}
